/*
 * Runs a level in which the player clears a column of cups by swiping cups from two side plates
 * into gaps between the column's cups. SwipeDrag touch events pick a side: a touch that starts
 * left or right of the cup at the touched gap owns that side. A later move that crosses a gap
 * throws that side's plate cup into the column at the gap's index. When the throw's movement ends,
 * a replacement is drawn onto the plate while the throw budget lasts. Column callbacks drive
 * scoring, combo counting, coins, words, sounds and the CupChar reactions, and call CheckWin and
 * CheckLost. OnStart subscribes to static SwipeDrag and CupChar events and to column events, and
 * Clear must detach them again.
 */
using UnityEngine;
using System.Globalization;
using System.Collections.Generic;

public class LevelBehaviourDestroyAll : LevelBehaviour
{
    /// <summary>
    /// Modes passed as an int to Cup.CreateCup and Cup.GetNewCupType; the same int comes back to
    /// OnCupGetOption, where Left and Right get plate-specific rules and every other value falls
    /// through to the base class.
    /// </summary>
    public enum CupGetNewTypeMode
    {
        Collumn,
        Timer,
        Left,
        Right,
        Help,
        Count
    }

    private CupChar _hippo = null;
    private Cup _leftCup = null;
    private Cup _rightCup = null;
    /// <summary>
    /// Seconds left until Update inserts a timer cup; it counts down, may go negative while
    /// insertion is blocked, and is reset to Config.CurrentTimerNewCup on each insertion.
    /// </summary>
    private float timeForNewCup;
    private readonly Vector3 collumnPosition = new Vector3(0, -2, 2);
    /// <summary>
    /// Number of removals since the column's movements last finished; it multiplies the default
    /// score in OnCollumnRebuild and is reset in CupColumn_MovementsFinished.
    /// </summary>
    private int _comboCount = 0;
    private int totalComboCount = 0;
    private int totalCupsDeleted = 0;
    /// <summary>
    /// Plate cups that may still be created; it drops by one only when a creation returns a cup,
    /// and at zero the plates are no longer refilled.
    /// </summary>
    private int totalCupsForThrow = 0;
    /// <summary>
    /// Filled by a cast in OnStart, which throws if the current level is not a
    /// Levels.LevelDestroyAll.
    /// </summary>
    private Levels.LevelDestroyAll _lvlDA;

    /// <summary>
    /// Set while a touch owns that side, so a second finger cannot take over the side until the
    /// owning touch throws or ends.
    /// </summary>
    private bool _leftTouchControl = false;
    private bool _rightTouchControl = false;
    /// <summary>
    /// The trail following the owning touch; when a new one is spawned, the previous one only has
    /// Emit switched off and is not destroyed here.
    /// </summary>
    private TimeTrail _leftSlashTrail;
    private TimeTrail _rightSlashTrail;


    private Collumn _cupColumn = null;

    /// <summary>
    /// The touch that owns each side, compared by reference in the move and end handlers.
    /// </summary>
    private SwipeDrag.TouchInfo _leftTouchInfo;
    private SwipeDrag.TouchInfo _rightTouchInfo;

    /// <summary>
    /// Plate transforms found under the level GUI; a plate cup sits on its plate, raised by its own
    /// radius.
    /// </summary>
    private Transform _trLeftPlate;
    private Transform _trRightPlate;


    /// <summary>
    /// Starts side ownership: touches outside Play state or starting on a button are ignored, and
    /// only a touch that lands on a gap between column cups can claim a side.
    /// </summary>
    void SwipeDrag_OnTouchBegin(SwipeDrag.TouchInfo touchInfo)
    {
        if (GameState != GameStates.Play)
        {
            return;
        }

        #region Checker - pressed in pause btn

        if (Button.CheckPressed(touchInfo.PosStart) != null)
        {
            return;
        }

        #endregion

        int cupTapInd;
        bool intersects = _cupColumn.IsSwipeBetweenCups(touchInfo.PosStart, out cupTapInd);

        if(intersects)
        {
            // Clamped to 0..Count-1 so the index is valid for CupsInCollumn on the next line.
            cupTapInd = Mathf.Clamp(cupTapInd, 0, _cupColumn.Count - 1);
            // The side comes from the touch's x against the cup at the gap; for example, a cup at
            // x 0 and a touch at x -0.5 makes this the left side.
            if (touchInfo.PosStart.x < _cupColumn.CupsInCollumn[cupTapInd].Tr.position.x)
            {
                // touch to left
                if (!_leftTouchControl)
                {
                    _leftTouchInfo = touchInfo;
                    _leftTouchControl = true;

                    // The trail is spawned at the touch's current point at depth -4.5, the same
                    // depth OnMove keeps while moving it.
                    Vector3 v = touchInfo.PosEnd;
                    v.z = -4.5f;
                    if (_leftSlashTrail != null)
                        _leftSlashTrail.Emit = false;
                    _leftSlashTrail = (Instantiate(Main.Instance.SlashTrail, v, Quaternion.identity) as GameObject).GetComponent<TimeTrail>();

                    // Tinted with the current world's trail colour, or magenta when there is no
                    // current world.
                    _leftSlashTrail.material.SetColor("_TintColor", Levels.WorldCurrent != null ? Levels.WorldCurrent.TrailClr : Color.magenta);
                }
            }
            else
            {
                // to right
                if (!_rightTouchControl)
                {
                    _rightTouchInfo = touchInfo;
                    _rightTouchControl = true;

                    Vector3 v = touchInfo.PosEnd;
                    v.z = -4.5f;
                    if (_rightSlashTrail != null)
                        _rightSlashTrail.Emit = false;
                    _rightSlashTrail = (Instantiate(Main.Instance.SlashTrail, v, Quaternion.identity) as GameObject).GetComponent<TimeTrail>();

                    _rightSlashTrail.material.SetColor("_TintColor", Levels.WorldCurrent != null ? Levels.WorldCurrent.TrailClr : Color.magenta);
                }
            }
        }
    }

