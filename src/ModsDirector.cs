using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class ModsDirector : MonoBehaviour
{
    #region Structures



    private struct DatabaseValidationReport
    {
        public List<string> newModsWithInvalidFolders;
        public List<ModConfig> listedModsWithInvalidFolders;
        public List<ModConfig> newMods;
        public List<ModConfig> validMods;

        public DatabaseValidationReport(bool dummy)
        {
            newModsWithInvalidFolders = new List<string>();
            listedModsWithInvalidFolders = new List<ModConfig>();
            newMods = new List<ModConfig>();
            validMods = new List<ModConfig>();
        }
    }

    [System.Serializable]
    public struct ModConfig
    {
        public string name;
        public bool isLocal;
        public bool isActivated;
        public string directoryName;
    }

    [System.Serializable]
    public struct ModDatabase
    {
        public string typingLanguageId;
        public ModConfig[] modConfigs;
    }

    [System.Serializable]
    public struct ModInfo
    {
        public string name;
        public string author;
        public string targetVersion;
        public string url;
        public string description;
        public bool isCore;
    }

    [System.Serializable]
    public struct ModManifest
    {
        public string directoryName;
        public string[] languagePaths;
        public string[] tccPaths;
        public string[] typingContextPaths;
    }

    [System.Serializable]
    public struct ModsManifest
    {
        public ModManifest[] mods;
    }

    #endregion

    [SerializeField]
    protected string modsLocalPath;

    [SerializeField]
    protected string modsWorkshopPath;

    [SerializeField]
    protected WebsiteConfig websiteBuildConfig;

    /// <summary>
    /// Cleared and refilled on every load; SetTypingLanguage indexes into this list, so index 0
    /// exists only after a load that found at least one language.
    /// </summary>
    public List<TypingLanguage> AvailableTypingLanguages { get; private set; } = new List<TypingLanguage>();
    /// <summary>
    /// Holds every collection from every loaded mod, whatever its language; SetTypingLanguage
    /// filters them when a language is chosen.
    /// </summary>
    private List<TypingChallengeCollection> availableTypingChallengeCollections = new List<TypingChallengeCollection>();

    #region ModManagement

    /// <summary>
    /// Local mods resolve under modsLocalPath and all others under modsWorkshopPath, so a wrong
    /// isLocal flag points validation and loading at the wrong root.
    /// </summary>
    private string GetModFullPath(ModConfig modConfig)
    {
        return Path.Combine(modConfig.isLocal ? modsLocalPath : modsWorkshopPath, modConfig.directoryName);
    }

    /// <summary>
    /// It scans the different Paths (local, or workshop) in search of mods, stores information in a new ModDatabase object to return it in the form of a hook. You can then decide to update the ModDatabase object in the ProfileDirector.
    /// </summary>
    /// <returns></returns>
    public ModDatabase ValidateDatabase(ModDatabase modDatabase)
    {
        // The bool argument only selects the constructor that allocates the four lists; a default
        // struct would leave them null and the Add calls below would throw.
        DatabaseValidationReport report = new DatabaseValidationReport(true);
        
        //Creates the list of valid mods that will replace the database content
        List<ModConfig> validMods = new List<ModConfig>();

        //Create a list of valid mods from the scan
        List<ModConfig> results = new List<ModConfig>();

        //Check new mods added manually by the user
        ScanDirectoryForMods(true, ref results, ref report.newModsWithInvalidFolders);

        //Check mods in the workshop folder
        ScanDirectoryForMods(false, ref results, ref report.newModsWithInvalidFolders);

        //For all mods detected, check against database
        for (int i = 0; i < results.Count; i++)
        {
            ModConfig result = results[i];
            bool foundMod = false;

            //Look in database for the mod
            for (int j = 0; j < modDatabase.modConfigs.Length; j++)
            {
                ModConfig listedMod = modDatabase.modConfigs[j];

                //Means we found the mod in the database
                if (result.name == listedMod.name && result.directoryName == listedMod.directoryName)
                {
                    //Used to reject missing mods later
                    foundMod = true;

                    //Add valid mods to a list of valid mods
                    validMods.Add(listedMod);

                    //We break out of the database loop
                    break;
                }
            }

            //It's a new mod
            if (!foundMod)
            {
                //Adds to report
                report.newMods.Add(result);

                //Adds to valid mods so that we can update the database
                validMods.Add(result);
            }
        }

        //Checks if the amount of valid mods found is less than the amount of mods we know about
        if (results.Count - report.newMods.Count < modDatabase.modConfigs.Length)
        {
            //We loop through mods in the database in search of missing mods
            for (int i = 0; i < modDatabase.modConfigs.Length; i++)
            {
                //Checks if subdirectory in the workshop folder is missing from the database
                if (!ValidateModFolder(GetModFullPath(modDatabase.modConfigs[i])))
                {
                    //Means the subdirectory is missing, so we remove it from the listed mods
                    report.listedModsWithInvalidFolders.Add(modDatabase.modConfigs[i]);
                }
            }
        }

        // Listed mods whose folders fail validation are only counted in the report; they are
        // absent from validMods because the scan never found them.
        report.validMods = validMods;

        //Updates the database
        modDatabase.modConfigs = validMods.ToArray();

        //Generates a report
        ReadReport(report);

        GenerateManifest(validMods);

        //Returns the updated database
        return modDatabase;
    }

    /// <summary>
    /// This is an internal method used to find out the nature and the amount of mods in the two paths (local and workshop).
    /// </summary>
    private void ReadReport(DatabaseValidationReport report)
    {
        StringBuilder stringBuilder = new StringBuilder();

        stringBuilder.Append("New mods with valid folder count: ");
        stringBuilder.Append(report.newMods.Count);
        stringBuilder.AppendLine();

        stringBuilder.Append("New Mods with invalid folder count: ");
        stringBuilder.Append(report.newModsWithInvalidFolders.Count);
        stringBuilder.AppendLine();

        stringBuilder.Append("Removed Mods from database count: ");
        stringBuilder.Append(report.listedModsWithInvalidFolders.Count);
        stringBuilder.AppendLine();

        stringBuilder.Append("Total valid mods count: ");
        stringBuilder.Append(report.validMods.Count);
        stringBuilder.AppendLine();

        Debug.Log(stringBuilder.ToString());
    }

    /// <summary>
    /// This method checks that the given folder holds a valid mod
    /// </summary>
    private bool ValidateModFolder(string fullpath)
    {
        //Check if mod subdirectory exists in the Workshop folder
        if (!Directory.Exists(fullpath))
        {
            Debug.LogWarning($"The directory '{fullpath}' doesn't exist... A mod is supposed to be located here...");
            return false;
        }

        //Store mod file path to access information of the mod (name, author, etc.)
        string infoFilePath = Path.Combine(fullpath, "Info.json");

        //Checks if Info.json file is missing
        if (!File.Exists(infoFilePath))
        {
            Debug.LogWarning($"The directory '{fullpath}' doesn't contain a valid mod - The Info.json file is missing.");
            return false;
        }

        //Checks if Logo.png file is missing
        if (!File.Exists(Path.Combine(fullpath, "Logo.png")))
        {
            Debug.LogWarning($"The directory '{fullpath}' doesn't contain a valid mod - The Logo.png file is missing.");
            return false;
        }

        //Returns true if mod is valid
        return true;
    }

    /// <summary>
    /// Every direct subfolder of the chosen root counts as a candidate mod; folders that fail
    /// validation go to invalidFolders, while valid folders with an empty Info.json are skipped
    /// without being recorded.
    /// </summary>
    private void ScanDirectoryForMods(bool isLocalPath, ref List<ModConfig> modConfigs, ref List<string> invalidFolders)
    {
        var modPath = isLocalPath ? modsLocalPath : modsWorkshopPath;

        //Check if the given path exists
        if (!Directory.Exists(modPath))
        {
            Debug.LogWarning($"{modPath} path doesn't exist... this is bad.");
            return;
        }

        //Get all subdirectories in the given path. These subdirectories are mod folders.
        string[] modDirectories = Directory.GetDirectories(modPath);
        for (int i = 0; i < modDirectories.Length; i++)
        {
            if (ValidateModFolder(modDirectories[i]))
            {
                ModInfo modInfo = new ModInfo();
                if (GetModInfo(modDirectories[i], ref modInfo))
                {
                    ModConfig modConfig = new ModConfig();
                    modConfig.name = modInfo.name;
                    modConfig.isLocal = isLocalPath;
                    modConfig.isActivated = false;
                    // Only the last folder name is stored so the config stays valid if the root
                    // path changes; GetModFullPath rebuilds the full path.
                    modConfig.directoryName = Path.GetFileName(modDirectories[i]);

                    modConfigs.Add(modConfig);
                }
            }
            else
            {
                invalidFolders.Add(modDirectories[i]);
            }
        }
    }

    private bool GetModInfo(string modPath, ref ModInfo modInfo)
    {
        //Store mod file path to access information of the mod (name, author, etc.)
        string infoFilePath = Path.Combine(modPath, "Info.json");

        //Read json in Info.json and store it in a string
        string infoJson = File.ReadAllText(infoFilePath);

        //Checks if the string is empty or null
        if (string.IsNullOrEmpty(infoJson))
        {
            Debug.LogWarning($"{modPath} contains an incorrect Info.json file...");
            return false;
        }

        //Populate mod info with data from Info.json
        modInfo = JsonUtility.FromJson<ModInfo>(infoJson);

        return true;
    }

    #endregion

    public void LoadActivatedMods()
    {
        availableTypingChallengeCollections.Clear();
        AvailableTypingLanguages.Clear();

        //modDatabase est iss*e de notre fichier crypt*
        var modDatabase = Game.instance.profileDirector.GetCurrentModDatabase();

        //on load tout nos mods en fonction de la liste de mods a charg* sur unused
        for (int i = 0; i < modDatabase.modConfigs.Length; i++)
        {
            // Mods listed but deactivated are skipped.
            if (modDatabase.modConfigs[i].isActivated)
            {
                LoadMod(modDatabase.modConfigs[i]);
            }
        }

        // Selects the first language loaded, which depends on database order and then file order
        // inside each mod.
        if (AvailableTypingLanguages.Count > 0)
        {
            SetTypingLanguage(0);
        }
    }

    /// <summary>
    /// index must be valid for AvailableTypingLanguages; the director's collections are cleared and
    /// rebuilt for the language chosen.
    /// </summary>
    public void SetTypingLanguage(int index)
    {
        //On r*cup*re la langue souhait*
        var typingLanguageId = AvailableTypingLanguages[index].id;
        Debug.Log(typingLanguageId);

        //On clear les collections
        Game.instance.typingChallengesDirector.ClearCollections();

        //On va parcourir les collections de TypingCollection.cs et v*rifier les langues compatibles de chaque collection pour la langue selectionn*
        for (int i = 0; i < availableTypingChallengeCollections.Count; i++)
        {
            var tcc = availableTypingChallengeCollections[i];

            for (int j = 0; j < tcc.compatibleLanguages.Length; j++)
            {
                if (tcc.compatibleLanguages[j] == typingLanguageId)
                {
                    //Ajoute chaque collection ayant la langue requise
                    tcc.Init();
                    Game.instance.typingChallengesDirector.AddCollection(tcc);
                    Debug.Log($"{tcc.compatibleLanguages[j]} - {tcc.GetAverageDifficulty()} - {tcc.name}");
                    break;
                }
                else if (j == tcc.compatibleLanguages.Length - 1)
                {
                    Debug.Log(tcc.name + " not included...");
                }
            }
        }

        //On notifie textinputDirector du changement de langue pour que TypingChallengesUI puisse recevoir le message lorsqu'il se connecte
        Game.instance.textInputDirector.SetTypingLanguage(AvailableTypingLanguages[index]);
    }

    /// <summary>
    /// Loads json in given path to locate language and challenge collection files.
    /// </summary>
    public void LoadMod(ModConfig modConfig)
    {
        //On r*cupere tous nos mods
        var modFolderDirectory = GetModFullPath(modConfig);

        //On check les mods is * * jour pour tous les fichier de langue du mod
        var languageFolderDirectory = Path.Combine(modFolderDirectory, "TypingLanguages");
        if(Directory.Exists(languageFolderDirectory))
        {
            // Only *.json files are parsed, as the manifest lists them.
            string[] languageFilePathArray = Directory.GetFiles(languageFolderDirectory, "*.json");

            //On transforme chaque fichier de langue en fichier json langue
            for (int i = 0; i < languageFilePathArray.Length; i++)
            {
                string languageFileContent = File.ReadAllText(languageFilePathArray[i]);
                if (string.IsNullOrEmpty(languageFileContent))
                {
                    Debug.LogWarning($"The Typing Language file located here: {languageFilePathArray[i]} is invalid... Check the file content.");
                    continue;
                }
                var language = JsonUtility.FromJson<TypingLanguage>(languageFileContent);

                //On ajoute le fichier langue au mod en cours
                AvailableTypingLanguages.Add(language);
            }
        }        

        //On check les challenges pour ce mod
        var challengeFolderDirectory = Path.Combine(modFolderDirectory, "TypingChallenges");
        if (Directory.Exists(challengeFolderDirectory))
        {
            //On check les fichier context du mod
            var contextFolderDirectory = Path.Combine(challengeFolderDirectory, "Contexts");
            if (Directory.Exists(contextFolderDirectory))
            {
                string[] contextFilePathArray = Directory.GetFiles(contextFolderDirectory, "*.json");

                //on transforme chaque fichier de context en fichier json context
                for (int i = 0; i < contextFilePathArray.Length; i++)
                {
                    string contextFileContent = File.ReadAllText(contextFilePathArray[i]);
                    // The base type is parsed first only to read the type field; that field picks
                    // the concrete subclass, and the JSON is then parsed a second time.
                    TypingContextModel context = JsonUtility.FromJson<TypingContextModel>(contextFileContent);

                    if (context == null)
                    {
                        Debug.LogWarning($"The context model file located here: {contextFilePathArray[i]} is invalid... Check the file content.");
                        continue;
                    }
                    if (context.type == null || context.type == "")
                    {
                        // Contexts with no type are dropped instead of being added as base models.
                        continue;
                    }
                    // GetType with a bare name finds only types in the calling assembly or core
                    // library that have no namespace; when none is found, the base-class instance
                    // is kept and added.
                    System.Type targetClass = System.Type.GetType("TypingContextModel" + context.type);
                    if (targetClass != null)
                    {
                        context = JsonUtility.FromJson(contextFileContent, targetClass) as TypingContextModel;
                    }
                    //On ajoute le fichier context au mods en cours
                    Game.instance.typingChallengesDirector.AddContextModel(context);
                }
            }

            //On check les challenge
            contextFolderDirectory = Path.Combine(challengeFolderDirectory, "Collections");
            if (Directory.Exists(contextFolderDirectory))
            {
                string[] collectionFilePathArray = Directory.GetFiles(contextFolderDirectory, "*.json");
                //on transforme chaque fichier de challenge en fichier json challenge
                for (int i = 0; i < collectionFilePathArray.Length; i++)
                {
                    string collectionFileContent = File.ReadAllText(collectionFilePathArray[i]);
                    if (string.IsNullOrEmpty(collectionFileContent))
                    {
                        Debug.LogWarning($"The collection file located here: {collectionFilePathArray[i]} is invalid... Check the file content.");
                        continue;
                    }
                    var challenge = JsonUtility.FromJson<TypingChallengeCollection>(collectionFileContent);

                    //On ajoute le fichier challenge au mods en cours
                    availableTypingChallengeCollections.Add(challenge);
                }
            }
        }
    }

    /// <summary>
    /// The paths come from Directory.GetFiles on the local machine, so they include the local root;
    /// the web loader appends them to the build URL.
    /// </summary>
    private void GenerateManifest(List<ModConfig> validMods)
    {
        ModsManifest modsManifest = new ModsManifest();
        modsManifest.mods = new ModManifest[validMods.Count];
        for (int i = 0; i < validMods.Count; i++)
        {
            ModManifest modManifest = new ModManifest();
            modManifest.directoryName = validMods[i].directoryName;


            //On va chercher les languages dans les dossiers
            var modFolderDirectory = GetModFullPath(validMods[i]);

            var languageFolderDirectory = Path.Combine(modFolderDirectory, "TypingLanguages");
            if (Directory.Exists(languageFolderDirectory))
            {
                modManifest.languagePaths = Directory.GetFiles(languageFolderDirectory, "*.json");
            }


            //On va chercher les challenges dans les dossiers
            var challengeFolderDirectory = Path.Combine(modFolderDirectory, "TypingChallenges");
            if (Directory.Exists(challengeFolderDirectory))
            {
                var contextFolderDirectory = Path.Combine(challengeFolderDirectory, "Contexts");
                if (Directory.Exists(contextFolderDirectory))
                {
                    modManifest.typingContextPaths = Directory.GetFiles(contextFolderDirectory, "*.json");
                }
                contextFolderDirectory = Path.Combine(challengeFolderDirectory, "Collections");
                if (Directory.Exists(contextFolderDirectory))
                {
                    modManifest.tccPaths = Directory.GetFiles(contextFolderDirectory, "*.json");
                }
            }

            //On ajoute le mod
            modsManifest.mods[i] = modManifest;
        }

        // The manifest is written under modsLocalPath, the same place LoadActivatedModsWebGL
        // requests it from.
        File.WriteAllText(Path.Combine(modsLocalPath, "ManifestWebGL.json"), JsonUtility.ToJson(modsManifest, true));
    }

    #region WebGLOverrides
    
    public IEnumerator LoadActivatedModsWebGL()
    {
        availableTypingChallengeCollections.Clear();
        AvailableTypingLanguages.Clear();

        //modDatabase vient de notre ProfileCurrent
        var modDatabase = Game.instance.profileDirector.GetCurrentModDatabase();
            
        var url = WebHelper.GetBaseUrl();
        url += $"builds/{websiteBuildConfig.buildPathName}";
        // Path.Combine joins web URL segments here, so the separator depends on the platform's
        // directory separator.
        url = Path.Combine(url, modsLocalPath, "ManifestWebGL.json");

        string result = "";
        yield return WebHelper.GetText(url, res => { result = res; });
        Debug.Log(url);
        Debug.Log(result);

        // An empty or failed response holds no manifest, so no mod is loaded.
        if (string.IsNullOrEmpty(result))
        {
            yield break;
        }
        var modsManifest = JsonUtility.FromJson<ModsManifest>(result);

        //on load tout nos mods en fonction de la liste de mods a charger sur unused
        for (int i = 0; i < modDatabase.modConfigs.Length; i++)
        {
            for (int j = 0; j < modsManifest.mods.Length; j++)
            {
                // Activated mods match by directory name only, and only the first manifest entry with that
                // name is loaded.
                if(modDatabase.modConfigs[i].isActivated && modsManifest.mods[j].directoryName == modDatabase.modConfigs[i].directoryName)
                {
                    //LoadMod webGL
                    yield return LoadModWebGL(modDatabase.modConfigs[i], modsManifest.mods[j]);
                    // Each mod is fully downloaded before the next starts, so languages keep
                    // database order, as the disk loader does.
                    break;
                }
            }
        }

        if (AvailableTypingLanguages.Count > 0)
        {
            SetTypingLanguage(0);
        }
    }

    public IEnumerator LoadModWebGL(ModConfig modConfig, ModManifest modManifest)
    {
        //On rcupere tous nos mods
        string url;
        var baseUrl = WebHelper.GetBaseUrl();
        baseUrl = baseUrl + $"builds/{websiteBuildConfig.buildPathName}";
        
        Debug.Log(Path.Combine(baseUrl, modsLocalPath, modConfig.directoryName));

        #region Webgl Loading Language
        //On check les mods is  jour pour tous les fichier de langue du mod
        string result = string.Empty;
        // Each path array is null when the folder was missing at manifest time, and the Length
        // check then throws.
        for (int i = 0; i < modManifest.languagePaths.Length; i++)
        {
            url = Path.Combine(baseUrl, modManifest.languagePaths[i]);
            yield return WebHelper.GetText(url, res => { result = res; });

            if (string.IsNullOrEmpty(result))
            {
                Debug.LogWarning($"The Typing Language file located here: {url} is invalid... Check the file content.");
                continue;
            }
            TypingLanguage language = JsonUtility.FromJson<TypingLanguage>(result);

            //On ajoute le fichier langue au mod en cours
            AvailableTypingLanguages.Add(language);
        }
        #endregion

        #region Webgl Loading Context
        for (int i = 0; i < modManifest.typingContextPaths.Length; i++)
        {
            url = Path.Combine(baseUrl, modManifest.typingContextPaths[i]);
            yield return WebHelper.GetText(url, res => { result = res; });

            TypingContextModel context = JsonUtility.FromJson<TypingContextModel>(result);

            if (context == null)
            {
                Debug.LogWarning($"The context model file located here: {url} is invalid... Check the file content.");
                continue;
            }
            if (context.type == null || context.type == "")
            {
                continue;
            }
            System.Type targetClass = System.Type.GetType("TypingContextModel" + context.type);
            if (targetClass != null)
            {
                context = JsonUtility.FromJson(result, targetClass) as TypingContextModel;
            }
            //On ajoute le fichier context au mods en cours
            Game.instance.typingChallengesDirector.AddContextModel(context);
        }
        #endregion

        #region WebGL Loading Collections
        for (int i = 0; i < modManifest.tccPaths.Length; i++)
        {
            url = Path.Combine(baseUrl, modManifest.tccPaths[i]);
            yield return WebHelper.GetText(url, res => { result = res; });
            if (string.IsNullOrEmpty(result))
            {
                Debug.LogWarning($"The collection file located here: {url} is invalid... Check the file content.");
                continue;
            }
            TypingChallengeCollection tcc = JsonUtility.FromJson<TypingChallengeCollection>(result);

            //On ajoute le fichier context au mods en cours
            availableTypingChallengeCollections.Add(tcc);
        }
        #endregion

    }


    #endregion

}
