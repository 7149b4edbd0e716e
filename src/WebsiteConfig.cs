/*
 * Editable asset holding a site's title, summary, changelog entries and build path name.
 */
using UnityEngine;

[CreateAssetMenu]
public class WebsiteConfig : ScriptableObject
{
    public string title;
    [TextArea(3, 20)] public string summary;
    public string[] changelog;
    public string buildPathName;
}