    /// <summary>
    /// Moves each owning touch's trail and throws when the finger has moved sideways across a gap.
    /// </summary>
    void SwipeDrag_OnMove(SwipeDrag.TouchInfo touchInfo)
    {
        if (GameState != GameStates.Play)
        {
            return;
        }

        // Left and right are tested separately because each side is owned by its own TouchInfo
        // instance.
        if (touchInfo == _leftTouchInfo)
        {
            if (_leftSlashTrail != null)
            {
                Vector3 v = _leftTouchInfo.PosEnd;
                v.z = -4.5f;
                _leftSlashTrail.Tr.position = v;
            }

            int cupTapInd;
            // The left side tests for crossing in the Right direction, which means a swipe from
            // the left plate toward the column.
            bool intersects = _cupColumn.IsSwipeBetweenCups(touchInfo.PosEnd, out cupTapInd, Collumn.IntersectDirection.Right);
            // A throw needs three things: x must have moved outside the 0.1 tolerance from the
            // start point, the touch must not have thrown yet, and the current point must cross a
            // gap.
            if (!Mathfx.Approx(touchInfo.PosEnd.x, touchInfo.PosStart.x, 0.1f) && !touchInfo.IsSwiped && intersects)
            {
				#region Check for "Tap left, pls!" tutormessage
				// if it is not turn for SlideLeft - return
				if (!Tutorial.WasSlided(touchInfo.PosEnd, Tutorial.SlideDirections.Left))
				{
					// The tutorial can veto the slide; this return leaves the whole handler, so
					// the right-side check is skipped for this event too.
					return;
				}
				#endregion

                ThrowCupLeft(cupTapInd);
                // Ownership is released so a new touch can claim the left side. _leftTouchInfo
                // stays set, so the trail keeps following this finger, and IsSwiped stops it from
                // throwing again.
                _leftTouchControl = false;
                touchInfo.IsSwiped = true;
            }
        }
        if (touchInfo == _rightTouchInfo)
        {
            if (_rightSlashTrail != null)
            {
                Vector3 v = _rightTouchInfo.PosEnd;
                v.z = -4.5f;
                _rightSlashTrail.Tr.position = v;
            }

            int cupTapInd;
            // Mirror of the left branch: the right side must cross in the Left direction.
            bool intersects = _cupColumn.IsSwipeBetweenCups(touchInfo.PosEnd, out cupTapInd, Collumn.IntersectDirection.Left);
            if (!Mathfx.Approx(touchInfo.PosEnd.x, touchInfo.PosStart.x, 0.1f) && !touchInfo.IsSwiped && intersects)
            {
				#region Check for "Tap right, pls!" tutormessage
				// if it is not turn for SlideRight - return
				if (!Tutorial.WasSlided(touchInfo.PosEnd, Tutorial.SlideDirections.Right))
				{
					return;
				}
				#endregion

                ThrowCupRight(cupTapInd);
                _rightTouchControl = false;
                touchInfo.IsSwiped = true;
            }
        }
    }

    /// <summary>
    /// Also subscribed to SwipeDrag.ResetEvent. It frees the side whose touch ended and stops its
    /// trail from emitting.
    /// </summary>
    void SwipeDrag_OnTouchEnd(SwipeDrag.TouchInfo touchInfo)
    {
        if (touchInfo == _leftTouchInfo)
        {
            _leftTouchControl = false;
            _leftTouchInfo = null;
            if (_leftSlashTrail != null)
                _leftSlashTrail.Emit = false;
        }
        if (touchInfo == _rightTouchInfo)
        {
            _rightTouchControl = false;
            _rightTouchInfo = null;
            if (_rightSlashTrail != null)
                _rightSlashTrail.Emit = false;
        }
    }

    /// <summary>
    /// Hides the base Awake and runs OnStart straight away, so all level setup happens at Awake
    /// time and Start has nothing to do.
    /// </summary>
    new void Awake()
    {
        OnStart();
    }

    void Start()
    {
    }

    /// <summary>
    /// Sets up in this order: timers and counters, the column and its handlers, the starting cups
    /// and the CupChar, the GUI and plates, the first plate cups, and then the static event
    /// subscriptions.
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();
        _timeWave = Config.CurrentTimerWave;
        timeForNewCup = Config.CurrentTimerNewCup;
        _comboCount = 0;
        totalComboCount = 0;
        totalCupsDeleted = 0;
        // Cup.CheckPairThrow is static, so it is reset here rather than keeping a value left over
        // from an earlier level.
        Cup.CheckPairThrow = CupTypes.None;
        _lvlDA = (Levels.LevelDestroyAll)Levels.LevelCurrent;
        totalCupsForThrow = _lvlDA.TotalCupsForThrow;

