/*
 * Runs a level in which the player swipes cups sideways out of a vertical column while a timer
 * inserts new cups. The level is won when the column holds a single cup, and lost when the elapsed
 * level time passes the level's bronze time. OnStart builds the column, adds the hippo character
 * and subscribes to column, swipe and character events; Clear removes those subscriptions. Swipe
 * input flows through the static _swipes table: touch begin creates an entry, each move may throw
 * the cup under the finger, and touch end removes the entry. Column rebuilds and finished throws
 * both add score and trigger sounds and character reactions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;


public class LevelBehaviourNoFail : LevelBehaviour
{
    /// <summary>
    /// One entry per active touch, keyed by the TouchInfo object. It is static, so it is shared by
    /// every instance, and Clear does not empty it; entries leave only through MovementBySwipe.End.
    /// </summary>
    private static readonly Dictionary<SwipeDrag.TouchInfo, MovementBySwipe> _swipes = new Dictionary<SwipeDrag.TouchInfo, MovementBySwipe>();
    private CupChar _hippo;
    /// <summary>
    /// Counts cup-removal rebuilds since the column last finished moving; it multiplies default
    /// rebuild scores and is reset in CupColumn_MovementsFinished.
    /// </summary>
    private int _comboCount;
    /// <summary>
    /// Level totals, zeroed in OnStart and only incremented in this class.
    /// </summary>
    private int totalComboCount;
    private int totalCupsDeleted;
    private Levels.LevelNoFail _lvlNF;
    private Collumn _cupColumn;
    private readonly Vector3 collumnPosition = new Vector3(0f, -2f, 2f);

    /// <summary>
    /// A touch that starts on a button gets no swipe entry, so SwipeDrag_OnMove ignores it for its
    /// whole lifetime.
    /// </summary>
    private void SwipeDrag_OnTouchBegin(SwipeDrag.TouchInfo touchInfo)
    {
        if (GameState == GameStates.Play)
        {
            if (Button.CheckPressed(touchInfo.PosStart) != null)
                return;

            MovementBySwipe.Begin(touchInfo);
        }
    }

    private void SwipeDrag_OnMove(SwipeDrag.TouchInfo touchInfo)
    {
        MovementBySwipe swipe;
        if (GameState == GameStates.Play && _swipes.TryGetValue(touchInfo, out swipe))
        {
            // The trail follows the finger at the same z used when the trail was created.
            Vector3 pos = touchInfo.PosEnd;
            pos.z = -4.5f;
            swipe.Trail.Tr.position = pos;

            // Direction 1 means the finger moved left since the last move, and 2 means it moved
            // right; equal x keeps the previous value, which starts at 0.
            var oldDirection = swipe.Direction;
            if (swipe.OldEndPos.x > touchInfo.PosEnd.x)
                swipe.Direction = 1;
            else if (swipe.OldEndPos.x < touchInfo.PosEnd.x)
                swipe.Direction = 2;

            swipe.OldEndPos = touchInfo.PosEnd;

            int indexOfFallingCup;
            // A throw needs a known direction, more than 0.1 units of horizontal travel from
            // PosStart, no earlier throw in this stroke, and the finger over a cup whose column
            // index is returned.
            if (swipe.Direction > 0 &&
                !Mathfx.Approx(touchInfo.PosEnd.x, touchInfo.PosStart.x, 0.1f) &&
                !touchInfo.IsSwiped &&
                _cupColumn.IsSwipeOverCup(touchInfo.PosEnd, out indexOfFallingCup))
            {
                // урезанный обучающий слайд
                if (!Tutorial.WasSlided(touchInfo.PosEnd, swipe.Direction == 1 ? Tutorial.SlideDirections.Left : Tutorial.SlideDirections.Right))
                {
                    // OldEndPos is already updated here, but the direction-reversal reset below is
                    // skipped for this move.
                    return;
                }


                if (swipe.Direction == 1)
                {
                    ThrowCupToLeft(indexOfFallingCup);
                }
                else if (swipe.Direction == 2)
                {
                    ThrowCupToRight(indexOfFallingCup);
                }

                // Blocks further throws until the finger reverses direction.
                touchInfo.IsSwiped = true;
            }

            // A reversal starts a new stroke: PosStart moves to the current point and IsSwiped
            // clears, so a zig-zag can throw one cup per leg. For example, moving right throws a
            // cup; on turning left the 0.1 distance is measured again from the turning point. The
            // first move from direction 0 also resets PosStart.
            if (swipe.Direction != oldDirection && swipe.Direction != 0)
            {
                touchInfo.PosStart = touchInfo.PosEnd;
                touchInfo.IsSwiped = false;
            }
        }
    }

    /// <summary>
    /// Also subscribed to ResetEvent, so a reset touch ends its swipe the same way.
    /// </summary>
    private static void SwipeDrag_OnTouchEnd(SwipeDrag.TouchInfo touchInfo)
    {
        MovementBySwipe.End(touchInfo);
    }

    /// <summary>
    /// Seconds left until the next timer cup; reloaded from Config.CurrentTimerNewCup after each
    /// insert.
    /// </summary>
    float timeForNewCup;

    /// <summary>
    /// Setup runs in Awake, before any Start, and Start does nothing.
    /// </summary>
    void Awake()
    {
        OnStart();
    }

    void Start()
    {
    }

    protected override void OnStart()
    {


        // Base setup runs first; the column is created only afterwards.
        base.OnStart();

        _timeWave = Config.CurrentTimerWave;
        timeForNewCup = Config.CurrentTimerNewCup;
        _comboCount = 0;
        totalComboCount = 0;
        totalCupsDeleted = 0;

        // Resets a static on Cup so no pair-throw type carries over from an earlier level.
        Cup.CheckPairThrow = CupTypes.None;

        // Throws InvalidCastException if the current level is not a LevelNoFail.
        _lvlNF = (Levels.LevelNoFail)Levels.LevelCurrent;

        _cupColumn = new Collumn(collumnPosition, 0.3f);
        // Handlers are attached before the initial fill, so events raised while adding cups reach
        // them.
        _cupColumn.Rebuild += CupColumn_Rebuild;
        _cupColumn.RebuildBeforeCupRem += CupColumn_RebuildBeforeCupRem;
        _cupColumn.RebuildAfterCupRem += CupColumn_RebuildAfterCupRem;
        _cupColumn.MovementsFinished += CupColumn_MovementsFinished;
        _cupColumn.AddCupsByAmountForMode(Levels.LevelCurrent.CountCupStart, (int)CupGetNewTypeMode.Collumn);
        // The hippo is added after the starting cups.
        _hippo = (CupChar)Cup.CreateCup(Levels.CupOption.ReturnCupOptionByCupType(CupTypes.Hippo));
        _cupColumn.AddCup(_hippo);

        // Count - 1 leaves one cup out of the record; the stored value only ever grows.
        if (Config.StatTopCollumnLength < _cupColumn.Count - 1)
            Config.StatTopCollumnLength = _cupColumn.Count - 1;


        SwipeDrag.MoveEvent += SwipeDrag_OnMove;
        SwipeDrag.TouchBeginEvent += SwipeDrag_OnTouchBegin;
        SwipeDrag.TouchEndEvent += SwipeDrag_OnTouchEnd;
        SwipeDrag.ResetEvent += SwipeDrag_OnTouchEnd;

        // Keeps _hippo pointing at the current character, so later reactions reach it.
        CupChar.CupCharChanged += CupChar_CupCharChanged;
    }

    void CupChar_CupCharChanged(CupChar cupChar)
    {
        _hippo = cupChar;
    }

    /// <summary>
    /// Ends a combo chain, so the next removal starts again at combo 1. The win check runs only
    /// once the column has settled.
    /// </summary>
    void CupColumn_MovementsFinished(Collumn sender)
    {
        _comboCount = 0;

        CheckWin();

        if (GameState == GameStates.ToWin)
        {
            OnWin();
        }
    }

    void CupColumn_RebuildBeforeCupRem(Collumn sender, Collumn.CupsRemover cupRem)
    {
        _comboCount++;
        totalComboCount++;
    }

    void CupColumn_RebuildAfterCupRem(Collumn sender, Collumn.CupsRemover cupRem)
    {

    }

    void CupColumn_Rebuild(Collumn sender, Collumn.CupsRemover cupRem)
    {
        OnCollumnRebuild(cupRem);
    }


    public override void Pause()
    {
        base.Pause();
    }

    public override void UnPause()
    {
        base.UnPause();
    }

    void ThrowCupToLeft(int indexOfFallingCup)
    {
        // A throw requires play state, at least two cups in the column and no comic on screen.
        if (GameState == GameStates.Play && _cupColumn.Count > 1 && Comics == null)
        {
            var cup = _cupColumn.CupsInCollumn[indexOfFallingCup];

            // The target is the left camera edge at the cup's current height.
            var toPos = new Vector3(-Main.CamSizeOnScene.x, cup.Tr.position.y, -2.5f);

            var _leftCupMovement = _cupColumn.MoveCupFromCollumn(cup, toPos);

            // A null movement means the column refused the move, and nothing is counted.
            if (_leftCupMovement != null)
            {
                // Score, sound and explosion happen only when the flight ends, not at swipe time.
                _leftCupMovement.Ended += a =>
                {
                    OnCupDelete(cup);

                    cup.Explode();

                    cup = null;
                    _leftCupMovement = null;
                };

                // This always sets the flag to true, so the first successful throw starts the game
                // and enables the cup timer and column logic in Update.
                isGameStarted |= !isGameStarted;

                if (Config.StatTopCollumnLength < _cupColumn.Count - 1)
                    Config.StatTopCollumnLength = _cupColumn.Count - 1;

                // Statistics are updated immediately, indexed by the cup's integer type.
                Config.ThrowedCupsByType[cup.CupOpt.CupTypeInt]++;

                Config.StatTotalCupsThrowedLeft++;

                // Left throws get a -7 initial rotation; right throws use +7.
                cup.RotInitial = -7;
            }
        }
    }

    /// <summary>
    /// Mirror of ThrowCupToLeft toward the right camera edge, with its own statistic and the
    /// opposite tilt.
    /// </summary>
    void ThrowCupToRight(int indexOfFallingCup)
    {
        if (GameState == GameStates.Play && _cupColumn.Count > 1 && Comics == null)
        {
            var cup = _cupColumn.CupsInCollumn[indexOfFallingCup];

            var toPos = new Vector3(Main.CamSizeOnScene.x, cup.Tr.position.y, -2.5f);

            var _rightCupMovement = _cupColumn.MoveCupFromCollumn(cup, toPos);
            if (_rightCupMovement != null)
            {
                _rightCupMovement.Ended += a =>
                {
                    OnCupDelete(cup);

                    cup.Explode();

                    cup = null;
                    _rightCupMovement = null;
                };

                isGameStarted |= !isGameStarted;

                if (Config.StatTopCollumnLength < _cupColumn.Count - 1)
                    Config.StatTopCollumnLength = _cupColumn.Count - 1;

                Config.ThrowedCupsByType[cup.CupOpt.CupTypeInt]++;

                Config.StatTotalCupsThrowedRight++;

                cup.RotInitial = 7;
            }
        }
    }

    /// <summary>
    /// Passed as an int to cup creation: Collumn for the initial fill and Question changes, Timer
    /// for timed inserts.
    /// </summary>
    public enum CupGetNewTypeMode
    {
        Collumn,
        Timer,
        Count
    }


    /// <summary>
    /// With the default of -1, a fixed level inserts at the last index; otherwise Random.Range(1,
    /// Count) gives an index from 1 to Count - 1, because the int overload excludes its maximum.
    /// With Count 5, the fixed case gives 4 and the random case gives 1 to 4.
    /// </summary>
    void AddTimerCups(int toPosIndex = -1)
    {
        if (toPosIndex == -1)
        {
            toPosIndex = _lvlNF.FixedCupSetPosition
                ? _cupColumn.Count - 1
                : UnityEngine.Random.Range(1, _cupColumn.Count);
        }

        // Before CreateCup runs, the types of the cup at the insert index and of the cup after it
        // (when each exists) are added to Cup.CupTypesNotAllow. With index 4 of 5, only cup 4's
        // type is added.
        if (toPosIndex > 0)
        {
            Cup.CupTypesNotAllow.Add(_cupColumn.CupsInCollumn[toPosIndex].CupOpt.CupType);
        }

        if (toPosIndex < _cupColumn.Count - 1)
        {
            Cup.CupTypesNotAllow.Add(_cupColumn.CupsInCollumn[toPosIndex + 1].CupOpt.CupType);
        }

        var cup = Cup.CreateCup(null, (int)CupGetNewTypeMode.Timer);
        // If no cup is produced, nothing is inserted and the character gets no reaction.
        if (cup == null)
            return;

        // The new cup starts hidden at the position of the cup it is inserted beside, then the
        // column moves it into place.
        cup.Tr.position = _cupColumn.CupsInCollumn[toPosIndex].Tr.position;
        cup.Go.SetActive(false);
        

        if (Config.StatTopCollumnLength < _cupColumn.Count - 1)
            Config.StatTopCollumnLength = _cupColumn.Count - 1;

        _hippo.Shock();

        _cupColumn.MoveCupToCollumn(cup, toPosIndex);
    }


    protected override void Update()
    {
        base.Update();

        if (GameState == GameStates.Play)
        {
            // Escape presses the pause button through its own click path.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Main.BtnPause.TryClick();
            }

            if (_cupColumn.Count > 1)
            {
                // The timer runs only while no finger is on the screen and a positive interval is
                // configured.
                if (Input.touchCount == 0 && Config.CurrentTimerNewCup > 0)
                {
                    // Time runs twice as fast while _timeWave is negative.
                    var deltaTime = Time.deltaTime * (_timeWave < 0 ? 2 : 1);


                    timeForNewCup -= deltaTime;
                    // The countdown runs before the first throw, so if it has already passed zero,
                    // a cup arrives on the first frame after the game starts.
                    if (isGameStarted && timeForNewCup < 0)
                    {

                        // Count > 1 already holds in this branch, so both level ranges pass.
                        if (Levels.LevelCurrent.N > 8 || ((Levels.LevelCurrent.N < 9) && _cupColumn.Count > 1))
                        {
                            timeForNewCup = Config.CurrentTimerNewCup;
                            AddTimerCups();
                        }
                    }
                }

                // Loss is checked only while more than one cup remains.
                CheckLost();

                if (GameState == GameStates.ToLost)
                {
                    OnLost();
                }
            }

            if (isGameStarted)
            {
                // Column logic runs only after the first throw.
                _cupColumn.UpdateLogic();
            }
        }
    }

    /// <summary>
    /// Cup movement and the camera run in every state except Destroy.
    /// </summary>
    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (GameState != GameStates.Destroy)
        {
            _cupColumn.UpdateMovements();

            // The camera aims 1.7 units below cup 0, clamped at y = 0. For example, cup 0 at y 4
            // gives y 2.3, and cup 0 at y 1 gives -0.7, which is clamped to 0.
            Main.CamTargetLerpPos = _cupColumn.CupsInCollumn[0].Tr.position + Vector3.down * 1.7f;

            if (Main.CamTargetLerpPos.y < 0)
                Main.CamTargetLerpPos.y = 0;
            Main.CamTargetLerpPos.z = -5;
            Main.CamTargetLerpPos.x = 0;
            // Inside FixedUpdate Time.deltaTime is the fixed step, so the camera closes a fixed
            // fraction of the gap each physics step.
            Main.CamTransform.position = Vector3.Lerp(Main.CamTransform.position, Main.CamTargetLerpPos, Time.deltaTime * 3);
        }
    }

    /// <summary>
    /// Does nothing once the state is Destroy; otherwise it undoes every subscription made in
    /// OnStart and releases the column.
    /// </summary>
    public override void Clear()
    {
        if (GameState == GameStates.Destroy)
            return;

        base.Clear();


        _cupColumn.Clear();
        _cupColumn.Rebuild -= CupColumn_Rebuild;
        _cupColumn.RebuildBeforeCupRem -= CupColumn_RebuildBeforeCupRem;
        _cupColumn.RebuildAfterCupRem -= CupColumn_RebuildAfterCupRem;
        _cupColumn.MovementsFinished -= CupColumn_MovementsFinished;
        _cupColumn = null;

        SwipeDrag.MoveEvent -= SwipeDrag_OnMove;
        SwipeDrag.TouchBeginEvent -= SwipeDrag_OnTouchBegin;
        SwipeDrag.TouchEndEvent -= SwipeDrag_OnTouchEnd;
        SwipeDrag.ResetEvent -= SwipeDrag_OnTouchEnd;
        CupChar.CupCharChanged -= CupChar_CupCharChanged;
    }

    /// <summary>
    /// A single cup left in the column is the win condition.
    /// </summary>
    protected override void CheckWin()
    {
        if (GameState == GameStates.Play && _cupColumn.Count == 1)
        {
            GameState = GameStates.ToWin;
        }
    }

    protected override void OnWin()
    {
        // Stars are computed from the current score and level time and passed to the character
        // before the base win handling.
        _hippo.Win(Levels.LevelCurrent.CheckStarsByVals(Config.ScoresCurrent, Config.TimeOnLevel));

        base.OnWin();
    }

    /// <summary>
    /// A TimeBronze of 0 disables losing. Otherwise the floored level time must exceed it: with
    /// TimeBronze 60, a time of 60.9 floors to 60 and is not lost, while 61.0 is lost.
    /// </summary>
    protected override void CheckLost()
    {
        if (GameState == GameStates.Play && Levels.LevelCurrent.TimeBronze != 0 && Levels.LevelCurrent.TimeBronze < Mathf.FloorToInt(Config.TimeOnLevel))
        {
            GameState = GameStates.ToLost;
        }
    }

    protected override void OnLost()
    {
        base.OnLost();
    }

    public override void OnExit()
    {
        base.OnExit();
    }

    /// <summary>
    /// Handles one group of cups removed by the column. It scores the group, spawns effects at the
    /// group's midpoint and takes the group size off the level time.
    /// </summary>
    public void OnCollumnRebuild(Collumn.CupsRemover cupRem)
    {
        totalCupsDeleted += cupRem.CupCount;

        // Scores

        var spawnPos = _cupColumn.CupsInCollumn[cupRem.StartRange].Tr.position - _cupColumn.CupsInCollumn[cupRem.EndRange].Tr.position;
        // Midpoint of the range: with the start cup at y 3 and the end cup at y 1, the point is (3
        // - 1) * 0.5 + 1 = 2.
        spawnPos *= 0.5f;
        spawnPos += _cupColumn.CupsInCollumn[cupRem.EndRange].Tr.position;
        spawnPos.z = -3;

        // Coins appear only in multilevel worlds, for removals of four or more cups, and not for
        // the freeze, totem or clock reasons.
        if (Levels.WorldCurrent.IsMultilevel)
        {
            switch (cupRem.Reason)
            {
                case Collumn.ColumnRebuildReasons.Freeze:
                case Collumn.ColumnRebuildReasons.Totem:
                case Collumn.ColumnRebuildReasons.Clock:
                    break;
                case Collumn.ColumnRebuildReasons.Default:
                case Collumn.ColumnRebuildReasons.Bomb:
                case Collumn.ColumnRebuildReasons.BombTap:
                case Collumn.ColumnRebuildReasons.Magnet:
                case Collumn.ColumnRebuildReasons.Reactor:
                case Collumn.ColumnRebuildReasons.ClockLast:
                    if (cupRem.CupCount > 3)
                    {
                        Coin.CreateCoin(spawnPos);
                    }
                    break;
                default:
                    break;
            }
        }


        // A word pop-up needs a combo above 1, or a magnet removal of more than four cups.
        if (_comboCount > 1 || (cupRem.Reason == Collumn.ColumnRebuildReasons.Magnet && cupRem.CupCount > 4))
        {
            // The roll is 0 to 13, and only even values show a word, so seven textures (0, 2, …
            // 12) are used and about half of the chances pass. Only one word can exist at a time.
            int roll = UnityEngine.Random.Range(0, 14);
            if (roll % 2 == 0 && _goIngameWord == null)
            {
                _goIngameWord = new GameObject("Word");
                var spr = _goIngameWord.AddComponent<SpriteScaled>();
                spr.Size = new Vector2(0.4f, 0.1f);
                spr.SizeMax = new Vector2(4f, 0.5f);
                spr.Timer = 0.5f;

                // Parenting to the camera keeps the word in view; its local y is the spawn point's
                // offset from the camera.
                _goIngameWord.transform.parent = Main.CamTransform;
                _goIngameWord.transform.localPosition = new Vector3(0, spawnPos.y - Main.CamTransform.position.y, 0.5f);

                var move = _goIngameWord.AddComponent<SpriteMover>();
                move.EndPos = new Vector3(0, _goIngameWord.transform.localPosition.y + 0.3f, 0.5f);


                spr.MatCreate("Unlit/UnlitAlphaColored", 0);
                if (Levels.WorldCurrent.IsMultilevel)
                {
                    spr.Mats[0].mainTexture = Resources.Load<Texture>("Textures/words/" + roll);
                }
                else
                {
                    spr.Mats[0].mainTexture = Resources.Load<Texture>("Textures/words/relax/" + roll);
                }

                // The word appears, then fades out over 2 seconds and is destroyed. Clearing the
                // field lets the next word be created.
                spr.AnimColorAdd(0, Color.white, 1f, HelpMethods.WhiteTrans, true).OnEnded += a =>
                {
                    spr.AnimColorAdd(0, HelpMethods.WhiteTrans, 2f, true).OnEnded += b =>
                    {
                        Destroy(_goIngameWord);
                        _goIngameWord = null;
                    };
                };
            }
        }

        int scores;
        switch (cupRem.Reason)
        {
            case Collumn.ColumnRebuildReasons.Totem:
                scores = 50;
                break;
            case Collumn.ColumnRebuildReasons.Clock:
                scores = 10;
                break;
            case Collumn.ColumnRebuildReasons.ClockLast:
                scores = 30;
                break;
            default:
                // Example: 3 cups in the second removal of a chain score 5 * 3 * 2 = 30. With a
                // combo of 0 the group scores nothing.
                scores = 5 * cupRem.CupCount * _comboCount;
                break;
        }

        Config.ScoresCurrent += scores;
        Main._scoreCounter.Value = Config.ScoresCurrent;

        // timer
        Config.TimeOnLevel -= cupRem.CupCount;
        if (Config.TimeOnLevel < 0)
            Config.TimeOnLevel = 0;

        if (Levels.WorldCurrent.IsMultilevel)
        {
            spawnPos.z = -2.5f;
            // The score board gets a random tilt between -30 and 30 degrees.
            var go = (GameObject)Instantiate(Main.Instance.ScoreBoard, spawnPos, Quaternion.Euler(0, 0, UnityEngine.Random.value * 60 - 30));
            var board = go.GetComponent<ScoreBoard>();
            board.Value = scores.ToString(CultureInfo.InvariantCulture);
        }


        // audio sound
        switch (cupRem.Reason)
        {
            case Collumn.ColumnRebuildReasons.None:
                break;
            case Collumn.ColumnRebuildReasons.Default:
                Main.SoundPlay(ResourceManager.AudioCupBrk, false);
                // The reaction mode is 2 for up to four cups, 0 for exactly five and 1 for six or
                // more.
                byte hippoMode = 2;
                if (cupRem.CupCount > 4)
                    hippoMode = 0;
                if (cupRem.CupCount > 5)
                    hippoMode = 1;

                _hippo.Enjoy(hippoMode);
                break;
            case Collumn.ColumnRebuildReasons.Bomb:
                Main.SoundPlay(Main.Instance.audioBombBreak, false);
                _hippo.Fear(1);
                break;
            case Collumn.ColumnRebuildReasons.BombTap:
                Main.CamTransform.GetComponent<CameraShake>().Shake(0.05f);
                Main.SoundPlay(Main.Instance.audioBombExpl, false);
                _hippo.Fear();
                break;
            case Collumn.ColumnRebuildReasons.Freeze:
                Main.SoundPlay(Main.Instance.audioFreezeExpl, false);
                _hippo.Enjoy();
                break;
            case Collumn.ColumnRebuildReasons.Magnet:
                Main.CamTransform.GetComponent<CameraShake>().Shake(0.05f);
                _hippo.Shock();

                break;
            case Collumn.ColumnRebuildReasons.Totem:
                Main.SoundPlay(Main.Instance.audioTotemExpl, false);
                _hippo.Enjoy();
                break;
            case Collumn.ColumnRebuildReasons.Clock:
            case Collumn.ColumnRebuildReasons.ClockLast:
                Main.CamTransform.GetComponent<CameraShake>().Shake(0.05f);
                Main.SoundPlay(ResourceManager.AudioCupBrk, false);
                _hippo.Shock();
                break;
            case Collumn.ColumnRebuildReasons.Reactor:
                Main.CamTransform.GetComponent<CameraShake>().Shake(0.2f);
                Main.SoundPlay(Main.Instance.audioReactorExpl, false);
                _hippo.Fear();
                break;
            default:
                Main.SoundPlay(ResourceManager.AudioCupBrk, false);
                break;
        }

        Config.StatTotalCupsDestroed += cupRem.CupCount;
    }

    /// <summary>
    /// Called when a thrown cup's flight ends. It gives a flat 10 points and does not change the
    /// combo or the level time.
    /// </summary>
    protected void OnCupDelete(Cup cup)
    {
        totalCupsDeleted++;

        // Scores
        var spawnPos = cup.Tr.position;
        // The board is moved 0.5 units toward the centre, so it sits inside the side the cup flew
        // to.
        spawnPos.x += (spawnPos.x > 0 ? -0.5f : 0.5f);
        spawnPos.z = -3;

        var scores = 10;

        Config.ScoresCurrent += scores;
        Main._scoreCounter.Value = Config.ScoresCurrent;

        if (Levels.WorldCurrent.IsMultilevel)
        {
            spawnPos.z = -2.5f;

            // The board tilts +30 degrees on the right side and -30 degrees on the left.
            var quat = Quaternion.Euler(0, 0, cup.Tr.position.x > 0 ? 30 : -30);

            var go = (GameObject)Instantiate(Main.Instance.ScoreBoard, spawnPos, quat);
            var board = go.GetComponent<ScoreBoard>();
            board.Value = scores.ToString(CultureInfo.InvariantCulture);
        }

        // audio sound
        switch (cup.CupOpt.CupType)
        {
            case CupTypes.Base1:
            case CupTypes.Base2:
            case CupTypes.Base3:
            case CupTypes.Base4:
            case CupTypes.Base5:
            case CupTypes.Base6:
            case CupTypes.Base7:
            case CupTypes.Base8:
                Main.SoundPlay(ResourceManager.AudioCupBrk, false);
                break;
            case CupTypes.Bomb:
                Main.SoundPlay(Main.Instance.audioBombBreak, false);

                _hippo.Fear(1);
                break;
            case CupTypes.Freeze:
                Main.SoundPlay(Main.Instance.audioFreezeExpl, false);
                _hippo.Enjoy();
                break;
            case CupTypes.MagnetNeg:
            case CupTypes.MagnetPos:
                Main.CamTransform.GetComponent<CameraShake>().Shake(0.05f);
                _hippo.Shock();

                break;
            case CupTypes.Totem:
                Main.SoundPlay(Main.Instance.audioTotemExpl, false);
                _hippo.Enjoy();
                break;
            case CupTypes.Clock:
                Main.CamTransform.GetComponent<CameraShake>().Shake(0.05f);
                Main.SoundPlay(ResourceManager.AudioCupBrk, false);
                _hippo.Shock();
                break;
            case CupTypes.Reactor:
                Main.CamTransform.GetComponent<CameraShake>().Shake(0.2f);
                Main.SoundPlay(Main.Instance.audioReactorExpl, false);
                _hippo.Fear();
                break;
            default:
                Main.SoundPlay(ResourceManager.AudioCupBrk, false);
                break;
        }

        Config.StatTotalCupsDestroed++;
    }


    protected override void OnCupInit(Cup cup, bool fastInit = false)
    {
        base.OnCupInit(cup, fastInit);
    }

    protected override bool OnCupPress(Cup cup)
    {
        // A Question cup still in a column does its work at once, and the press counts as handled.
        if (cup.CupOpt.CupType == CupTypes.Question && cup.Col != null)
        {
            cup.DoWork();
            return true;
        }

        return base.OnCupPress(cup);
    }

    protected override void OnCupWork(Cup cup)
    {
        if (cup.CupOpt.CupType == CupTypes.Question)
        {
            // Question is put into CupTypesNotAllow just before a replacement type is chosen
            // through Cup.GetNewCupType.
            Cup.CupTypesNotAllow.Add(CupTypes.Question);
            // The cup is passed by ref, so base.OnCupWork receives the replacement when the change
            // succeeds.
            if (Cup.ChangeCup(ref cup, Cup.GetNewCupType((int)CupGetNewTypeMode.Collumn)))
            {
                Main.SoundPlay(Main.Instance.audioChamelionExpl, false);
            }
        }

        base.OnCupWork(cup);
    }

    protected override void OnCupUpdate(Cup cup)
    {
        base.OnCupUpdate(cup);
    }

    protected override Levels.CupOption OnCupGetOption(int mode)
    {
        return base.OnCupGetOption(mode);
    }

    void OnDrawGizmos()
    {
        // Guarded because the column is null before OnStart and after Clear.
        if (_cupColumn != null)
        {
            _cupColumn.OnDrawGizmos();
        }
    }

    /// <summary>
    /// Swipe state for one touch: its trail, last horizontal direction and last finger position.
    /// </summary>
    private class MovementBySwipe
    {
        public SwipeDrag.TouchInfo TouchInfo;
        public TimeTrail Trail;
        public bool IsControlled;
        public int Direction;
        public Vector2 OldEndPos;

        /// <summary>
        /// The constructor is private, so instances are made only through Begin. The trail is
        /// tinted with the world's colour, or magenta when there is no current world.
        /// </summary>
        MovementBySwipe(SwipeDrag.TouchInfo touch)
        {
            TouchInfo = touch;
            IsControlled = true;
            OldEndPos = touch.PosEnd;

            Vector3 pos = touch.PosEnd;
            pos.z = -4.5f;

            Trail = ((GameObject)Instantiate(Main.Instance.SlashTrail, pos, Quaternion.identity)).GetComponent<TimeTrail>();
            Trail.material.SetColor("_TintColor", Levels.WorldCurrent != null ? Levels.WorldCurrent.TrailClr : Color.magenta);
        }

        public static void Begin(SwipeDrag.TouchInfo touch)
        {
            MovementBySwipe swipe;
            // A repeated begin for the same touch keeps the existing entry and trail.
            if (!_swipes.TryGetValue(touch, out swipe))
                _swipes.Add(touch, new MovementBySwipe(touch));
        }

        public static void End(SwipeDrag.TouchInfo touch)
        {
            MovementBySwipe swipe;
            if (_swipes.TryGetValue(touch, out swipe))
            {
                _swipes.Remove(touch);
                // The trail only stops emitting here.
                swipe.Trail.Emit = false;
            }
        }
    }
}
