/*
 * Small URL helpers: joining URL paths with forward slashes, fetching text through a coroutine,
 * and deriving a base URL from the application's data path, cached after the first call.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.IO;
using System.Text;

public class WebHelper
{
    private static string hostUrl;

    public static string UrlPathCombine(string path1, string path2)
    {
        // Exactly one slash ends up between the parts: "a/b/" and "/c" give "a/b/c".
        path1 = path1.TrimEnd('/') + "/";
        path2 = path2.TrimStart('/');
        return System.IO.Path.Combine(path1, path2).Replace(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
    }


    public static IEnumerator GetText(string url, Action<string> callback)
    {
        using var webRequest = UnityWebRequest.Get(url);

        yield return webRequest.SendWebRequest();

        // Only network failures stop here; a response with an HTTP error status still reaches the
        // callback with its body.
        if (webRequest.isNetworkError)
        {
            Debug.Log("Error: " + webRequest.error);
            yield break;
        }
        else
        {
            callback(webRequest.downloadHandler.text);
        }
    }

    public static string GetBaseUrl()
    {

        if (string.IsNullOrEmpty(hostUrl))
        {
            //          WebsitesDir-----------
            //            SomeWebsite---------
            //              SomeWebsiteGame---
            //                SomeWebsiteGame-
            string[] dataPath = Application.dataPath.Split('/');
            StringBuilder sb = new StringBuilder();

            // Keeps all but the last three segments, each followed by a slash: "a/b/c/d/e" gives
            // "a/b/".
            for (int i = 0; i < dataPath.Length - 3; i++)
            {
                sb.Append(dataPath[i] + "/");
            }

            hostUrl = sb.ToString();
            return hostUrl;
        }
        else
        {
            return hostUrl;
        }


    }
}