        _cupColumn = new Collumn(collumnPosition, 0.3f);
        _cupColumn.Rebuild += CupColumn_Rebuild;
        _cupColumn.RebuildBeforeCupRem += CupColumn_RebuildBeforeCupRem;
        _cupColumn.RebuildAfterCupRem += CupColumn_RebuildAfterCupRem;
        _cupColumn.MovementsFinished += CupColumn_MovementsFinished;

        // Add starting cups
        _cupColumn.AddCupsByAmountForMode(Levels.LevelCurrent.CountCupStart, (int)CupGetNewTypeMode.Collumn);

        // Add hippo
        _hippo = (CupChar)Cup.CreateCup(Levels.CupOption.ReturnCupOptionByCupType(CupTypes.Hippo)); // CupChar
        _cupColumn.AddCup(_hippo);

        // Stats
        if (Config.StatTopCollumnLength < _cupColumn.Count - 1)
        {
            Config.StatTopCollumnLength = _cupColumn.Count - 1;
        }

        // GUI
        _goGUILevelTyped = (GameObject.Instantiate(ResourceManager.LoadResource<GameObject>("GUI_DA")) as GameObject).transform;
        _goGUILevelTyped.transform.parent = Main.trGUIingame;
        _goGUILevelTyped.localPosition = Vector3.zero;

        _trLeftPlate = _goGUILevelTyped.FindChild("PlateSmallLeft");
        _trRightPlate = _goGUILevelTyped.FindChild("PlateSmallRight");
        // Each plate gets a cup only while the budget is non-zero, and the budget drops only if
        // creation succeeds.
        if (totalCupsForThrow != 0)
        {
            _leftCup = Cup.CreateCup(null, (int)CupGetNewTypeMode.Left);
            if (_leftCup != null)
            {
                totalCupsForThrow--;
                _leftCup.Tr.position = _trLeftPlate.position + Vector3.up * _leftCup.RadiusInScene;
                // The left cup's type is added to Cup.CupTypesNotAllow before the right cup is
                // drawn, the same step the refill lambdas take with the other plate's cup.
                Cup.CupTypesNotAllow.Add(_leftCup.CupOpt.CupType);
            }
        }

        if (totalCupsForThrow != 0)
        {
            _rightCup = Cup.CreateCup(null, (int)CupGetNewTypeMode.Right);
            if (_rightCup != null)
            {
                totalCupsForThrow--;
                _rightCup.Tr.position = _trRightPlate.position + Vector3.up * _rightCup.RadiusInScene;
            }
        }


        // These are static events, so the subscriptions outlive this object unless Clear removes
        // them.
        SwipeDrag.MoveEvent += SwipeDrag_OnMove;
        SwipeDrag.TouchBeginEvent += SwipeDrag_OnTouchBegin;
        SwipeDrag.TouchEndEvent += SwipeDrag_OnTouchEnd;
        SwipeDrag.ResetEvent += SwipeDrag_OnTouchEnd;

