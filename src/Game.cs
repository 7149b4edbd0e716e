/*
 * Acts as the single global access point. Awake stores itself in a static field and fetches every
 * director from the same game object. Start then loads profiles, selects profile 0, loads the
 * activated mods and starts a run, in that order. On a WebGL player the same steps run as a
 * coroutine that waits for each step to finish, while on other platforms they run one after
 * another in a single call.
 */
using System.Collections;
using UnityEngine;

public class Game : MonoBehaviour
{
    /// <summary>
    /// Other scripts reach every director through this field, so it stays null until this Awake
    /// runs, and a second Game would replace it.
    /// </summary>
    public static Game instance;

    [HideInInspector] public RoomDirector roomDirector;
    [HideInInspector] public PlayerDirector playerDirector;
    [HideInInspector] public TypingBoxesDirector typingBoxesDirector;
    [HideInInspector] public ModsDirector modsDirector;
    [HideInInspector] public TypingChallengesDirector typingChallengesDirector;
    [HideInInspector] public TextInputDirector textInputDirector;
    [HideInInspector] public HudDirector hudDirector;
    [HideInInspector] public AudioDirector audioDirector;
    [HideInInspector] public TypingBoxEffectsDirector typingBoxEffectsDirector;
    [HideInInspector] public GameTime time;
    [HideInInspector] public EffectsDirector effectsDirector;
    [HideInInspector] public ThingsDirector thingsDirector;
    [HideInInspector] public RunDirector runDirector;
    [HideInInspector] public MenuDirector menuDirector;
    [HideInInspector] public StatsDirector statsDirector;
    [HideInInspector] public MapDirector mapDirector;
    [HideInInspector] public ProfileDirector profileDirector;

    private void Awake()
    {
        instance = this;

        // Every director is looked up on this same game object, and any that is absent leaves its
        // field null.
        roomDirector = GetComponent<RoomDirector>();
        playerDirector = GetComponent<PlayerDirector>();
        typingBoxesDirector = GetComponent<TypingBoxesDirector>();
        typingChallengesDirector = GetComponent<TypingChallengesDirector>();
        textInputDirector = GetComponent<TextInputDirector>();
        hudDirector = GetComponent<HudDirector>();
        audioDirector = GetComponent<AudioDirector>();
        typingBoxEffectsDirector = GetComponent<TypingBoxEffectsDirector>();
        time = GetComponent<GameTime>();
        effectsDirector = GetComponent<EffectsDirector>();
        thingsDirector = GetComponent<ThingsDirector>();
        runDirector = GetComponent<RunDirector>();
        menuDirector = GetComponent<MenuDirector>();
        statsDirector = GetComponent<StatsDirector>();
        modsDirector = GetComponent<ModsDirector>();
        mapDirector = GetComponent<MapDirector>();
        profileDirector = GetComponent<ProfileDirector>();
    }

    void Start()
    {
        // A web player gets the coroutine path, which yields on each load step; other platforms
        // load synchronously.
        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            StartCoroutine(LoadGameWebGL());
        }
        else
        {
            LoadGame();
        }
    }

    /// <summary>
    /// Coroutine variant of LoadGame with the same order, which Start runs on a web player.
    /// </summary>
    IEnumerator LoadGameWebGL()
    {
        yield return profileDirector.LoadProfilesWebGL();
        yield return profileDirector.SetCurrentProfileWebGL(0);
        yield return modsDirector.LoadActivatedModsWebGL();

        runDirector.StartRun();
    }

    void LoadGame()
    {
        profileDirector.LoadProfiles();

        // Profile 0 is selected unconditionally, before mods are loaded.
        profileDirector.SetCurrentProfile(0);

        modsDirector.LoadActivatedMods();

        runDirector.StartRun();
    }
}
