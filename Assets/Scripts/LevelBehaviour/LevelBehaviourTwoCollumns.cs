/*
 * Runs a level with two cup columns side by side. OnStart fills each column, adds a hippo at index
 * 0, and subscribes to both columns' events and to the static swipe and hippo-change events; Clear
 * removes all of these again. A swipe starting left of the camera's x must first pass over a cup
 * of column 1 and then cross a gap in column 2, and that cup is then thrown into column 2 at the
 * crossed index; swipes on the right do the mirror image. Removal events feed combo counters that
 * OnCollumnRebuild uses for scoring. MovementsFinished resets a column's combo and checks for a
 * win (both columns down to one cup) or a loss (a column over CountCupMax).
 */
using UnityEngine;
using System.Linq;
using System;
using System.Globalization;

public class LevelBehaviourTwoCollumns: LevelBehaviour {

    /// <summary>
    /// Goes into column 1 at index 0, as _hippo2 does for column 2. CupChar_CupCharChanged fills
    /// whichever of the two is null. Rebuild reactions, timer cups and OnWin all address _hippo
    /// only.
    /// </summary>
    private CupChar _hippo;
    private CupChar _hippo2;
    /// <summary>
    /// Cup currently flying from column 1. While it is non-null, ThrowCupLeft refuses another left
    /// throw; the movement's Ended callback clears it.
    /// </summary>
    private Cup _leftCup;
    private Cup _rightCup;
    /// <summary>
    /// True while a left-side touch is tracked. Any further left touch is ignored until a throw or
    /// touch end sets it false.
    /// </summary>
    private bool _leftTouchControl;
    private bool _rightTouchControl;
    /// <summary>
    /// Counts down in Update, twice as fast while _timeWave is negative. It is reset to
    /// Config.CurrentTimerNewCup whenever a timer cup is added.
    /// </summary>
    private float timeForNewCup; //timer, periodically append cups
    /// <summary>
    /// Cast to int and passed as the mode to AddCupsByAmountForMode and Cup.CreateCup, so Collumn1
    /// = 0, Collumn2 = 1 and Timer1 = 2.
    /// </summary>
    public enum CupGetNewTypeMode {
        Collumn1,
        Collumn2,
        Timer1,
        Timer2,
        Count
    }


    //**combos
    private int _comboCountLeft; // = 0                           
    /// <summary>
    /// Raised per removal in its column by CupColumn_RebuildBeforeCupRem and reset when that
    /// column's movements finish, so it counts chained removals. The sum of the left and right
    /// combos multiplies default scores.
    /// </summary>
    private int _comboCountRight; // = 0                          
    private int totalComboCount; // = 0                         

    //**game 1st lvl
    private int totalCupsDeleted; // = 0

    /// <summary>
    /// The current level, cast once in OnStart. It supplies the column heights and
    /// FixedCupSetPosition.
    /// </summary>
    private Levels.LevelTwoCollumns _lvlTC;

    //cur environment
    private TimeTrail _leftSlashTrail;
    private TimeTrail _rightSlashTrail;

    private Collumn _cupColumn1;
    private Collumn _cupColumn2;
    /// <summary>
    /// The columns stand 1.6 units apart, symmetric about x = 0. FixedUpdate pins the camera x to
    /// 0, so the left/right split by camera x falls between them.
    /// </summary>
    private readonly Vector3 collumn1Position = new Vector3(-0.8f, -2.0f, 2.0f);
    private readonly Vector3 collumn2Position = new Vector3(0.8f, -2.0f, 2.0f);

    private SwipeDrag.TouchInfo _leftTouchInfo;
    private SwipeDrag.TouchInfo _rightTouchInfo;
    /// <summary>
    /// -1 means no start cup has been found yet. Otherwise this is the index in column 1 that the
    /// left swipe passed over.
    /// </summary>
    private int _leftTouchCupStart = -1;
    private int _rightTouchCupStart = -1;