        // The CupChar can be replaced during play; this keeps _hippo pointing at the current one
        // for the Shock, Enjoy, Fear and Win calls.
        CupChar.CupCharChanged += CupChar_CupCharChanged;
    }

    void CupChar_CupCharChanged(CupChar cupChar)
    {
        _hippo = cupChar;
    }


    /// <summary>
    /// A settled column ends the combo, so only removals chained within one settling raise
    /// _comboCount above 1.
    /// </summary>
    void CupColumn_MovementsFinished(Collumn sender)
    {
        _comboCount = 0;
        CheckWin();
    }

    /// <summary>
    /// Counts each removal for the combo multiplier and for the level total.
    /// </summary>
    void CupColumn_RebuildBeforeCupRem(Collumn sender, Collumn.CupsRemover cupRem)
    {
        _comboCount++;
        totalComboCount++;
    }

    /// <summary>
    /// Once the column is short (2 to 4 cups), a plate cup whose option no longer appears in the
    /// column is swapped for a freshly drawn one. Special cups and cups already in the column are
    /// left alone.
    /// </summary>
    void CupColumn_RebuildAfterCupRem(Collumn sender, Collumn.CupsRemover cupRem)
    {
        // if collumn became ended
        if (_cupColumn.Count > 1 && _cupColumn.Count < 5)
        {
            // if last thrown cup is removed - create new
            if (_leftCup != null && _leftCup.Col == null && !_leftCup.CupOpt.IsSpecial )
            {
                bool sameTypeFound = false;
                // The scan starts at index 1 and skips index 0. For example, if the column holds
                // options A and B at indexes 1 and 2 and the left plate holds C, the left cup is
                // changed.
                for (int index = 1; index < _cupColumn.Count; index++)
                {
                    if (_cupColumn.CupsInCollumn[index].CupOpt == _leftCup.CupOpt)
                    {
                        sameTypeFound = true;break;
                    }
                }

                if (!sameTypeFound)
                {
                    Cup.ChangeCup(ref _leftCup, Cup.GetNewCupType((int)CupGetNewTypeMode.Left));
                }
            }
            // if last thrown cup is removed - create new
            if (_rightCup != null && _rightCup.Col == null && !_rightCup.CupOpt.IsSpecial)
            {
                bool sameTypeFound = false;
                for (int index = 1; index < _cupColumn.Count; index++)
                {
                    if (_cupColumn.CupsInCollumn[index].CupOpt == _rightCup.CupOpt)
                    {
                        sameTypeFound = true; break;
                    }
                }

                if (!sameTypeFound)
                {
                    Cup.ChangeCup(ref _rightCup, Cup.GetNewCupType((int)CupGetNewTypeMode.Right));
                }
            }
        }

        // Both checks run after every removal: emptying the column is a win, and the time limit is
        // checked for a loss.
        CheckWin();
        CheckLost();
    }

    void CupColumn_Rebuild(Collumn sender, Collumn.CupsRemover cupRem)
    {
        OnCollumnRebuild(cupRem);
    }

    /// <summary>
    /// Plate cups are separate objects, so they are hidden here alongside the base pause handling
    /// and shown again in UnPause.
    /// </summary>
    public override void Pause()
    {
        base.Pause();
        if (_leftCup != null)
        {
            _leftCup.Go.SetActive(false);
        }
        if (_rightCup != null)
        {
            _rightCup.Go.SetActive(false);
        }
    }

    public override void UnPause()
    {
        base.UnPause();
        if (_leftCup != null)
        {
            _leftCup.Go.SetActive(true);
        }
        if (_rightCup != null)
        {
            _rightCup.Go.SetActive(true);
        }
    }

    /// <summary>
    /// Throws only in Play, only if a plate cup exists that is not yet in a column, and only when
    /// Comics is null; if MoveCupToCollumn returns null, the cup stays on the plate.
    /// </summary>
    void ThrowCupLeft(int indexOfFallingCup)
    {
        if (GameState != GameStates.Play)
        {
            return;
        }

        if (_leftCup != null && _leftCup.Col == null && Comics == null)
        {
            Collumn.CupMovementInCollumn cupMove = _cupColumn.MoveCupToCollumn(_leftCup, indexOfFallingCup);
            if (cupMove != null)
            {
                // The refill waits until the throw's movement ends. A new cup is drawn only while
                // the budget is non-zero, so the plate stays empty once the budget runs out.
                cupMove.Ended += (sender) =>
                {
                    _leftCup = null;
                    if (totalCupsForThrow != 0)
                    {
                        Levels.CupOption cupOpt = null;
                        // With fewer than 5 cups in the column, there is a 15% chance of forcing a
                        // Help-mode option. Otherwise cupOpt stays null and CreateCup draws with
                        // mode Left, which reaches OnCupGetOption.
                        if (_cupColumn.Count < 5)
                        {
                            if (UnityEngine.Random.value < 0.15f)
                            {
                                cupOpt = Cup.GetNewCupType((int)CupGetNewTypeMode.Help);
                            }
                        }

                        if(_rightCup != null)
                        {
                            // IF other cup is same to this - enroot type
                            Cup.CupTypesNotAllow.Add(_rightCup.CupOpt.CupType);
                        }

                        _leftCup = Cup.CreateCup(cupOpt, (int)CupGetNewTypeMode.Left);
                        if (_leftCup != null)
                        {
                            totalCupsForThrow--;
                            _leftCup.Tr.position = _trLeftPlate.position + Vector3.up * _leftCup.RadiusInScene;
                        }
                    }
                };
                // The first successful throw starts the game, which enables timer cups and the
                // column's UpdateLogic in Update.
                isGameStarted = true;
                _leftCup.LaunchCup();
                if (Config.StatTopCollumnLength < _cupColumn.Count - 1)
                {
                    Config.StatTopCollumnLength = _cupColumn.Count - 1;
                }

                // The per-type throw counter is indexed by CupTypeInt.
                Config.ThrowedCupsByType[_leftCup.CupOpt.CupTypeInt]++;
                Config.StatTotalCupsThrowedLeft++;
            }
        }
    }

    /// <summary>
    /// Mirror of ThrowCupLeft for the right plate; its refill excludes the left plate cup's type
    /// and updates the right-side stat.
    /// </summary>
    void ThrowCupRight(int indexOfFallingCup)
    {
        if (GameState != GameStates.Play)
        {
            return;
        }

        if (_rightCup != null && _rightCup.Col == null && Comics == null)
        {
            Collumn.CupMovementInCollumn cupMove = _cupColumn.MoveCupToCollumn(_rightCup, indexOfFallingCup);
            if (cupMove != null)
            {
                cupMove.Ended += (sender) =>
                {
                    _rightCup = null;
                    if (totalCupsForThrow != 0)
                    {
                        Levels.CupOption cupOpt = null;
                        if (_cupColumn.Count < 5)
                        {
                            if (UnityEngine.Random.value < 0.15f)
                            {
                                cupOpt = Cup.GetNewCupType((int)CupGetNewTypeMode.Help);
                            }
                        }

                        if (_leftCup != null)
                        {
                            // IF other cup is same to this - enroot type
                            Cup.CupTypesNotAllow.Add(_leftCup.CupOpt.CupType);
                        }

                        _rightCup = Cup.CreateCup(cupOpt, (int)CupGetNewTypeMode.Right);
                        if (_rightCup != null)
                        {
                            totalCupsForThrow--;
                            _rightCup.Tr.position = _trRightPlate.position + Vector3.up * _rightCup.RadiusInScene;
                        }
                    }
                };
                isGameStarted = true;
                _rightCup.LaunchCup();
                if (Config.StatTopCollumnLength < _cupColumn.Count - 1)
                {
                    Config.StatTopCollumnLength = _cupColumn.Count - 1;
                }

                Config.ThrowedCupsByType[_rightCup.CupOpt.CupTypeInt]++;
                Config.StatTotalCupsThrowedRight++;
            }
        }
    }

    /// <summary>
    /// Inserts a timer-mode cup into the column at toPosIndex; -1 means index 1.
    /// </summary>
    void AddTimerCups(int toPosIndex = -1)
    {
        if (toPosIndex == -1)
        {
            toPosIndex = 1;
        }
        // The types of the cups on both sides of the insertion point are added to
        // Cup.CupTypesNotAllow. For index 1, only the cup at index 1 is added, because index 0 is
        // never considered.
        if(toPosIndex > 1)
        {
            Cup.CupTypesNotAllow.Add(_cupColumn.CupsInCollumn[toPosIndex - 1].CupOpt.CupType);
        }
        if (toPosIndex < _cupColumn.Count)
        {
            Cup.CupTypesNotAllow.Add(_cupColumn.CupsInCollumn[toPosIndex].CupOpt.CupType);
        }
        Cup cup = Cup.CreateCup(null, (int)CupGetNewTypeMode.Timer);
        if (cup == null)
        {
            return;
        }

        // The new cup starts hidden at the position of the cup it displaces, before
        // MoveCupToCollumn brings it in.
        cup.Tr.position = _cupColumn.CupsInCollumn[toPosIndex].Tr.position;
        cup.Go.SetActive(false);

        // This stat check runs before the insertion, so it sees the column's length before the new
        // cup.
        if (Config.StatTopCollumnLength < _cupColumn.Count - 1)
        {
            Config.StatTopCollumnLength = _cupColumn.Count - 1;
        }

        _hippo.Shock();
        _cupColumn.MoveCupToCollumn(cup, toPosIndex);
    }

    /// <summary>
    /// Only runs in Play state; the timer and the loss check need more than one cup in the column.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (GameState != GameStates.Play)
        {
            return;
        }

        if(_cupColumn.Count > 1)
        {
            // The timer only counts while no finger is on the screen and a positive timer is
            // configured.
            if(Input.touchCount == 0 && Config.CurrentTimerNewCup > 0)
            {
                // A negative _timeWave doubles the countdown speed; for example, with deltaTime
                // 0.02, 0.04 is taken off.
                float deltatime = Time.deltaTime * (_timeWave < 0 ? 2.0f : 1);
                timeForNewCup -= deltatime;
                if (isGameStarted && timeForNewCup < 0)
                {
                    // Levels numbered above 8 always get timer cups. Lower levels get one only
                    // when the column holds more than 5 cups; until then the timer stays below
                    // zero and fires as soon as that holds.
                    if (Levels.LevelCurrent.N > 8 || (Levels.LevelCurrent.N < 9 && _cupColumn.Count > 5))
                    {
                        timeForNewCup = Config.CurrentTimerNewCup;
                        AddTimerCups(-1);
                    }
                }
            }

            CheckLost();
        }

        if (isGameStarted)
        {
            _cupColumn.UpdateLogic();
        }
    }

    /// <summary>
    /// Column movements, the camera and the plate cups are updated every physics step unless the
    /// state is Destroy, so they also run while paused.
    /// </summary>
    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (GameState == GameStates.Destroy)
        {
            return;
        }

        _cupColumn.UpdateMovements();

        // The camera aims 1.7 below the cup at index 0, with y floored at 0 and x and z fixed. For
        // example, a cup at y 5 gives target y 3.3, and one at y 1 gives 0.
        Main.CamTargetLerpPos = _cupColumn.CupsInCollumn[0].Tr.position + Vector3.down * 1.7f;
        if (Main.CamTargetLerpPos.y < 0.0f)
        {
            Main.CamTargetLerpPos.y = 0.0f;
        }
        Main.CamTargetLerpPos.z = -5;
        Main.CamTargetLerpPos.x = 0;
        // Moves the camera a fraction deltaTime*3 of the way toward the target each step, which
        // eases it in rather than snapping.
        Main.CamTransform.position = Vector3.Lerp(Main.CamTransform.position, Main.CamTargetLerpPos, Time.deltaTime * 3.0f);

        // Plate cups that are not in the column are pinned back onto their plates each step.
        if (_leftCup != null && _leftCup.Col == null)
        {
            Vector3 pos = _trLeftPlate.position + Vector3.up * _leftCup.RadiusInScene;
            _leftCup.Tr.position = pos;
        }

        if (_rightCup != null && _rightCup.Col == null)
        {
            Vector3 pos = _trRightPlate.position + Vector3.up * _rightCup.RadiusInScene;
            _rightCup.Tr.position = pos;
        }
    }

    /// <summary>
    /// Tears down in reverse of OnStart. It returns early when the state is already Destroy, and it
    /// leaves _cupColumn null afterwards.
    /// </summary>
    public override void Clear()
    {
        if (GameState == GameStates.Destroy)
        {
            return;
        }

        base.Clear();

        SwipeDrag.MoveEvent -= SwipeDrag_OnMove;
        SwipeDrag.TouchBeginEvent -= SwipeDrag_OnTouchBegin;
        SwipeDrag.TouchEndEvent -= SwipeDrag_OnTouchEnd;
        SwipeDrag.ResetEvent -= SwipeDrag_OnTouchEnd;
        SwipeDrag.TouchBeginEvent += null;
        CupChar.CupCharChanged -= CupChar_CupCharChanged;

        if(_leftCup != null)
        {
            _leftCup.Dispose();
            _leftCup = null;
        }

        if(_rightCup != null)
        {
            _rightCup.Dispose();
            _rightCup = null;
        }

        // The column is cleared while its handlers are still attached, and they are detached
        // afterwards.
        _cupColumn.Clear();
        _cupColumn.Rebuild -= CupColumn_Rebuild;
        _cupColumn.RebuildBeforeCupRem -= CupColumn_RebuildBeforeCupRem;
        _cupColumn.RebuildAfterCupRem -= CupColumn_RebuildAfterCupRem;
        _cupColumn.MovementsFinished -= CupColumn_MovementsFinished;
        _cupColumn = null;
    }

    /// <summary>
    /// Win means the column holds a single element; the test also runs while paused, because
    /// movements continue then.
    /// </summary>
    protected override void CheckWin()
    {
        if (GameState == GameStates.Play || GameState == GameStates.Pause)
        {
            if (_cupColumn.Count == 1)
            {
                OnWin();
            }
        }
    }

    protected override void OnWin()
    {
        // Stars are worked out from the current score and time, then passed to the CupChar before
        // the base win handling.
        _hippo.Win(Levels.LevelCurrent.CheckStarsByVals(Config.ScoresCurrent, Config.TimeOnLevel));
        base.OnWin();
    }

    /// <summary>
    /// A TimeBronze of 0 means no time limit. Otherwise the level ends once the floored time
    /// exceeds it: with TimeBronze 60, a time of 60.9 floors to 60 and passes, while 61.0 ends the
    /// level.
    /// </summary>
    protected override void CheckLost()
    {
        if (GameState == GameStates.Play)
        {
            if (Levels.LevelCurrent.TimeBronze != 0 && Levels.LevelCurrent.TimeBronze < Mathf.FloorToInt(Config.TimeOnLevel))
            {
                // In a world with only one level, running out of time counts as a win.
                if (Levels.WorldCurrent.LevelsInWorld.Count == 1)
                {
                    OnWin();
                }
                else
                {
                    OnLost();
                }
            }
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
    /// Handles one removal from the column: it updates counters and adds a coin, a combo word,
    /// score, a score board, sound and a CupChar reaction.
    /// </summary>
    public void OnCollumnRebuild(Collumn.CupsRemover cupRem)
    {
        totalCupsDeleted += cupRem.CupCount;

        // add coin
        Vector3 spawnPos = (_cupColumn.CupsInCollumn[cupRem.StartRange].Tr.position - _cupColumn.CupsInCollumn[cupRem.EndRange].Tr.position) * 0.5f;
        spawnPos += _cupColumn.CupsInCollumn[cupRem.EndRange].Tr.position;
        spawnPos.z = -3.0f;

        // Coins appear only in multilevel worlds, only for removals of more than 3 cups, and not
        // for the None, Freeze, Totem or Clock reasons.
        if (Levels.WorldCurrent.IsMultilevel)
        {
            switch (cupRem.Reason)
            {
                case Collumn.ColumnRebuildReasons.None:
                case Collumn.ColumnRebuildReasons.Freeze:
                case Collumn.ColumnRebuildReasons.Totem:
                case Collumn.ColumnRebuildReasons.Clock:
                    break;
                default:
                    if (cupRem.CupCount > 3)
                    {
                        Coin.CreateCoin(spawnPos);
                    }
                    break;
            }
        }

        // A word can appear during a combo or after a magnet removal of more than 4 cups.
        if (_comboCount > 1 || (cupRem.Reason == Collumn.ColumnRebuildReasons.Magnet && cupRem.CupCount > 4))
        {
            // rnd is 0 to 13, and a word is shown only for even values, which is 7 of the 14. At
            // most one word exists at a time, because _goIngameWord is cleared only when it is
            // destroyed.
            int rnd = UnityEngine.Random.Range(0, 14);
            if ((rnd % 2) == 0 && _goIngameWord == null)
            {
                _goIngameWord = new GameObject("Word");
                SpriteScaled spr = _goIngameWord.AddComponent<SpriteScaled>();
                spr.Size = new Vector2(0.4f, 0.1f);
                spr.SizeMax = new Vector2(4.0f, 0.5f);
                spr.Timer = 0.5f;
                _goIngameWord.transform.parent = Main.CamTransform;
                _goIngameWord.transform.localPosition = new Vector3(0, spawnPos.y - Main.CamTransform.position.y, 0.5f);

                SpriteMover sprMoverWord = _goIngameWord.AddComponent<SpriteMover>();
                sprMoverWord.EndPos = new Vector3(0, _goIngameWord.transform.localPosition.y + 0.3f, 0.5f);

                spr.MatCreate("Unlit/UnlitAlphaColored");
                if (Levels.WorldCurrent.IsMultilevel)
                {
                    // The texture is picked by rnd, from a different folder when the world is not
                    // multilevel.
                    spr.Mats[0].mainTexture = Resources.Load<Texture>("Textures/words/" + rnd);
                }
                else
                {
                    spr.Mats[0].mainTexture = Resources.Load<Texture>("Textures/words/relax/" + rnd);
                }

                // The word fades in over 1 second, then fades out over 2 seconds, and is destroyed
                // when the second animation ends.
                spr.AnimColorAdd(0, Color.white, 1.0f, HelpMethods.WhiteTrans, true).OnEnded += (a)=>
                {
                    spr.AnimColorAdd(0, HelpMethods.WhiteTrans, 2.0f, true).OnEnded += (b) =>
                    {
                        GameObject.Destroy(_goIngameWord);
                        _goIngameWord = null;
                    };
                };
            }
        }
        int scoresAdd;
        switch (cupRem.Reason)
        {
            case Collumn.ColumnRebuildReasons.Totem:
                scoresAdd = 50;
                break;
            case Collumn.ColumnRebuildReasons.Clock:
                scoresAdd = 10;
                break;
            case Collumn.ColumnRebuildReasons.ClockLast:
                scoresAdd = 30;
                break;
            default:
                // The default score is 5 × cups × combo; for example, 3 cups in a combo of 2 give
                // 30. A combo of 0 gives 0.
                scoresAdd = 5*cupRem.CupCount * _comboCount;
                break;
        }
        
        // A removal whose first cup has type None scores nothing, whatever the reason.
        if(_cupColumn.CupsInCollumn[cupRem.StartRange].CupOpt.CupType == CupTypes.None)
        {
            scoresAdd = 0;
        }

        Config.ScoresCurrent += scoresAdd;
        Main._scoreCounter.Value = Config.ScoresCurrent;

        if (Levels.WorldCurrent.IsMultilevel)
        {
            spawnPos.z = -2.5f;
            // The score board gets a random tilt between -30 and 30 degrees.
            GameObject go = Instantiate(Main.Instance.ScoreBoard, spawnPos, Quaternion.Euler(0, 0, UnityEngine.Random.value * 60 - 30)) as GameObject;
            ScoreBoard sb = go.GetComponent<ScoreBoard>();
            sb.Value = scoresAdd.ToString(CultureInfo.InvariantCulture);
        }

        #region Cups

        switch (cupRem.Reason)
        {
            case Collumn.ColumnRebuildReasons.None:
                break;
            case Collumn.ColumnRebuildReasons.Default:
                Main.SoundPlay(ResourceManager.AudioCupBrk);
                // The CupChar reaction depends on how many cups broke: up to 4 gives mode 2,
                // exactly 5 gives mode 0, and 6 or more gives mode 1.
                byte hippoMode = 2;
                if (cupRem.CupCount > 4)
                {
                    hippoMode = 0;
                    if (cupRem.CupCount > 5)
                    {
                        hippoMode = 1;
                    }
                }
                _hippo.Enjoy(hippoMode);
                break;
            case Collumn.ColumnRebuildReasons.Bomb:
                Main.SoundPlay(Main.Instance.audioBombBreak);
                _hippo.Fear(1);
                break;
            case Collumn.ColumnRebuildReasons.BombTap:
                Main.CamTransform.GetComponent<CameraShake>().Shake();
                Main.SoundPlay(Main.Instance.audioBombExpl);
                _hippo.Fear(0);
                break;
            case Collumn.ColumnRebuildReasons.Freeze:
                Main.SoundPlay(Main.Instance.audioFreezeExpl);
                _hippo.Enjoy(0);
                break;
            case Collumn.ColumnRebuildReasons.Magnet:
                Main.CamTransform.GetComponent<CameraShake>().Shake();
                _hippo.Shock();
                break;
            case Collumn.ColumnRebuildReasons.Totem:
                Main.SoundPlay(Main.Instance.audioTotemExpl);
                _hippo.Enjoy(0);
                break;
            case Collumn.ColumnRebuildReasons.Clock:
            case Collumn.ColumnRebuildReasons.ClockLast:
                Main.CamTransform.GetComponent<CameraShake>().Shake();
                Main.SoundPlay(ResourceManager.AudioCupBrk);
                _hippo.Shock();
                break;
            case Collumn.ColumnRebuildReasons.Reactor:
                Main.CamTransform.GetComponent<CameraShake>().Shake(0.2f);
                Main.SoundPlay(Main.Instance.audioReactorExpl);
                _hippo.Fear(0);
                break;
            default:
                Main.SoundPlay(ResourceManager.AudioCupBrk);
                break;
        }
        #endregion

        Config.StatTotalCupsDestroed += cupRem.CupCount;
    }

    // on cup init everything dependence on cup type
    protected override void OnCupInit(Cup cup, bool fastInit = false)
    {
        base.OnCupInit(cup, fastInit);
    }

    /// <summary>
    /// Returns true when the press is handled here. A Question cup reacts only once it is in the
    /// column, and an SOS cup only while its timer is positive; the timer is set to -1 first, so a
    /// second press is not handled here.
    /// </summary>
    protected override bool OnCupPress(Cup cup)
    {
        if (cup.CupOpt.CupType == CupTypes.Question && cup.Col != null)
        {
            cup.DoWork();
            return true;
        }
        if(cup.CupOpt.CupType == CupTypes.SOS&& cup.TimerCurr > 0)
        {
            cup.TimerCurr = -1;
            cup.DoWork();
            return true;
        }

        return base.OnCupPress(cup);
    }

    /// <summary>
    /// The cup is passed by ref to ChangeCup, so after a Question cup changes, the SOS test below
    /// reads the new cup.
    /// </summary>
    protected override void OnCupWork(Cup cup)
    {
        // Chamelion
        if(cup.CupOpt.CupType == CupTypes.Question)
        {
            // Question is excluded so that the replacement is never another Question cup; the
            // replacement is drawn with the Collumn mode.
            Cup.CupTypesNotAllow.Add(CupTypes.Question);
            if (Cup.ChangeCup(ref cup, Cup.GetNewCupType((int)CupGetNewTypeMode.Collumn)))
            {
                Main.SoundPlay(Main.Instance.audioChamelionExpl);
            }
        }

        // SOS
        if (cup.CupOpt.CupType == CupTypes.SOS)
        {
            // SOS turns each plate cup still waiting on its plate into a bomb.
            if(_leftCup != null && _leftCup.Col == null)
            {
                Cup.ChangeCup(ref _leftCup, Levels.CupOption.ReturnCupOptionByCupType(CupTypes.Bomb));
            }
            if(_rightCup != null && _rightCup.Col == null)
            {
                Cup.ChangeCup(ref _rightCup, Levels.CupOption.ReturnCupOptionByCupType(CupTypes.Bomb));
            }

            Main.SoundPlay(Main.Instance.audioSOSActive);
        }

        base.OnCupWork(cup);
    }

    protected override void OnCupUpdate(Cup cup)
    {
        base.OnCupUpdate(cup);
    }

    /// <summary>
    /// Plate draws (Left and Right) first try the current plate's parameters, then the column's
    /// contents, and otherwise fall back to the base choice.
    /// </summary>
    protected override Levels.CupOption OnCupGetOption(int mode)
    {
        if(mode == (int)CupGetNewTypeMode.Left || mode == (int)CupGetNewTypeMode.Right)
        {
            foreach (var param in Plates.PlateDescriptions[(int)Config.GamePlateCurrent].Params)
            {
                switch (param.Key)
                {
                    // The value is a probability and a type number; for example, "0.25 3" returns
                    // the level's creatable option with CupTypeInt 3 about 25% of the time. If the
                    // level has no such option, the loop moves on to the next parameter.
                    case "cup":
                        string[] cupValues = param.Value.Split(' ');
                        float probability = float.Parse(cupValues[0], CultureInfo.InvariantCulture);
                        if (probability > Random.value)
                        {
                            int cupIndex = int.Parse(cupValues[1], CultureInfo.InvariantCulture);
                            foreach (var cupOption in Levels.LevelCurrent.CurrentCupsForCreate)
                            {
                                if (cupOption.CupTypeInt == cupIndex)
                                {
                                    return cupOption;
                                }
                            }
                        }
                        break;

                    // Works like "cup", except that the option is looked up by type number without
                    // checking the level's creatable list.
                    case "cupForced":
                        string[] forcedValues = param.Value.Split(' ');
                        float forcedProbability = float.Parse(forcedValues[0], CultureInfo.InvariantCulture);
                        if (forcedProbability > Random.value)
                        {
                            int cupIndex = int.Parse(forcedValues[1], CultureInfo.InvariantCulture);
                            return Levels.CupOption.ReturnCupOptionByCupTypeInt(cupIndex);
                        }
                        break;
                }
            }

            // With 2 to 5 cups, a non-special option is picked from indexes 1 and up. Duplicates
            // are not removed, so an option held by two cups is twice as likely.
            if (_cupColumn.Count < 6 && _cupColumn.Count > 1)
            {
                List<Levels.CupOption> cupOptList = new List<Levels.CupOption>();
                for (int cupIndex = 1; cupIndex < _cupColumn.Count; cupIndex++)
                {
                    if (!_cupColumn.CupsInCollumn[cupIndex].CupOpt.IsSpecial)
                    {
                        cupOptList.Add(_cupColumn.CupsInCollumn[cupIndex].CupOpt);
                    }
                }

                if (cupOptList.Count > 0)
                {
                    return cupOptList[Random.Range(0, cupOptList.Count)];
                }
            }
        }

        return base.OnCupGetOption(mode);
    }

    /// <summary>
    /// In the editor, draws the column's gizmos once the column exists.
    /// </summary>
    void OnDrawGizmos()
    {
        if (_cupColumn != null)
        {
            _cupColumn.OnDrawGizmos();
        }
    }
}
