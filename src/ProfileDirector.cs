/*
 * Profiles live as subfolders of profilesPath, each holding a ProfileInfo.json and a
 * ModDatabase.json. On desktop, LoadProfiles reads every subfolder into availableProfiles and
 * writes ManifestWebGL.txt naming those folders. LoadProfilesWebGL downloads that manifest to
 * reach the same folders over HTTP. A profile is chosen by its index in availableProfiles, which
 * loads its mod database into currentProfileModDatabase. SaveModDatabase writes that object back
 * to the chosen folder, so a profile must be selected first.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class ProfileDirector : MonoBehaviour
{
	[SerializeField] protected string profilesPath;
	[SerializeField] protected WebsiteConfig websiteConfig;
	public class ProfileInfo
	{
		public string name;
		public string path;
		public int playtime;
		public float progressionRatio;
		public int progressionId;
	}
	public struct Progression
	{
		public string[] unlockIds;
	}
	/// <summary>
	/// Filled by LoadProfiles or LoadProfilesWebGL; the index passed to SetCurrentProfile and
	/// SetCurrentProfileWebGL refers to this list's order.
	/// </summary>
	private readonly List<ProfileInfo> availableProfiles = new List<ProfileInfo>();
	private string currentProfilePath;
	private ModsDirector.ModDatabase currentProfileModDatabase;
	public ModsDirector.ModDatabase GetCurrentModDatabase()
	{
		return currentProfileModDatabase;
	}
	public void SetCurrentProfile(int index)
	{
		// Throws if index is outside availableProfiles, so profiles must be loaded before a
		// selection is made.
		currentProfilePath = availableProfiles[index].path;
		string json = File.ReadAllText(Path.Combine(currentProfilePath, "ModDatabase.json"));
		currentProfileModDatabase = JsonUtility.FromJson<ModsDirector.ModDatabase>(json);
		// The validated database is saved straight away, so whatever ValidateDatabase changed is
		// persisted to the profile folder.
		currentProfileModDatabase = Game.instance.modsDirector.ValidateDatabase(currentProfileModDatabase);
		SaveModDatabase();
	}
	public void SaveModDatabase()
	{
		
		string json = JsonUtility.ToJson(currentProfileModDatabase, true);

		File.WriteAllText(Path.Combine(currentProfilePath, "ModDatabase.json"), json);
	}
	public void LoadProfiles()
	{
		DirectoryInfo profilesFolder = new DirectoryInfo(profilesPath);
		DirectoryInfo[] childrenDirs = profilesFolder.GetDirectories();

		availableProfiles.Clear();
		for (int i = 0; i < childrenDirs.Length; i++)
		{
			// Every subfolder must contain ProfileInfo.json; a missing file makes ReadAllText
			// throw, which stops the whole load.
			string profileInfoJson = File.ReadAllText(Path.Combine(childrenDirs[i].FullName, "ProfileInfo.json"));
			ProfileInfo temporaryProfileInfo = JsonUtility.FromJson<ProfileInfo>(profileInfoJson);
			if (temporaryProfileInfo != null)
			{
				Debug.Log(temporaryProfileInfo.name);
				// The stored path is the folder itself, not the JSON file, because
				// SetCurrentProfile later combines it with ModDatabase.json.
				temporaryProfileInfo.path = childrenDirs[i].FullName;
				availableProfiles.Add(temporaryProfileInfo);
			}
		}
		GenerateManifest();
	}
	public void SaveProfile()
	{
	}
	private void GenerateManifest()
	{
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < availableProfiles.Count; i++)
		{
			DirectoryInfo temporaryDirectory = new DirectoryInfo(availableProfiles[i].path);
			stringBuilder.AppendLine(temporaryDirectory.Name);
		}
		// Only folder names are written, one per line, and the trailing newline is trimmed so the
		// WebGL reader gets no empty last entry; folders Alpha and Beta give exactly two lines,
		// Alpha and Beta.
		File.WriteAllText(Path.Combine(profilesPath,"ManifestWebGL.txt"), stringBuilder.ToString().Trim());
	}
	public IEnumerator LoadProfilesWebGL()
	{
		string baseUrl = WebHelper.GetBaseUrl();
		// buildPathName is appended to the site base URL, and the manifest and every profile file
		// are fetched beneath that prefix.
		baseUrl += "builds/" + websiteConfig.buildPathName;

		string manifestPath = Path.Combine(baseUrl, profilesPath, "ManifestWebGL.txt");
		string manifestText = "";
		yield return WebHelper.GetText(manifestPath, (string text) => manifestText = text);
		// Carriage returns are dropped so Windows line endings leave no trailing '\r' in folder names.
		string[] profilePaths = manifestText.Replace("\r", "").Split('\n');

		for (int i = 0; i < profilePaths.Length; i++)
		{
			manifestPath = Path.Combine(baseUrl, profilesPath, profilePaths[i], "ProfileInfo.json");

			// manifestText is reused to hold each profile's JSON once the manifest has been split
			// into folder names.
			yield return WebHelper.GetText(manifestPath, text => manifestText = text);

			ProfileInfo temporaryProfileInfo = JsonUtility.FromJson<ProfileInfo>(manifestText);
			if (temporaryProfileInfo != null)
			{
				// Here the stored path is a URL prefix, which SetCurrentProfileWebGL extends with
				// ModDatabase.json.
				temporaryProfileInfo.path = Path.Combine(baseUrl, profilesPath, profilePaths[i]);
				availableProfiles.Add(temporaryProfileInfo);
			}
		}
	}
	
	public IEnumerator SetCurrentProfileWebGL(int index)
	{
		currentProfilePath = availableProfiles[index].path;
		string modDBFilePath = Path.Combine(currentProfilePath, "ModDatabase.json");
		string modDatabaseJson = "";
		yield return WebHelper.GetText(modDBFilePath, text => modDatabaseJson = text);
		Debug.Log(modDatabaseJson);
		// The downloaded database is stored as parsed, without passing through ValidateDatabase or
		// being written back.
		currentProfileModDatabase = JsonUtility.FromJson<ModsDirector.ModDatabase>(modDatabaseJson);
	}
}