    //touches
    private void SwipeDrag_OnTouchBegin(SwipeDrag.TouchInfo touchInfo) {
        if (GameState == GameStates.Play) {
            if (Button.CheckPressed(touchInfo.PosStart) != null) {
                return;
            }

            //##left or right?
            if (touchInfo.PosStart.x < Main.CamTransform.position.x) { //left
                if (!_leftTouchControl) {
                    _leftTouchInfo = touchInfo;
                    _leftTouchControl = true;

                    var pos = touchInfo.PosEnd;
                    pos.z = -4.5f;
                    if (_leftSlashTrail != null) {
                        _leftSlashTrail.Emit = false;
                    }
                    _leftSlashTrail = ((GameObject)Instantiate(Main.Instance.SlashTrail, pos, Quaternion.identity)).GetComponent<TimeTrail>();
                    _leftSlashTrail.material.SetColor("_TintColor", Levels.WorldCurrent != null ? Levels.WorldCurrent.TrailClr : Color.magenta);
                }
            } else { //right
                if (!_rightTouchControl) {
                    _rightTouchInfo = touchInfo;
                    _rightTouchControl = true;

                    var pos = touchInfo.PosEnd;
                    pos.z = -4.5f;
                    if (_rightSlashTrail != null) {
                        _rightSlashTrail.Emit = false;
                    }
                    _rightSlashTrail = ((GameObject)Instantiate(Main.Instance.SlashTrail, pos, Quaternion.identity)).GetComponent<TimeTrail>();
                    _rightSlashTrail.material.SetColor("_TintColor", Levels.WorldCurrent != null ? Levels.WorldCurrent.TrailClr : Color.magenta);
                }
            }
        }

    }
    /// <summary>
    /// For the touch tracked on each side, this moves that side's trail and runs a two-stage match.
    /// The first stage waits until the swipe passes over a cup in the side's own column. The second
    /// waits until the swipe crosses a gap in the other column in the given direction, then throws
    /// the cup and releases the side.
    /// </summary>
    private void SwipeDrag_OnMove(SwipeDrag.TouchInfo touchInfo) {
        if (GameState == GameStates.Play) {

            //res throw for left collumn
            if (_leftTouchInfo == touchInfo) {
                if (_leftSlashTrail != null) {
                    Vector3 v = _leftTouchInfo.PosEnd;
                    v.z = -4.5f;
                    _leftSlashTrail.Tr.position = v;
                }

                if (_leftTouchCupStart == -1) { //start cup not found yet
                    int indexStartResThrowCupLeft;

                    // Searched on every move until found. Once set, the start index is kept even
                    // if the swipe leaves that cup.
                    if (_cupColumn1.IsSwipeOverCup(_leftTouchInfo.PosEnd, out indexStartResThrowCupLeft)) {
                        //start cup found                            
                        _leftTouchCupStart = indexStartResThrowCupLeft;
                    }
                } else { //waiting for end cup
                    int indexEndResThrowCupLeft;

                    // Right direction: a cup from column 1 travels into column 2 at the gap index.
                    if (_cupColumn2.IsSwipeBetweenCups(_leftTouchInfo.PosEnd, out indexEndResThrowCupLeft, Collumn.IntersectDirection.Right)) {
                        //end cup found                            
                        ThrowCupLeft(_leftTouchCupStart, indexEndResThrowCupLeft);

                        _leftTouchCupStart = -1;

                        // _leftTouchInfo is not cleared here, so later moves of the same touch
                        // still match this branch until a new left touch replaces it or the touch
                        // ends.
                        _leftTouchInfo.IsSwiped = true;  //end previosly leftTouch
                        _leftTouchControl = false;
                    }
                }
            }

            //res throw for right collumn
            if (_rightTouchInfo == touchInfo) {

                if (_rightSlashTrail != null) {
                    Vector3 v = _rightTouchInfo.PosEnd;
                    v.z = -4.5f;
                    _rightSlashTrail.Tr.position = v;
                }

                if (_rightTouchCupStart == -1) { //start cup not found yet
                    int indexStartResThrowCupRight;

                    if (_cupColumn2.IsSwipeOverCup(_rightTouchInfo.PosEnd, out indexStartResThrowCupRight)) {
                        //start cup found
                        _rightTouchCupStart = indexStartResThrowCupRight;
                    }
                } else { //waiting for end cup
                    int indexEndResThrowCupRight;

                    // Left direction, mirroring the left-side case: a cup from column 2 travels
                    // into column 1.
                    if (_cupColumn1.IsSwipeBetweenCups(_rightTouchInfo.PosEnd, out indexEndResThrowCupRight, Collumn.IntersectDirection.Left)) {
                        ThrowCupRight(_rightTouchCupStart, indexEndResThrowCupRight);

                        _rightTouchInfo.IsSwiped = true; //end previosly rightTouch
                        _rightTouchControl = false;

                        _rightTouchCupStart = -1;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Also handles ResetEvent and does not check GameState. It clears all tracking for the
    /// matching side and stops its trail; a touch matching neither side changes nothing.
    /// </summary>
    private void SwipeDrag_OnTouchEnd(SwipeDrag.TouchInfo touchInfo) {
        if (touchInfo == _leftTouchInfo) {
            _leftTouchControl = false;
            _leftTouchInfo = null;
            _leftTouchCupStart = -1;
            if (_leftSlashTrail != null) {
                _leftSlashTrail.Emit = false;
            }
        }
        if (touchInfo == _rightTouchInfo) {
            _rightTouchControl = false;
            _rightTouchInfo = null;
            _rightTouchCupStart = -1;
            if (_rightSlashTrail != null) {
                _rightSlashTrail.Emit = false;
            }
        }
    }

    /// <summary>
    /// Calling OnStart from Awake builds both columns before the first Update or FixedUpdate, which
    /// dereference them without null checks.
    /// </summary>
    private void Awake() {
        OnStart();
    }
    private void Start() {
    }

    /// <summary>
    /// Combo counters and the deleted-cup total start at zero, and Cup.CheckPairThrow is reset. The
    /// cast throws InvalidCastException if the current level is not a LevelTwoCollumns. Handlers
    /// are attached before each column is filled, so any event raised while adding cups already
    /// reaches this level.
    /// </summary>
    protected override void OnStart() {
        base.OnStart();

        _timeWave = Config.CurrentTimerWave;
        timeForNewCup = Config.CurrentTimerNewCup;

        //**combos
        _comboCountLeft = 0;                           
        _comboCountRight = 0;                          
        totalComboCount = 0;                         

        //**game
        totalCupsDeleted = 0;

        Cup.CheckPairThrow = CupTypes.None;

        _lvlTC = (Levels.LevelTwoCollumns)Levels.LevelCurrent;

        _cupColumn1 = new Collumn(collumn1Position, 0.1f);
        _cupColumn1.Rebuild += CupColumn_Rebuild;
        _cupColumn1.RebuildBeforeCupRem += CupColumn_RebuildBeforeCupRem;
        _cupColumn1.RebuildAfterCupRem += CupColumn_RebuildAfterCupRem;
        _cupColumn1.MovementsFinished += CupColumn_MovementsFinished;
        _cupColumn1.AddCupsByAmountForMode(_lvlTC.Collumn1Height, (int)CupGetNewTypeMode.Collumn1);
        _hippo = (CupChar)Cup.CreateCup(Levels.CupOption.ReturnCupOptionByCupType(CupTypes.Hippo, false), 0);
        _cupColumn1.AddCup(_hippo, 0);
        // The stat excludes the hippo: a column with Count 8 makes it at least 7.
        if (Config.StatTopCollumnLength < _cupColumn1.Count - 1) {
            Config.StatTopCollumnLength = _cupColumn1.Count - 1;
        }

        _cupColumn2 = new Collumn(collumn2Position, 0.1f);
        _cupColumn2.Rebuild += CupColumn_Rebuild;
        _cupColumn2.RebuildBeforeCupRem += CupColumn_RebuildBeforeCupRem;
        _cupColumn2.RebuildAfterCupRem += CupColumn_RebuildAfterCupRem;
        _cupColumn2.MovementsFinished += CupColumn_MovementsFinished;
        _cupColumn2.AddCupsByAmountForMode(_lvlTC.Collumn2Height, (int)CupGetNewTypeMode.Collumn2);
        _hippo2 = (CupChar)Cup.CreateCup(Levels.CupOption.ReturnCupOptionByCupType(CupTypes.Hippo, false), 0);
        _cupColumn2.AddCup(_hippo2, 0);
        if (Config.StatTopCollumnLength < _cupColumn2.Count - 1) {
            Config.StatTopCollumnLength = _cupColumn2.Count - 1;
        }

        SwipeDrag.MoveEvent += SwipeDrag_OnMove;
        SwipeDrag.TouchBeginEvent += SwipeDrag_OnTouchBegin;
        SwipeDrag.TouchEndEvent += SwipeDrag_OnTouchEnd;
        // A reset is treated exactly like a touch end.
        SwipeDrag.ResetEvent += SwipeDrag_OnTouchEnd;

        CupChar.CupCharChanged += CupChar_CupCharChanged;
    }

    /// <summary>
    /// Stores the changed hippo in the first null field. If both are set it only logs a warning, so
    /// a replacement hippo is stored only when one field is null.
    /// </summary>
    private void CupChar_CupCharChanged(CupChar hippo) {
        if (_hippo == null) {
            _hippo = hippo;
        }
        else if (_hippo2 == null) {
            _hippo2 = hippo;
        }
        else {
            Debug.LogWarning("two collumns: who was changed?");
        }
    }

    /// <summary>
    /// Clears the combo of the column that stopped moving. The win test needs each column to hold
    /// exactly one cup. The loss test runs only when CountCupMax &gt; 0 and ignores the index-0
    /// cup: with a max of 10, a column with Count 12 gives 11 &gt; 10 and the level is lost.
    /// </summary>
    private void CupColumn_MovementsFinished(Collumn sender) {

        if (sender == _cupColumn1) {
            _comboCountLeft = 0;
        }
        else if (sender == _cupColumn2) {
            _comboCountRight = 0;
        }

        //lvl1
        if (GameState == GameStates.Play && _cupColumn1.Count == 1 && _cupColumn2.Count == 1) {
            OnWin();
        }

        //lvl
        if (GameState == GameStates.Play && Levels.LevelCurrent.CountCupMax > 0) {
            if( (_cupColumn1.Count -1 > Levels.LevelCurrent.CountCupMax)  || (_cupColumn2.Count -1 > Levels.LevelCurrent.CountCupMax) ) {
                OnLost();
                return;
			}
		}
    }
    /// <summary>
    /// Counts each removal toward the column's combo and the running total.
    /// </summary>
    private void CupColumn_RebuildBeforeCupRem(Collumn sender, Collumn.CupsRemover cupRem) {

        if (sender == _cupColumn1) {
            _comboCountLeft++;
        }
        else if (sender == _cupColumn2) {
            _comboCountRight++;
        }

        totalComboCount++;
    }
    private void CupColumn_RebuildAfterCupRem(Collumn sender, Collumn.CupsRemover cupRem) {
    }
    private void CupColumn_Rebuild(Collumn sender, Collumn.CupsRemover cupRem) {

        OnCollumnRebuild(sender, cupRem);
    }

    public override void Pause() {
        base.Pause();
    }
    public override void UnPause() {
        base.UnPause();
    }

    /// <summary>
    /// Throws only while playing, when column 1 holds more than one cup, no left cup is in flight
    /// and no comic is shown. The first throw sets isGameStarted, which gates timer cups and column
    /// logic in Update. The cup at indexOld is launched and handed to column 2 at indexNew.
    /// </summary>
    private void ThrowCupLeft(int indexOld, int indexNew) {

        if (GameState == GameStates.Play &&
            _cupColumn1.Count > 1 &&
            _leftCup == null
            && Comics == null
            ) {

            _leftCup = _cupColumn1.CupsInCollumn[indexOld];
            if (!isGameStarted) {
                isGameStarted = true;
            }

            _leftCup.LaunchCup();

            if (Config.StatTopCollumnLength < _cupColumn1.Count - 1) {
                Config.StatTopCollumnLength = _cupColumn1.Count - 1;
            }

            // Indexed by the cup type's int value, one counter per type.
            Config.ThrowedCupsByType[_leftCup.CupOpt.CupTypeInt]++; //stat
            Config.StatTotalCupsThrowedLeft++;

            //move
            var mov = _cupColumn2.MoveCupToCollumn(_leftCup, indexNew);
            if (mov != null) {
                // Clearing _leftCup when the move ends re-enables left throws.
                mov.Ended += (Collumn.CupMovementInCollumn a) => {
                    _leftCup = null;
                    mov = null;
                };
            }
        }
    }
    /// <summary>
    /// Mirror of ThrowCupLeft: the cup from column 2 goes to column 1, gated by _rightCup.
    /// </summary>
    private void ThrowCupRight(int indexOld, int indexNew) {

        if (GameState == GameStates.Play && _cupColumn2.Count > 1 && _rightCup == null && Comics == null) {

            _rightCup = _cupColumn2.CupsInCollumn[indexOld];
            if (!isGameStarted) {
                isGameStarted = true;
            }

            _rightCup.LaunchCup();

            if (Config.StatTopCollumnLength < _cupColumn2.Count - 1) {
                Config.StatTopCollumnLength = _cupColumn2.Count - 1;
            }

            Config.ThrowedCupsByType[_rightCup.CupOpt.CupTypeInt]++; //stat
            Config.StatTotalCupsThrowedRight++;

            //move
            var mov = _cupColumn1.MoveCupToCollumn(_rightCup, indexNew);
            if (mov != null) {
                mov.Ended += (Collumn.CupMovementInCollumn a) => {
                    _rightCup = null;
                    mov = null;
                };
            }
        }
    }
    /// <summary>
    /// Picks a column at random with equal odds. By default the index is the column end if
    /// FixedCupSetPosition is set, otherwise Random.Range(1, Count), whose int overload excludes
    /// Count, so index 0 is never chosen. With Count 6 and index 3, the types at 2 and 3 are put in
    /// Cup.CupTypesNotAllow before Cup.CreateCup. With index 1, only index 1 is added, since index
    /// 0 is skipped.
    /// </summary>
    private void AddTimerCups(int toPosIndex = -1) {
        Collumn col = UnityEngine.Random.value < 0.5f ? _cupColumn1 : _cupColumn2;

        if (toPosIndex == -1)
            toPosIndex = (_lvlTC.FixedCupSetPosition) ? col.Count : UnityEngine.Random.Range(1, col.Count);

        if (toPosIndex > 1) {
            Cup.CupTypesNotAllow.Add(col.CupsInCollumn[toPosIndex - 1].CupOpt.CupType);
        }
        if (toPosIndex < col.Count) {
            Cup.CupTypesNotAllow.Add(col.CupsInCollumn[toPosIndex].CupOpt.CupType);
        }


        var cup = Cup.CreateCup(null, (int)CupGetNewTypeMode.Timer1);
        if (cup == null) {
            return;
        }

        // Clamping lets index Count reuse the last cup's position, for example index 6 with Count
        // 6 uses cup 5. The cup stays inactive until the column moves it in.
        cup.Tr.position = col.CupsInCollumn[Mathf.Min(toPosIndex, col.Count - 1)].Tr.position;
        cup.Go.SetActive(false);

         if (Config.StatTopCollumnLength < col.Count - 1) {
            Config.StatTopCollumnLength = col.Count - 1;
        }

        // The shock goes to _hippo even when the cup lands in column 2.
        _hippo.Shock(0,false);
        col.MoveCupToCollumn(cup,toPosIndex);
    }

    /// <summary>
    /// Escape presses the pause button.
    /// </summary>
    protected override void Update() {
        base.Update();

        if (GameState == GameStates.Play) {

            if (Input.GetKeyDown(KeyCode.Escape)) {
                Main.BtnPause.TryClick();
            }

            //##counting appended cups periodically
            if (_cupColumn1.Count > 1 && Input.touchCount == 0 && Config.CurrentTimerNewCup > 0) {
                float perTime = Time.deltaTime * (_timeWave < 0 ? 2.0f : 1.0f);
                timeForNewCup -= perTime;
                if ((isGameStarted && timeForNewCup < 0)) {
                    // For integer N this equals N > 8 or Count > 5. On levels up to 8 with a short
                    // column 1, the timer stays negative, so a cup is added as soon as column 1
                    // exceeds 5.
                    if ( Levels.LevelCurrent.N > 8 ||  (Levels.LevelCurrent.N < 9 && _cupColumn1.Count > 5)  ) {
                        timeForNewCup = Config.CurrentTimerNewCup;
                        AddTimerCups();
                    }
                }
            }


            //cur game
            if (isGameStarted) {
                _cupColumn1.UpdateLogic();
                _cupColumn2.UpdateLogic();
            }
        }
    }
    /// <summary>
    /// Column movement runs every physics step until the state is Destroy. The camera follows
    /// column 1's index-0 cup, 1.7 below it, with y floored at 0, z = -5 and x = 0. Inside
    /// FixedUpdate, Time.deltaTime is the fixed step, so at 0.02 the camera closes 6% of the gap
    /// per step.
    /// </summary>
    protected override void FixedUpdate() {
        base.FixedUpdate();

        //## active columns movement
        if (GameState != GameStates.Destroy) {
            _cupColumn1.UpdateMovements();
            _cupColumn2.UpdateMovements();
            //##camera target position
            Main.CamTargetLerpPos = _cupColumn1.CupsInCollumn[0].Tr.position + Vector3.down * 1.7f;
            if (Main.CamTargetLerpPos.y < 0.0f) {
                Main.CamTargetLerpPos.y = 0.0f;
            }
            Main.CamTargetLerpPos.z = -5.0f;
            Main.CamTargetLerpPos.x = 0;

            //##lateUpdate camera here
            Main.CamTransform.position = Vector3.Lerp(Main.CamTransform.position, Main.CamTargetLerpPos, Time.deltaTime * 3);
        }
    }

    /// <summary>
    /// Returns early if the state is already Destroy. Otherwise it disposes in-flight cups, clears
    /// both columns and detaches every handler. The static SwipeDrag and CupChar events would
    /// otherwise keep calling into this level. The columns are nulled, so OnDrawGizmos skips them.
    /// </summary>
    public override void Clear() {
        if (GameState == GameStates.Destroy) {
            return;
        }

        base.Clear();

        //##destroy cups
        if (_leftCup != null) {
            _leftCup.Dispose();
            _leftCup = null;
        }
        if (_rightCup != null) {
            _rightCup.Dispose();
            _rightCup = null;
        }

        //##collumns
        _cupColumn1.Clear();
        _cupColumn1.Rebuild -= CupColumn_Rebuild;
        _cupColumn1.RebuildBeforeCupRem -= CupColumn_RebuildBeforeCupRem;
        _cupColumn1.RebuildAfterCupRem -= CupColumn_RebuildAfterCupRem;
        _cupColumn1.MovementsFinished -= CupColumn_MovementsFinished;
        _cupColumn1 = null;

        _cupColumn2.Clear();
        _cupColumn2.Rebuild -= CupColumn_Rebuild;
        _cupColumn2.RebuildBeforeCupRem -= CupColumn_RebuildBeforeCupRem;
        _cupColumn2.RebuildAfterCupRem -= CupColumn_RebuildAfterCupRem;
        _cupColumn2.MovementsFinished -= CupColumn_MovementsFinished;
        _cupColumn2 = null;

        //##event handlers
        SwipeDrag.MoveEvent -= SwipeDrag_OnMove;
        SwipeDrag.TouchBeginEvent -= SwipeDrag_OnTouchBegin;
        SwipeDrag.TouchEndEvent -= SwipeDrag_OnTouchEnd;
        SwipeDrag.ResetEvent -= SwipeDrag_OnTouchEnd;
        CupChar.CupCharChanged -= CupChar_CupCharChanged;
    }

    protected override void OnWin() {

        // Stars are computed from the current score and time on level and passed to the hippo
        // before the base win logic runs.
        _hippo.Win(Levels.LevelCurrent.CheckStarsByVals(Config.ScoresCurrent, Config.TimeOnLevel));
        base.OnWin();
    }
    protected override void OnLost() {
        base.OnLost();
    }

    public override void OnExit() {
        base.OnExit();
    }

    /// <summary>
    /// The spawn point is the midpoint between the cups at StartRange and EndRange: ends at y 1 and
    /// y 3 give (1 - 3) * 0.5 + 3 = 2, placed at z = -3.
    /// </summary>
    public void OnCollumnRebuild(Collumn collumn , Collumn.CupsRemover cupRem) {
        
        totalCupsDeleted += cupRem.CupCount;

        //##Coin spawn
        Vector3 spawnPos = collumn.CupsInCollumn[cupRem.StartRange].Tr.position - collumn.CupsInCollumn[cupRem.EndRange].Tr.position;
        spawnPos *= 0.5f;
        spawnPos = spawnPos + collumn.CupsInCollumn[cupRem.EndRange].Tr.position;
        spawnPos.z = -3f;

        // Coins appear only in multilevel worlds and only for removals of more than 3 cups. The
        // None, Freeze, Totem and Clock reasons never give one.
        if (Levels.WorldCurrent.IsMultilevel) {
            switch (cupRem.Reason) {
                case Collumn.ColumnRebuildReasons.None:
                    break;
                case Collumn.ColumnRebuildReasons.Default:
                    if (cupRem.CupCount > 3) {
                        Coin.CreateCoin(spawnPos);
                    }
                    break;
                case Collumn.ColumnRebuildReasons.Bomb:
                    if (cupRem.CupCount > 3) {
                        Coin.CreateCoin(spawnPos);
                    }
                    break;
                case Collumn.ColumnRebuildReasons.BombTap:
                    if (cupRem.CupCount > 3) {
                        Coin.CreateCoin(spawnPos);
                    }
                    break;
                case Collumn.ColumnRebuildReasons.Freeze:
                    
                    break;
                case Collumn.ColumnRebuildReasons.Magnet:
                    if (cupRem.CupCount > 3) {
                        Coin.CreateCoin(spawnPos);
                    }
                    break;
                case Collumn.ColumnRebuildReasons.Reactor:
                    if (cupRem.CupCount > 3) {
                        Coin.CreateCoin(spawnPos);
                    }
                    break;
                case Collumn.ColumnRebuildReasons.Totem:
                    
                    break;
                case Collumn.ColumnRebuildReasons.Clock:
                    
                    break;
                case Collumn.ColumnRebuildReasons.ClockLast:
                    if (cupRem.CupCount > 3) {
                        Coin.CreateCoin(spawnPos);
                    }
                    break;
            }
        }
        
        //##salute
        if (_comboCountLeft > 1 || _comboCountRight > 1 ||
                     (cupRem.Reason == Collumn.ColumnRebuildReasons.Magnet && cupRem.CupCount > 4)) {
            int rnd = UnityEngine.Random.Range(0, 14);
            if (rnd % 2 == 0 && _goIngameWord == null) {

                _goIngameWord = new GameObject("Word");
                SpriteScaled spr = _goIngameWord.AddComponent<SpriteScaled>();
                spr.Size = new Vector2(0.4f, 0.1f);
                spr.SizeMax = new Vector2(4.0f, 0.5f);
                spr.Timer = 0.5f;
                _goIngameWord.transform.parent = Main.CamTransform;
                _goIngameWord.transform.localPosition = new Vector3(0, spawnPos.y - Main.CamTransform.position.y, 0.5f);
                SpriteMover sprMoverWord = _goIngameWord.AddComponent<SpriteMover>();
                sprMoverWord.EndPos = new Vector3(0, _goIngameWord.transform.localPosition.y + 0.3f, 0.5f);
                spr.MatCreate("Unlit/UnlitAlphaColored", 0);
                if (Levels.WorldCurrent.IsMultilevel) { spr.Mats[0].mainTexture = Resources.Load<Texture>("Textures/words/" + rnd); }
                else { spr.Mats[0].mainTexture = Resources.Load<Texture>("Textures/words/relax/" + rnd); }

                spr.AnimColorAdd(0, Color.white, 1.0f, HelpMethods.WhiteTrans, true).OnEnded += (Sprite.AnimColor a)=>{

                    spr.AnimColorAdd(0,HelpMethods.WhiteTrans,2.0f,true).OnEnded += (Sprite.AnimColor b) => {
                        Destroy(_goIngameWord);
                        _goIngameWord = null;
                    };
                };
            }
        }
       
        //##calc to hippo and scoreboard stat
        int addScores;
        // Totem, Clock and ClockLast give fixed scores. Every other reason gives 5 × cups × (left
        // + right combo): 3 cups with combos 2 and 0 give 30, and with both combos at zero the
        // score is 0.
        switch (cupRem.Reason) {
            case Collumn.ColumnRebuildReasons.Totem:
                addScores = 50;
                break;
            case Collumn.ColumnRebuildReasons.Clock:
                addScores = 10;
                break;
            case Collumn.ColumnRebuildReasons.ClockLast:
                addScores = 30;
                break;
            default:
                addScores = (5 * cupRem.CupCount) * (_comboCountLeft + _comboCountRight);
                break;
        }
        
        Config.ScoresCurrent += addScores;
        Main._scoreCounter.Value = Config.ScoresCurrent;
        if (Levels.WorldCurrent.IsMultilevel) {
            spawnPos.z = -2.5f;
            var go = (GameObject)Instantiate(Main.Instance.ScoreBoard, spawnPos, Quaternion.Euler(0, 0, UnityEngine.Random.value * 60 - 30));
            var sb = go.GetComponent<ScoreBoard>();
            // Invariant culture keeps the digits free of locale formatting.
            sb.Value = addScores.ToString(CultureInfo.InvariantCulture);
        }

        //##hippo and sound feeling
        switch (cupRem.Reason) {
            case Collumn.ColumnRebuildReasons.None:
                break;
            case Collumn.ColumnRebuildReasons.Default:
                Main.SoundPlay(ResourceManager.AudioCupBrk, false);
                // Mode 2 for up to 4 cups, 0 for exactly 5, and 1 for 6 or more.
                byte hippoMode = 2;
                if (cupRem.CupCount > 4) {
                    hippoMode = 0;
                }
                if (cupRem.CupCount > 5) {
                    hippoMode = 1;
                }
                _hippo.Enjoy(hippoMode);
                break;
            case Collumn.ColumnRebuildReasons.Bomb:
                Main.SoundPlay(Main.Instance.audioBombBreak, false);
                _hippo.Fear(1);
                break;
            case Collumn.ColumnRebuildReasons.BombTap:
                Main.CamTransform.GetComponent<CameraShake>().Shake(0.05f);
                Main.SoundPlay(Main.Instance.audioBombExpl, false);
                _hippo.Fear(0);
                break;
            case Collumn.ColumnRebuildReasons.Freeze:
                Main.SoundPlay(Main.Instance.audioFreezeExpl, false);
                _hippo.Enjoy(0);
                break;
            case Collumn.ColumnRebuildReasons.Magnet:
                Main.CamTransform.GetComponent<CameraShake>().Shake(0.05f);
                _hippo.Shock(0,false);
                break;
            case Collumn.ColumnRebuildReasons.Totem:
                Main.SoundPlay(Main.Instance.audioTotemExpl, false);
                _hippo.Enjoy(0);
                break;
            case Collumn.ColumnRebuildReasons.Clock:
            case Collumn.ColumnRebuildReasons.ClockLast:
                Main.CamTransform.GetComponent<CameraShake>().Shake(0.05f);
                Main.SoundPlay(ResourceManager.AudioCupBrk, false);
                _hippo.Shock(0,false);
                break;
            case Collumn.ColumnRebuildReasons.Reactor:
                Main.CamTransform.GetComponent<CameraShake>().Shake(0.2f);
                Main.SoundPlay(Main.Instance.audioReactorExpl, false);
                _hippo.Fear(0);
                break;
            default:
                Main.SoundPlay(ResourceManager.AudioCupBrk, false);
                break;
        }

        Config.StatTotalCupsDestroed += cupRem.CupCount;
    }

    protected override void OnCupInit(Cup cup, bool fastInit = false) {
        base.OnCupInit(cup,fastInit);
    }
    /// <summary>
    /// A Question cup sitting in a column does its work when pressed, and the press is consumed.
    /// </summary>
    protected override bool OnCupPress(Cup cup) {
        if (cup.CupOpt.CupType == CupTypes.Question && cup.Col != null) {
            cup.DoWork();
            return true;
        }
        return base.OnCupPress(cup);
    }
    protected override void OnCupWork(Cup cup) {
        if (cup.CupOpt.CupType == CupTypes.Question) {
            // Index 0 for column 1, 1 for column 2, and 2 for a cup in neither. Question is barred
            // first, so the replacement type is a different one. The sound plays only when
            // ChangeCup reports success, and base.OnCupWork receives the possibly replaced cup.
            int collIndex = cup.Col == _cupColumn1 ? 0 : (cup.Col == _cupColumn2 ? 1 : 2);
            Cup.CupTypesNotAllow.Add(CupTypes.Question);
            if (Cup.ChangeCup(ref cup, Cup.GetNewCupType(collIndex))) {
                Main.SoundPlay(Main.Instance.audioChamelionExpl, false);
            }
        }

        base.OnCupWork(cup);
    }
    protected override void OnCupUpdate(Cup cup) {
        base.OnCupUpdate(cup);
    }
    protected override Levels.CupOption OnCupGetOption(int mode) {
        return base.OnCupGetOption(mode);
    }

    private void OnDrawGizmos() {
        if (_cupColumn1 != null) {
            _cupColumn1.OnDrawGizmos();
        }
        if (_cupColumn2 != null) {
            _cupColumn2.OnDrawGizmos();
        }
    }
}
