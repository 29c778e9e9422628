/*
 * Starts the scene and routes between menus and levels. Awake initialises the static subsystems in
 * order, caches camera, GUI and audio objects in static fields that other code reads, and
 * subscribes to LevelBehaviour's static win, loss and exit events. Start shows the first page, and
 * world and level selection move through GUIScreenPage. Starting a level hides the menu pages
 * until a loss or exit shows them again. SoundPlay and TryStartMusic use the AudioSources found in
 * Awake, so they only work after Awake has run.
 */
using UnityEngine;

/// <summary>
/// Корневой скрипт сцены: запуск игры, меню и уровни
/// </summary>
public class Main : MonoBehaviour
{
    public enum MenuModes
    {
        MenuVersionChoose,
        MenuMain,
        MenuSetSelect,
        MenuLevelSelect,
        MenuDiffSelect,
        MenuSpecials,
        MenuAchiev,
        MenuPlateShop,
        MenuStatistic,
        MenuTrophies
    }

    public static Main Instance;
    public static MenuModes MenuMode;

    public static Transform CamTransform;
    public static Vector3 CamTargetLerpPos;
    public static Vector2 CamSizeOnScene;

    public static Transform trGUIingame;
    public static Button BtnPause;
    public static TextCounter _scoreCounter;

    public static AudioSource _audioSfx;
    public static AudioSource _audioOst;
    public static AudioThrowPlayer AudioThrowPlayer;

    public GameObject ScoreBoard;
    public GameObject SlashTrail;
    public GameObject cup1;

    public AudioClip audioBombBreak, audioBombExpl;
    public AudioClip audioChamelionExpl, audioChamelionFly;
    public AudioClip audioClockExpl;
    public AudioClip audioCoinPick;
    public AudioClip audioFreezeExpl, audioFreezeFly, audioFreezeHit;
    public AudioClip audioMagnetExpl, audioMagnetFly;
    public AudioClip audioReactorExpl, audioReactorFly, audioReactorHit;
    public AudioClip audioSOSActive, audioSOSFly;
    public AudioClip audioTotemActive, audioTotemExpl;

    private static AudioClip _soundLast;
    private static float _soundLastTime = -1;

    #region gameobject
    void Awake()
    {
        Instance = this;

        // Config comes first because its volumes are read below and its Tags in Start.
        // Levels.Initialize runs before UpdateResources so resources are looked up against
        // whatever current world Levels holds by then.
        Config.Init();
        Achievements.Initialize();
        Plates.Initialize();
        Levels.Initialize();
        Trophies.Initialize();
        ResourceManager.UpdateResources();

        Transform tr = transform;

        CamTransform = tr.FindChild("Camera");
        Camera cam = CamTransform.GetComponent<Camera>();
        // Half-extents of the orthographic view in world units: orthographicSize 5 with aspect 1.5
        // gives (7.5, 5). FadeInOut doubles this to cover the screen.
        CamSizeOnScene = new Vector2(cam.orthographicSize * cam.aspect, cam.orthographicSize);
        CamTargetLerpPos = CamTransform.position;

        GUIScreenPage.TrRoot = CamTransform.FindChild("GUI");
        GUIScreenPage.ObjGUICommon = GUIScreenPage.TrRoot.FindChild("GUICommon").gameObject;
        GUIScreenPage.ObjBtnBack = GUIScreenPage.ObjGUICommon.transform.FindChild("btnBack").gameObject;
        GUIScreenPage.ObjBtnBack.GetComponent<Button>().OnClick += a =>
        {
            GUIScreenPage.Back();
            return true;
        };
        GUIScreenPage.GetPrecreatedPagesOnObject(GUIScreenPage.TrRoot);

        trGUIingame = CamTransform.FindChild("GUIingame");
        BtnPause = trGUIingame.FindChild("btnPause").GetComponent<Button>();
        _scoreCounter = trGUIingame.FindChild("Scores").GetComponent<TextCounter>();
        trGUIingame.gameObject.SetActive(false);

        _audioSfx = tr.FindChild("AudioSfx").GetComponent<AudioSource>();
        _audioOst = tr.FindChild("AudioOst").GetComponent<AudioSource>();
        AudioThrowPlayer = tr.FindChild("AudioThrow").GetComponent<AudioThrowPlayer>();
        _audioSfx.volume = Config.AudioSoundVelocity;
        // The throw player has its own AudioSource, so it needs the sound volume set separately.
        AudioThrowPlayer.audio.volume = Config.AudioSoundVelocity;
        _audioOst.volume = Config.AudioMusicVelocity;

        LevelBehaviour.WinEvent += LevelBehaviour_WinEvent;
        LevelBehaviour.LostEvent += LevelBehaviour_LostEvent;
        LevelBehaviour.ExitEvent += LevelBehaviour_ExitEvent;
    }

