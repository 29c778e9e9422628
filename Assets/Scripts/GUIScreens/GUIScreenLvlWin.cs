/*
 * Shows the level-complete screen. On Start it wires the menu, retry and next buttons, animates
 * the coin and score counters and the earned stars, updates the level's best score and time,
 * counts end-of-level statistics and saves the config. When the internet is reachable, and again
 * on every GetMe event, it posts the level best to the high-score service and rebuilds two
 * scroller pages: a global top list and a friends list. The fill callbacks check _isWindowBuilded,
 * so they do nothing before Start has finished or after OnDestroy. Rows come from one prefab, are
 * sorted by score and then time, and take avatars from a static cache keyed by URL that every
 * instance shares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using Debug=UnityEngine.Debug;
using Object=UnityEngine.Object;

public class GUIScreenLvlWin : MonoBehaviour
{
    private Transform _tr;
    /// <summary>
    /// Scrolls between the global page (page0) and the friends page (page1), which are both
    /// children of btnSlider.
    /// </summary>
    private Scroller _hsScroller;
    private Transform _hsPageGlobal, _hsPageFriends;
    /// <summary>
    /// Row prefab, loaded once in Awake and instantiated for every high-score entry on both pages.
    /// </summary>
    private GameObject _hsTableItemPrefab;

    private Sprite _sprProgressGlobal, _sprProgressFriends;
    private Button _btnLoginToFB;

    /// <summary>
    /// Set only when an existing best score or best time is beaten; the first result ever stored
    /// for a level does not count as a new record.
    /// </summary>
    private bool _isNewRecord;
    /// <summary>
    /// True only from the end of Start until OnDestroy; it gates the asynchronous page fillers and
    /// the Escape key.
    /// </summary>
    private bool _isWindowBuilded;

    /// <summary>
    /// Maps each player id from the global score rows to its row, so the name lookup can rename
    /// rows in place; cleared on every global refresh.
    /// </summary>
    private readonly Dictionary<string, HSData> _names = new Dictionary<string, HSData>();
    private readonly List<HSData> _hsDataGlobal = new List<HSData>();
    private readonly List<HSData> _hsDataFriends = new List<HSData>();
    /// <summary>
    /// Friend id to friend name, rebuilt on each friends fetch and used to show names instead of
    /// ids in friend rows.
    /// </summary>
    private readonly Dictionary<string ,string> _friends = new Dictionary<string, string>();

    /// <summary>
    /// Static, so downloaded avatars are reused by later instances of this screen and no URL is
    /// fetched twice once it is cached.
    /// </summary>
    private static readonly Dictionary<string, Texture2D> Avatars = new Dictionary<string, Texture2D>();

    void Awake()
    {
        // The page refreshes return early while _isWindowBuilded is false, so a GetMe raised
        // before Start finishes rebuilds nothing; OnDestroy removes the handler.
        FacebookUIManagerSkyCups.GetMe += FacebookUIManagerSkyCups_GetMe;

        _tr = transform;
        _hsScroller = _tr.FindChild("hsScroller").GetComponent<Scroller>();
        _hsPageGlobal = _hsScroller.transform.FindChild("btnSlider").FindChild("page0");
        _hsPageFriends = _hsScroller.transform.FindChild("btnSlider").FindChild("page1");
        _hsTableItemPrefab = Resources.Load<GameObject>("Prefabs/HSTableItem");
    }

    void Start()
    {
        #region Variables Initializing
        _sprProgressGlobal = _hsPageGlobal.FindChild("progress").GetComponent<Sprite>();
        // The spinners start hidden and are shown only while a page is loading.
        _sprProgressGlobal.gameObject.SetActive(false);
        _sprProgressGlobal.AnimAdd(0, Sprite.AnimModes.Cicle, 12, -2);

        _sprProgressFriends = _hsPageFriends.FindChild("progress").GetComponent<Sprite>();
        _sprProgressFriends.gameObject.SetActive(false);
        _sprProgressFriends.AnimAdd(0, Sprite.AnimModes.Cicle, 12, -2);

        _btnLoginToFB = _hsPageFriends.FindChild("LoginToFb").GetComponent<Button>();
        _btnLoginToFB.OnClick += _btnLoginToFB_OnClick;
        // Hidden until UpdatePageFriends finds no connected session.
        _btnLoginToFB.gameObject.SetActive(false);

        _hsScroller.AddObject(_hsPageGlobal);
        _hsScroller.AddObject(_hsPageFriends);
        _hsScroller.Reset(0);

        // Destroy takes effect at the end of the frame, so the rest of each handler still runs
        // after it is called.
        _tr.FindChild("btnMenu").GetComponent<Button>().OnClick += delegate(Button a)
        {
            Debug.Log("btnMenu pressed");
            Destroy(_tr.gameObject);
            LevelBehaviour.Instance.OnExit();
            return true;
        };
        _tr.FindChild("btnAgain").GetComponent<Button>().OnClick += delegate(Button a)
        {
            Debug.Log("btnAgain pressed");
            Destroy(_tr.gameObject);
            // A quick level is replayed as a new random level and returns whatever
            // InitiateLevelRandom reports; a story level restarts the same level.
            if (Levels.LevelCurrent.IsQuick)
           {
                return Main.InitiateLevelRandom();
            }
            else
                Main.Instance.InitiateLevel(Levels.LevelCurrent);
            return true;
        };

        _tr.FindChild("btnNext").GetComponent<Button>().OnClick += delegate(Button a)
        {
            Debug.Log("btnNext pressed");
            Destroy(_tr.gameObject);
            // On the last story level of a world, this starts the first level of the next world
            // that is open, multilevel and not empty. If no world qualifies, nothing starts, but
            // Start hides the button in that case.
            if (Levels.LevelCurrent.N == Levels.WorldCurrent.TotalStoryLevelsInWorld - 1)
            {
                if (Levels.WorldCurrent.I < Levels.Worlds.Count - 1)
                    for (int i = Levels.WorldCurrent.I + 1; i < Levels.Worlds.Count; i++)
                    {
                        Levels.World world = Levels.Worlds[i];
                        if (!world.OpenedCurr || !world.IsMultilevel || world.LevelsInWorld.Count <= 0) continue;
                        // The world being left is kept in WorldCurrentLast before the switch.
                        Levels.WorldCurrentLast = Levels.WorldCurrent;
                        Levels.WorldCurrent = world;
                        Main.Instance.InitiateLevel(world.LevelsInWorld[0]);
                        break;
                    }
            }
            else
                Main.Instance.InitiateLevel(Levels.WorldCurrent.LevelsInWorld[Levels.LevelCurrent.N + 1]);
            return true;
        };

        TextCounter tc = _tr.FindChild("coin").GetComponent<TextCounter>();
        tc.Reset(0);
        tc.Value = LevelBehaviour.Instance.CoinCount;

        tc = _tr.FindChild("Scores").GetComponent<TextCounter>();
        tc.Reset(0);
        tc.Value = Config.ScoresCurrent;

        _tr.FindChild("Lights").GetComponent<Sprite>().RotationSpeed = 0.4f;

        // Time is floored to whole seconds for display and for the record check. For example,
        // 125.7 s shows as minutes 2 and seconds 5 (not zero-padded) and is compared as 125.
        int time = Mathf.FloorToInt(Config.TimeOnLevel);
        // Stars are rated on the unrounded time.
        int starCount = Levels.LevelCurrent.CheckStarsByVals(Config.ScoresCurrent, Config.TimeOnLevel);

        _tr.FindChild("TimeMinutes").GetComponent<TextMesh>().text = (time / 60).ToString(CultureInfo.InvariantCulture);
        _tr.FindChild("TimeSeconds").GetComponent<TextMesh>().text = (time % 60).ToString(CultureInfo.InvariantCulture);
        
        bool hideNextLevelBtn = false;
        // Runs the same search as the btnNext handler, so at a world's last level the button stays
        // visible only if that handler would find a world to go to.
        if (Levels.LevelCurrent.N == Levels.WorldCurrent.TotalStoryLevelsInWorld - 1)
        {
            hideNextLevelBtn = true;
            if (Levels.WorldCurrent.I < Levels.Worlds.Count - 1)
                for (int i = Levels.WorldCurrent.I + 1; i < Levels.Worlds.Count; i++)
                {
                    Levels.World world = Levels.Worlds[i];
                    if (!world.OpenedCurr || !world.IsMultilevel || world.LevelsInWorld.Count <= 0) continue;
                    hideNextLevelBtn = false;
                    break;
                }
        }
        // The button is also hidden with zero stars, in a world that is not multilevel, or in a
        // world with a single level.
        if (hideNextLevelBtn || !Levels.WorldCurrent.IsMultilevel || starCount == 0 || Levels.WorldCurrent.LevelsInWorld.Count == 1)
            _tr.FindChild("btnNext").gameObject.SetActive(false);

        // A best equal to DEFAULTSCORE means nothing has been stored yet, so the current score is
        // written without any comparison and is not flagged as a record.
        bool isFirst = Levels.LevelCurrent.ScoreBest == Levels.Level.DEFAULTSCORE;
        if (Levels.LevelCurrent.ScoreBest < Config.ScoresCurrent || isFirst)
        {
            if (Config.StatTopHighscore < Config.ScoresCurrent)
                Config.StatTopHighscore = Config.ScoresCurrent;
            _isNewRecord |= !isFirst;
            Levels.LevelCurrent.ScoreBest = Config.ScoresCurrent;
        }
        // Same rule for time, but lower is better. For example, a stored best of 90 and a run of
        // 125.7 s floored to 125 leaves TimeBest at 90, while a run of 85 sets it to 85 and flags
        // a record.
        isFirst = Levels.LevelCurrent.TimeBest == Levels.Level.DEFAULTTIME;
        if (Levels.LevelCurrent.TimeBest > time || isFirst)
        {
            _isNewRecord |= !isFirst;
            Levels.LevelCurrent.TimeBest = time;
        }

        var spr1 = _tr.FindChild("Star1").GetComponent<SpriteScaled>();
        var spr2 = _tr.FindChild("Star2").GetComponent<SpriteScaled>();
        var spr3 = _tr.FindChild("Star3").GetComponent<SpriteScaled>();
        var starExpl = _tr.FindChild("starExploder").GetComponent<ParticleEmitter>();
        // Each earned star chains two colour animations, and the end of the second one bursts the
        // shared particle emitter at that star. The first-stage values grow per star (0.2, 0.6,
        // 1.0), and unearned stars are deactivated.
        if (starCount > 0)
        {
            spr1.AnimColorAdd(0, HelpMethods.WhiteTrans, 0.2f, HelpMethods.WhiteTrans, true).OnEnded += delegate(Sprite.AnimColor a1)
            {
                spr1.AnimColorAdd(0, Color.white, 0.4f, true).OnEnded += delegate(Sprite.AnimColor a2)
                                                                                {
                                                                                    starExpl.transform.localPosition = spr1.Trn.localPosition;
                                                                                    // The emitter is cleared before each burst because
                                                                                    // one emitter serves all three stars.
                                                                                    starExpl.ClearParticles();
                                                                                    starExpl.Emit();
                                                                                };
            };

            if (starCount > 1)
            {
                spr2.AnimColorAdd(0, HelpMethods.WhiteTrans, 0.6f, HelpMethods.WhiteTrans, true).OnEnded += delegate(Sprite.AnimColor a)
                {
                    spr2.AnimColorAdd(0, Color.white, 0.4f, true).OnEnded += delegate(Sprite.AnimColor a2)
                    {
                        starExpl.transform.localPosition = spr2.Trn.localPosition;
                        starExpl.ClearParticles();
                        starExpl.Emit();
                    };
                };

                if (starCount > 2)
                {
                    spr3.AnimColorAdd(0, HelpMethods.WhiteTrans, 1.0f, HelpMethods.WhiteTrans, true).OnEnded += delegate(Sprite.AnimColor a)
                    {
                        spr3.AnimColorAdd(0, Color.white, 0.4f, true).OnEnded += delegate(Sprite.AnimColor a2)
                        {
                            starExpl.transform.localPosition = spr3.Trn.localPosition;
                            starExpl.ClearParticles();
                            starExpl.Emit();
                        };
                    };
                } else spr3.Go.SetActive(false);
            }
            else
            {
                spr2.Go.SetActive(false);
                spr3.Go.SetActive(false);
            }
        }
        else
        {
            spr1.Go.SetActive(false);
            spr2.Go.SetActive(false);
            spr3.Go.SetActive(false);
        }

        if (_isNewRecord)
        {
            var sprNR = _tr.FindChild("newRecord").GetComponent<SpriteScaled>();
            sprNR.AnimColorAdd(0, HelpMethods.WhiteTrans, 0.5f, HelpMethods.WhiteTrans, true).OnEnded += delegate(Sprite.AnimColor a)
            {
                Main.SoundPlay(Resources.Load<AudioClip>("Sounds/gui/new_record"), false);
                sprNR.AnimColorAdd(0, Color.white, 0.2f, true);
            };
        }
        else
            _tr.FindChild("newRecord").gameObject.SetActive(false);

        // Stores this level's updated bests; the global config is saved later, after the
        // statistics and unlock checks.
        Levels.LevelCurrent.SavePrefs();

        #region Stats
        // Counts the level end by the last rebuild reason: Default is a normal end; Bomb, BombTap
        // and Reactor are bomb ends; any other reason is a special end.
        if (Collumn.CupsRemover.ReasonLast == Collumn.ColumnRebuildReasons.Default)
            Config.StatTotalEndsNorm++;
        else if (Collumn.CupsRemover.ReasonLast == Collumn.ColumnRebuildReasons.Bomb ||
                    Collumn.CupsRemover.ReasonLast == Collumn.ColumnRebuildReasons.BombTap ||
                    Collumn.CupsRemover.ReasonLast == Collumn.ColumnRebuildReasons.Reactor)
            Config.StatTotalEndsBomb++;
        else
            Config.StatTotalEndsSpec++;

        if (Levels.LevelCurrent.IsQuick)
            Config.StatTotalEndsQuick++;

        // Coins from this level go into the overall coin total.
        Config.GameCoinCount += LevelBehaviour.Instance.CoinCount;
        #endregion

        // Achievements, world unlocks and trophies each get a badge with the same sound only when
        // their Check reports something; otherwise the badge object is hidden.
        if (Achievements.Check())
        {
            var sprNA = _tr.FindChild("newAchiev").GetComponent<SpriteScaled>();
            sprNA.AnimColorAdd(0, HelpMethods.WhiteTrans, 0.5f, HelpMethods.WhiteTrans, true).OnEnded += delegate(Sprite.AnimColor a)
            {
                Main.SoundPlay(Resources.Load<AudioClip>("Sounds/gui/new_record"), false);
                sprNA.AnimColorAdd(0, Color.white, 0.7f, true);
            };
        }
        else
            _tr.FindChild("newAchiev").gameObject.SetActive(false);

        if (Levels.Check())
        {
            var sprNWP = _tr.FindChild("newWorld").GetComponent<SpriteScaled>();
            sprNWP.AnimColorAdd(0, HelpMethods.WhiteTrans, 0.5f, HelpMethods.WhiteTrans, true).OnEnded += delegate(Sprite.AnimColor a)
            {
                Main.SoundPlay(Resources.Load<AudioClip>("Sounds/gui/new_record"), false);
                sprNWP.AnimColorAdd(0, Color.white, 0.7f, true);
            };
        }
        else
            _tr.FindChild("newWorld").gameObject.SetActive(false);

        if (Trophies.Check())
        {
            var sprNT = _tr.FindChild("newTrophy").GetComponent<SpriteScaled>();
            sprNT.AnimColorAdd(0, HelpMethods.WhiteTrans, 0.5f, HelpMethods.WhiteTrans, true).OnEnded += delegate(Sprite.AnimColor a)
            {
                Main.SoundPlay(Resources.Load<AudioClip>("Sounds/gui/new_record"), false);
                sprNT.AnimColorAdd(0, Color.white, 0.7f, true);
            };
        }
        else
            _tr.FindChild("newTrophy").gameObject.SetActive(false);


        #endregion

        // Set only after everything above is done, so the asynchronous fillers and the Escape key
        // act only on a finished screen.
        _isWindowBuilded = true;

        Config.Save();

        

        // Offline, neither page is requested here; both stay empty until a GetMe event.
        if (Config.IsInternetReachable)
        {
            if (FacebookUIManagerSkyCups.IsOnlineAndConnected && FacebookUIManagerSkyCups.IsHasPublishPermissions)
                FacebookUIManagerSkyCups.TryPostScore(Config.ScoresCurrent);

            // Called directly to run the same post-and-refresh that the GetMe event triggers.
            FacebookUIManagerSkyCups_GetMe();
        }
    }

    /// <summary>
    /// Runs once from Start when online and again on every GetMe event: it posts the record and
    /// then rebuilds both pages.
    /// </summary>
    private void FacebookUIManagerSkyCups_GetMe()
    {
        SendRecord();
        UpdatePageGlobal();
        UpdatePageFriends();
    }

    /// <summary>
    /// Posts the level's stored best score and time, not this run's values, under the player's id;
    /// skipped while no profile is loaded.
    /// </summary>
    private void SendRecord()
    {
        if (FacebookUIManagerSkyCups.Me != null)
            StaticCoroutine.DoCoroutine(HSController.PostScore(FacebookUIManagerSkyCups.Me.id, Levels.LevelCurrent.NameInDB, Levels.LevelCurrent.ScoreBest, Levels.LevelCurrent.TimeBest));
    }

    /// <summary>
    /// Returns false without trying to log in when the internet is not reachable.
    /// </summary>
    private static bool _btnLoginToFB_OnClick(Button sender)
    {
        if (!Config.IsInternetReachable) return false;
        FacebookUIManagerSkyCups.TryLogin();
        return true;
    }

    void Update()
    {
        // Escape goes through the menu button's TryClick, so it follows the same path as pressing
        // btnMenu.
        if (Input.GetKeyDown(KeyCode.Escape) && _isWindowBuilded)
            _tr.FindChild("btnMenu").GetComponent<Button>().TryClick();
    }

    void OnDestroy()
    {
        _isWindowBuilded = false;
        // GetMe is static, so without this it would keep calling into the destroyed screen.
        FacebookUIManagerSkyCups.GetMe -= FacebookUIManagerSkyCups_GetMe;
        _btnLoginToFB.OnClick -= _btnLoginToFB_OnClick;
    }

    /// <summary>
    /// Destroys the old rows, clears the lookup, shows the spinner and requests this level's global
    /// scores with no id filter; the rows arrive in StartFillPageGlobal.
    /// </summary>
    void UpdatePageGlobal()
    {
        if (!_isWindowBuilded) return;
        foreach (var item in _hsDataGlobal)
            if (item.TableItem != null)
                Destroy(item.TableItem.gameObject);
        _hsDataGlobal.Clear();
        _names.Clear();

        _sprProgressGlobal.gameObject.SetActive(true);

        StaticCoroutine.DoCoroutine(HSController.GetScoresByFBIDandLevel(StartFillPageGlobal, null, Levels.LevelCurrent.NameInDB, null), null);
    }

    /// <summary>
    /// Each row holds the player id at index 0, the score at index 2 and the time at index 3. A
    /// null list means the fetch failed: the spinner is hidden and nothing is drawn.
    /// </summary>
    void StartFillPageGlobal(List<string[]> lines)
    {
        if (!_isWindowBuilded) return;
        HSData meData = null;
        if (lines == null)
        {
            _sprProgressGlobal.gameObject.SetActive(false);
            Debug.LogWarning("StartFillPageGlobal : Unable to fetch global HighScores data.");
        }
        else if (lines.Count > 0)
        {
            // Joins the ids of the other players into one query with '+or+'. For example, ids 11
            // and 22 give ...where+id=11+or+id=22. The player's own row is kept aside as meData
            // instead.
            StringBuilder sb = new StringBuilder("select+id,name+from+profile+where+");
            bool needSeparator = false;
            foreach (string[] line in lines)
            {
                HSData _hsData = new HSData {UserName = line[0], Score = line[2], Time = line[3]};
                // Ids must not repeat in the response, because Dictionary.Add throws on a repeated
                // key.
                _names.Add(line[0], _hsData);
                if (FacebookUIManagerSkyCups.Me == null || (FacebookUIManagerSkyCups.Me != null && line[0] != FacebookUIManagerSkyCups.Me.id))
                {
                    if (needSeparator)
                        sb.Append("+or+");
                    else
                        needSeparator = true;
                    sb.Append("id=");
                    sb.Append(line[0]);
                }
                else if (meData == null && FacebookUIManagerSkyCups.Me != null && line[0] == FacebookUIManagerSkyCups.Me.id)
                    meData = _hsData;

                _hsDataGlobal.Add(_hsData);
            }

            // OnGetNamesFromFacebook renames the rows from the query result, and FillPageGlobal is
            // handed to DoCoroutine to draw them.
            StaticCoroutine.DoCoroutine(FacebookUIManagerSkyCups.AnonymousFQL(sb.ToString(), OnGetNamesFromFacebook), FillPageGlobal);
        }

        // When the player's id is not among the fetched rows, a local row is appended for them.
        if (meData == null)
        {
            meData = new HSData();
            _hsDataGlobal.Add(meData);
        }

        // The player's row always shows the local bests, which replace any server values.
        meData.UserName = "YOU";
        meData.Score = Levels.LevelCurrent.ScoreBest.ToString();
        meData.Time = Levels.LevelCurrent.TimeBest.ToString();
        if (FacebookUIManagerSkyCups.Me == null)
            meData.AvatarURL = String.Empty;
        else
            meData.AvatarURL = "https://graph.facebook.com/" + FacebookUIManagerSkyCups.Me.id + "/picture?type=square";

        _hsDataGlobal.Sort(CompareHS);

        // Trims to 5 rows from the bottom while keeping the player's row: when the loop reaches
        // meData, it removes the row above instead. For example, with 8 rows and the player at
        // index 6, it removes index 7, then 5, then 4, leaving the top four plus the player.
        if (_hsDataGlobal.Count > 5)
            for (int i = _hsDataGlobal.Count - 1; i >= 0; i--)
            {
                if (_hsDataGlobal[i] == meData)
                    _hsDataGlobal.RemoveAt(i - 1);
                else
                    _hsDataGlobal.RemoveAt(i);
                if (_hsDataGlobal.Count == 5)
                    break;
            }
        // An empty result starts no name query, so the page is drawn here straight away.
        if (lines != null && lines.Count == 0) FillPageGlobal();
    }

    /// <summary>
    /// Rows are stacked 0.4 units apart going down and numbered like "1. name".
    /// </summary>
    void FillPageGlobal()
    {
        if (!_isWindowBuilded) return;
        Vector3 lPos = new Vector3(0, 0, 0);
        int num = 0;
        foreach (var item in _hsDataGlobal)
        {
            Transform go = ((GameObject) Instantiate(_hsTableItemPrefab)).transform;
            go.parent = _hsPageGlobal;
            go.localPosition = lPos;
            lPos.y -= 0.4f;

            HighScoreTableItem hsti = go.GetComponent<HighScoreTableItem>();
            item.TableItem = hsti;
            hsti.UserName = (++num) + ". " + item.UserName;
            hsti.Score = item.Score;

            // Each row loads its avatar on its own; rows without an avatar URL stay without one.
            StaticCoroutine.DoCoroutine(GetAvatarForHSData(item), null);
        }

        _sprProgressGlobal.gameObject.SetActive(false);
    }

    /// <summary>
    /// The response's data list holds entries with id and name. Unidecode turns each name into
    /// ASCII text. The _names indexer throws for an id that was not part of the query.
    /// </summary>
    void OnGetNamesFromFacebook(object obj)
    {
        Dictionary<string, object> dict = (Dictionary<string, object>)obj;
        List<object> list = (List<object>)dict["data"];
        foreach (Dictionary<string, object> entry in list)
        {
            string id = entry["id"].ToString();
            HSData hsData = _names[id];
            hsData.UserName = UnidecodeSharpFork.Unidecoder.Unidecode((string)entry["name"]);
            hsData.AvatarURL = "https://graph.facebook.com/" + id + "/picture?type=square";
        }
    }

    /// <summary>
    /// Score and Time stay as text, as received or formatted, and CompareHS parses them when
    /// sorting.
    /// </summary>
    private class HSData
    {
        public string UserName, Score, Time;
        public Texture2D Avatar;
        public string AvatarURL;
        public HighScoreTableItem TableItem;
    }

    /// <summary>
    /// When not connected, shows the login button instead of the spinner. Otherwise it asks for the
    /// friend list and continues in OnGetFriends.
    /// </summary>
    void UpdatePageFriends()
    {
        if (!_isWindowBuilded) return;
        foreach (var item in _hsDataFriends)
            Destroy(item.TableItem.gameObject);
        _hsDataFriends.Clear();

        if (FacebookUIManagerSkyCups.IsOnlineAndConnected)
        {
            _btnLoginToFB.gameObject.SetActive(false);
            _sprProgressFriends.gameObject.SetActive(true);
            Facebook.instance.getFriends(OnGetFriends);
        }
        else
        {
            _btnLoginToFB.gameObject.SetActive(true);
            _sprProgressFriends.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds a comma-separated id list (friends 11 and 22 give "11,22") and requests their scores
    /// for this level, with "4" passed as the last argument. With no friends it skips the request
    /// and draws just the player's own row.
    /// </summary>
    private void OnGetFriends(string str, FacebookFriendsResult obj)
    {
        _friends.Clear();
        if (obj == null)
        {
            Debug.LogWarning("OnGetFriends : Unable to fetch friends.");
            return;
        }
        bool needSeparator = false;
        StringBuilder sb = new StringBuilder();
        Debug.LogWarning("LvlWin :: OnGetFriends :: Count=" + obj.data.Count);
        foreach (var item in obj.data)
        {
            _friends.Add(item.id, item.name);
            if (needSeparator)
                sb.Append(',');
            else
                needSeparator = true;
            sb.Append(item.id);
        }
        if (sb.Length == 0)
            FillPageFriends(new List<string[]>());
        else
            StaticCoroutine.DoCoroutine(HSController.GetScoresByFBIDandLevel(FillPageFriends, sb.ToString(), Levels.LevelCurrent.NameInDB, "4"), null);
    }

    /// <summary>
    /// Unlike the global page, this list is not trimmed, and rows are numbered like "1 name"
    /// without a dot.
    /// </summary>
    void FillPageFriends(List<string[]> lines)
    {
        if (!_isWindowBuilded) return;
        if (lines == null)
        {
            Debug.LogWarning("FillPageFriends : Unable to fetch HS data.");
            _sprProgressFriends.gameObject.SetActive(false);
            return;
        }
        foreach (string[] line in lines)
        {
            HSData item = new HSData {UserName = line[0]};
            string nameOfFriend;
            // Ids that have no friend name keep the raw id as their display name.
            if (_friends.TryGetValue(line[0], out nameOfFriend))
                item.UserName = UnidecodeSharpFork.Unidecoder.Unidecode(nameOfFriend);
            item.Score = line[2];
            item.Time = line[3];
            item.AvatarURL = "https://graph.facebook.com/" + line[0] + "/picture?type=square";

            _hsDataFriends.Add(item);
        }

        // The player's row always comes from the local bests and is added after the server rows.
        HSData meData = new HSData();
        if (FacebookUIManagerSkyCups.Me != null)
            meData.AvatarURL = "https://graph.facebook.com/" + FacebookUIManagerSkyCups.Me.id + "/picture?type=square";
        else
            meData.AvatarURL = String.Empty;
        meData.UserName = "YOU";
        meData.Score = Levels.LevelCurrent.ScoreBest.ToString();
        meData.Time = Levels.LevelCurrent.TimeBest.ToString();
        _hsDataFriends.Add(meData);

        _hsDataFriends.Sort(CompareHS);

        _sprProgressFriends.gameObject.SetActive(false);

        Vector3 lPos = new Vector3(0, 0, 0);
        int num = 0;
        foreach (var item in _hsDataFriends)
        {
            Transform go = ((GameObject)Instantiate(_hsTableItemPrefab)).transform;
            go.parent = _hsPageFriends;
            go.localPosition = lPos;
            lPos.y -= 0.4f;

            HighScoreTableItem hsti = go.GetComponent<HighScoreTableItem>();
            item.TableItem = hsti;
            hsti.UserName = (++num) + " " + item.UserName;
            hsti.Score = item.Score;

            StaticCoroutine.DoCoroutine(GetAvatarForHSData(item), null);
        }
    }

    /// <summary>
    /// Sorts by score descending, then by time ascending. For example, (500, 90) comes before (500,
    /// 120), and both come before (400, 30). Both fields must be integer text, or int.Parse throws.
    /// </summary>
    static int CompareHS(HSData x, HSData y)
    {
        int ua = int.Parse(x.Score, CultureInfo.InvariantCulture);
        int ub = int.Parse(y.Score, CultureInfo.InvariantCulture);

        if (ua > ub)
            return -1;
        if (ua < ub)
            return 1;

        ua = int.Parse(x.Time, CultureInfo.InvariantCulture);
        ub = int.Parse(y.Time, CultureInfo.InvariantCulture);
        if (ua < ub)
            return -1;
        if (ua > ub)
            return 1;

        return 0;
    }

    /// <summary>
    /// Uses the cached texture for the URL or downloads it. The cache is checked again after the
    /// download because another coroutine may have stored the same URL meanwhile, and Add would
    /// throw on that key.
    /// </summary>
    static IEnumerator GetAvatarForHSData(HSData hsData)
    {
        if (!string.IsNullOrEmpty(hsData.AvatarURL) && !Avatars.TryGetValue(hsData.AvatarURL, out hsData.Avatar))
        {
            WWW www = new WWW(hsData.AvatarURL);
            yield return www;

            if (!Avatars.TryGetValue(hsData.AvatarURL, out hsData.Avatar))
            {
                if (string.IsNullOrEmpty(www.error) && www.texture != null)
                {
                    hsData.Avatar = www.texture;
                    Avatars.Add(hsData.AvatarURL, hsData.Avatar);
                }
                else
                    Debug.LogWarning("error "+www.error);
            }
        }

        // Each row gets its own copy of the cached texture; nothing is set if the row was never
        // built or no texture was obtained.
        if (hsData.TableItem != null && hsData.Avatar != null)
            hsData.TableItem.Avatar = (Texture2D)Instantiate(hsData.Avatar);
    }
}