    void Start()
    {
        GUIScreenPage.IsShowing = true;
        // A "full" tag in the config skips the version-choice page.
        GUIScreenPage.GoTo(Config.Tags.Contains("full") ? "GUIMainMenu" : "GUIVersionChoose");
    }

    void Update()
    {
        // Назад по кнопке "назад" в меню
        if (GUIScreenPage.IsShowing && Input.GetKeyDown(KeyCode.Escape) &&
            MenuMode != MenuModes.MenuVersionChoose && GUIScreenPage.PagesStack.Count > 1)
        {
            // Reached only off the version-choice page and with more than one page stacked, so
            // Escape never pops the root page.
            GUIScreenPage.Back();
        }
    }

    void OnDestroy()
    {
        // The LevelBehaviour events are static, so without unsubscribing they would keep calling
        // this destroyed instance.
        LevelBehaviour.WinEvent -= LevelBehaviour_WinEvent;
        LevelBehaviour.LostEvent -= LevelBehaviour_LostEvent;
        LevelBehaviour.ExitEvent -= LevelBehaviour_ExitEvent;
        Config.Save();
    }
    #endregion

    #region Levels
    public void InitiateWorld(Levels.World world)
    {
        Levels.WorldCurrent = world;
        world.SetViewed();

        // Worlds with several levels go to level selection; a single-level world goes straight to
        // difficulty selection.
        GUIScreenPage.GoTo(world.IsMultilevel ? "GUISelectLevel" : "GUIDiffSelect");
    }

    public void InitiateLevel(Levels.Level level)
    {
        if (GUIScreenPage.IsShowing)
            GUIScreenPage.IsShowing = false;

        // Making the level's world current lets ResourceManager.LoadResource(name) resolve against
        // it.
        Levels.WorldCurrent = level.Setting;
        LevelBehaviour.Create(level);
    }

    /// <summary>
    /// Быстрая игра: случайный быстрый уровень
    /// </summary>
    public static bool InitiateLevelRandom()
    {
        var quick = new System.Collections.Generic.List<Levels.Level>();
        // Only opened worlds contribute, and each quick level is added once, so every candidate is
        // equally likely.
        foreach (Levels.World world in Levels.Worlds)
        {
            if (!world.OpenedCurr) continue;
            foreach (Levels.Level level in world.LevelsInWorld)
                if (level.IsQuick) quick.Add(level);
        }

        if (quick.Count == 0)
        {
            Debug.LogWarning("No quick levels");
            return false;
        }

        // Integer Random.Range excludes its upper bound, giving an index from 0 to Count-1.
        // Instance must already be set by Awake.
        Instance.InitiateLevel(quick[UnityEngine.Random.Range(0, quick.Count)]);
        return true;
    }

    void LevelBehaviour_WinEvent(LevelBehaviour lvlBehaviour)
    {
        // Parented to the camera at z 1 so the win screen sits in front of the view wherever the
        // camera is.
        Transform trWin = ((GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/GUIScreenLvlWin"))).transform;
        trWin.parent = CamTransform;
        trWin.localPosition = new Vector3(0, 0, 1);
    }

    void LevelBehaviour_LostEvent(LevelBehaviour lvlBehaviour)
    {
        // A loss is counted and saved before the menu pages show again, so achievement and trophy
        // checks see the new total.
        Config.StatTotalEndsLoses++;
        Achievements.Check();
        Trophies.Check();
        Config.Save();

        GUIScreenPage.IsShowing = true;
    }

    void LevelBehaviour_ExitEvent(LevelBehaviour lvlBehaviour)
    {
        GUIScreenPage.IsShowing = true;
    }
    #endregion

    #region Sounds
    /// <summary>
    /// Звук; once - не повторять тот же звук в одном кадре
    /// </summary>
    public static void SoundPlay(AudioClip clip, bool once = true)
    {
        if (clip == null) return;
        // Time.time is constant within a frame, so with once set a second request for the same
        // clip in that frame is dropped. A different clip still plays and becomes the new last
        // one.
        if (once && clip == _soundLast && _soundLastTime == Time.time) return;

        _soundLast = clip;
        _soundLastTime = Time.time;
        _audioSfx.PlayOneShot(clip);
    }

    public static void TryStartMusic()
    {
        // Clearing the clip lets a later TryStartMusic(clip) start that same clip again instead of
        // skipping it.
        _audioOst.Stop();
        _audioOst.clip = null;
    }

    public static void TryStartMusic(AudioClip clip)
    {
        // A clip that is already assigned is left alone, so repeated calls don't restart the
        // track.
        if (clip == null || _audioOst.clip == clip) return;

        _audioOst.clip = clip;
        _audioOst.Play();
    }
    #endregion
}
