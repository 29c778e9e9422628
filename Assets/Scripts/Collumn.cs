/*
 * Keeps a vertical stack of cups in a list whose index 0 is the top and whose last element rests
 * on _lowPosition, and lays the cups out each frame with sway, tilt and animated gaps. Inserting
 * or removing a cup creates a CupGetup, which slides the cups above the changed slot. The same
 * change shifts the pending CupsRemover ranges so they keep pointing at the same cups.
 * UpdateMovements advances getups and flights, and when the last getup goes idle it re-checks the
 * column. UpdateLogic starts the removal coroutine only while removers are pending and no getup
 * runs. CheckColumn queues at most one remover per call, and that removal leads back into another
 * check once its animations end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Collumn
{
    /// <summary>
    /// Progress rate per second for flights and add animations; at 6 per second a move takes about
    /// 1/6 s.
    /// </summary>
    private const float ScaleCupThrow = 6f;
    /// <summary>
    /// Progress rate for remove animations; at 4 per second the cups above a removed slot settle in
    /// about 0.25 s.
    /// </summary>
    private const float ScaleCupDown = 4f;
    private readonly Vector3 _lowPosition;
    private float _cupColumnTotalDifferent;
    private float _collumnBend;
    /// <summary>
    /// Set while ProceedRemoving runs so UpdateLogic cannot start a second copy of the coroutine.
    /// </summary>
    private bool _routineStarted;
    /// <summary>
    /// Smoothed divisor for the sway curve, eased each frame toward the level's maximum cup count.
    /// </summary>
    private float _floatCupsInCollumn;
    /// <summary>
    /// Sideways device tilt, smoothed each frame and subtracted from the sway.
    /// </summary>
    private float _accelerometer;

    /// <summary>
    /// Index 0 is the top cup; the last element is the bottom cup resting on _lowPosition.
    /// </summary>
    public readonly List<Cup> CupsInCollumn = new List<Cup>();
    protected ushort[] _cupsByType = new ushort[(int)CupTypes.Count];
    /// <summary>
    /// Half-width of the x band, around _lowPosition.x, inside which random tilts in both
    /// directions are allowed.
    /// </summary>
    private float _collumnWidth = 0.3f;
    /// <summary>
    /// Largest random tilt in degrees given to a cup.
    /// </summary>
    private float _maxCupAngle = 10f;

    /// <summary>
    /// Cups currently flying into or out of this column; placement, swipe tests and removal all
    /// step over them.
    /// </summary>
    public Dictionary<Cup, CupMovementInCollumn> CupsToInjection = new Dictionary<Cup,CupMovementInCollumn>();
    protected List<CupGetup> _cupsGetups = new List<CupGetup>();
    protected List<CupsRemover> CupsRemovers = new List<CupsRemover>();

    public Collumn(Vector3 lowPos = default(Vector3), float width = 0.3f)
    {
        // ReasonLast is static, so building any column resets it for every column.
        CupsRemover.ReasonLast = ColumnRebuildReasons.None;
        _lowPosition = lowPos;
        _collumnWidth = width;
    }

    /// <summary>
    /// Depth step per cup: each cup higher in the stack sits 0.01 lower in z than the one beneath
    /// it.
    /// </summary>
    protected static float CupZOffset = -0.01f;

    public delegate void CollumnEventHandler(Collumn sender, CupsRemover cupRem);
    public delegate void CollumnMovementEventHandler(Collumn sender);

    public event CollumnEventHandler Rebuild;
    public event CollumnEventHandler RebuildBeforeCupRem;
    public event CollumnEventHandler RebuildAfterCupRem;
    public event CollumnMovementEventHandler MovementsFinished;

    public int Count
    {
        get { return CupsInCollumn.Count; }
    }

    /// <summary>
    /// Setting true runs CheckColumn and raises MovementsFinished only when no getup animation and
    /// no remover are pending; false is ignored. Otherwise the check waits until UpdateMovements
    /// drops the last idle getup or ProceedRemoving ends, and both of those set this again.
    /// </summary>
    public bool NeedCheckCollumnAfterChanges
    {
        set
        {
            if (value)
            {
                if (_cupsGetups.Count == 0 && CupsRemovers.Count == 0)
                {
                    CheckColumn();
                    if (MovementsFinished != null)
                        MovementsFinished(this);
                }
            }
        }
    }

    /// <summary>
    /// Places the cup at once with no getup animation, one radius above the slot from
    /// GetPosInCollumnForIndex, then inserts it at index; the next UpdateMovements pass repositions
    /// it with the rest of the stack.
    /// </summary>
    public void AddCup(Cup cup, int index = 0)
    {
        if (cup != null)
        {
            cup.Col = this;
            Vector3 v = GetPosInCollumnForIndex(index);
            // When a cup already holds index, its XOffset is added so the new cup lines up with
            // it; in an empty column, or at the end of the list, only the radius is added.
            if (CupsInCollumn.Count > 0 && index < CupsInCollumn.Count)
            {
                v += new Vector3(CupsInCollumn[index].XOffset, cup.RadiusInScene, CupZOffset);
            }
            else
            {
                v += new Vector3(0.0f, cup.RadiusInScene, CupZOffset);
            }

            cup.Tr.position = v;
            CupsInCollumn.Insert(index, cup);

            cup.Initiate(fastInit: true);
        }
    }

    /// <summary>
    /// v is computed once and grows with each cup, and every cup is inserted at the same index, so
    /// later types sit higher and earlier in the list: types [A, B] at index 0 end with B on top of
    /// A. Types with no option or no created cup are skipped.
    /// </summary>
    public void AddCupsByArrayOfTypes(List<int> types, int mode, int index = 0)
    {
        if (types.Count > 0)
        {
            int length = types.Count;
            var v = GetPosInCollumnForIndex(index);
            for (int i = 0; i < length; i++)
            {
                var op = Levels.CupOption.ReturnCupOptionByCupTypeInt(types[i]);
                if (op != null)
                {
                    Cup cup = Cup.CreateCup(op, mode);
                    if (cup != null)
                    {
                        cup.Col = this;
                        if (CupsInCollumn.Count > 0 && index < CupsInCollumn.Count)
                        {
                            v += new Vector3(CupsInCollumn[index].XOffset, cup.RadiusInScene, CupZOffset);
                        }
                        else
                        {
                            v += new Vector3(0.0f, cup.RadiusInScene, CupZOffset);
                        }

                        cup.Tr.position = v;
                        CupsInCollumn.Insert(index, cup);

                        cup.Initiate(fastInit: true);
                    }
                }
            }
        }
    }

    public void AddCupsByAmountForMode(int amount, int mode, int index = 0)
    {
        if (amount > 0)
        {
            var v = GetPosInCollumnForIndex(index);
            for (int i = 0; i < amount; i++)
            {
                Cup cup = Cup.CreateCup(null, mode);
                if (cup != null)
                {
                    cup.Col = this;
                    if (CupsInCollumn.Count > 0 && index < CupsInCollumn.Count)
                    {
                        v += new Vector3(CupsInCollumn[index].XOffset, cup.RadiusInScene, CupZOffset);
                    }
                    else
                    {
                        v += new Vector3(0.0f, cup.RadiusInScene, CupZOffset);
                    }
                    // With _lowPosition.x 0 and width 0.3, a cup at x 0.1 meets both limits and
                    // gets a random tilt in ±10°; at x 0.4 only minAngle is set, giving 0..10; at
                    // x -0.4 only maxAngle is set, giving -10..0.
                    if (_collumnWidth > 0f)
                    {
                        float minAngle = 0f, maxAngle = 0f;
                        if (v.x < (_collumnWidth + _lowPosition.x))
                        {
                            maxAngle = -_maxCupAngle;
                        }
                        if (v.x > (-_collumnWidth + _lowPosition.x))
                        {
                            minAngle = _maxCupAngle;
                        }
                        cup.RotInitial = Random.Range(minAngle, maxAngle);
                    }

                    cup.Tr.position = v;
                    CupsInCollumn.Insert(index, cup);

                    // Each created cup's type is added to the shared static Cup.CupTypesNotAllow.
                    Cup.CupTypesNotAllow.Add(cup.CupOpt.CupType);

                    cup.Initiate(fastInit: true);
                }
            }
        }
    }

    /// <summary>
    /// Starts a flight of cup into slot index. It returns null when the cup is already flying in
    /// this column, when index is outside 0..Count, when the cup already belongs here, or when its
    /// slot in another column is queued for removal. The cup is inserted into the list at once, so
    /// it counts as a member while still in the air.
    /// </summary>
    public CupMovementInCollumn MoveCupToCollumn(Cup cup, int index)
    {
        if (!CupMovementInCollumn.CheckCupToCollumn(this, cup))
        {
            return null;
        }

        if (index < 0 || index > CupsInCollumn.Count)
        {
            Debug.LogError("CupInjectionToCollumn : index " + index + " is not valid, must be in 0.." + CupsInCollumn.Count);
            return null;
        }

        if (cup.Col != null)
        {
            if (cup.Col == this)
            {
                Debug.LogWarning("MoveCupToCollumn : cup already in collumn!");
                return null;
            }

            // The source column's RemoveCups getup must be created before RemoveAt, because its
            // constructor reads the cup at i and shifts that column's remover ranges and other
            // getups.
            int i = cup.Col.CupsInCollumn.IndexOf(cup);
            if (cup.Col.IsCupInRemover(i))
            {
                Debug.Log("Collumn.CupMovementInCollumn : cup is now removing!");
                return null;
            }
            new CupGetup(cup.Col, CupGetupModes.RemoveCups, i);   
            cup.Col.CupsInCollumn.RemoveAt(i);
        }

        CupMovementInCollumn cupMov = new CupMovementInCollumn(this, cup);
        cupMov.PosStart = cup.Tr.position;
        Vector3 v = GetPosInCollumnForIndex(index);
        if (CupsInCollumn.Count > 0 && index < CupsInCollumn.Count)
        {
            v += new Vector3(CupsInCollumn[index].XOffset, cup.RadiusInScene, CupZOffset);
        }
        else
        {
            v += new Vector3(0.0f, cup.RadiusInScene, CupZOffset);
        }
        cupMov.PosEnd = v;
        
        // The control point starts as the midpoint plus (Start.x, half the rise): start (1,0,0)
        // and end (3,4,0) give midpoint (2,2,0) plus (1,2,0), which is (3,4,0). Update replaces it
        // each frame with (Start.x, End.y, End.z).
        Vector3 c = (cupMov.PosEnd - cupMov.PosStart) * 0.5f;
        c += cupMov.PosStart;
        c += new Vector3(cupMov.PosStart.x, (cupMov.PosEnd.y - cupMov.PosStart.y) * 0.5f);

        cupMov.FlightSpline = new QuadBez(cupMov.PosStart, cupMov.PosEnd, c);
        // The flight starts one frame's step in, and Update adds the same step each frame, so at
        // 60 fps it lasts about 10 frames.
        cupMov.FlightTime = Time.deltaTime * ScaleCupThrow;

        // The tilt is picked for the destination slot before the cup is inserted, while the list
        // still holds the old neighbours.
        cup.RotInitial = GetRotInCollumnForIndex(index);
        cup.Col = this;
        CupsInCollumn.Insert(index, cup);
        CupsToInjection.Add(cup, cupMov);

        // The getup is created after Insert because it reads the new cup's height at index and
        // shifts removers with AddOffset. Flight and getup share rate 6, so they end together.
        // When it finishes, the cup is initiated, leaves CupsToInjection and Ended is raised.
        CupGetup getUp = new CupGetup(this, CupGetupModes.AddCups, index);
        getUp.Upped += delegate(CupGetup CupGetup)
        {
            if (cup != null)
            {
                cup.Initiate(false);
            }
            CupsToInjection.Remove(cup);
            cupMov.End();
        };
        return cupMov;
    }

    /// <summary>
    /// Flies a member cup to the fixed posEnd and detaches it at once from the list and from Col.
    /// It returns null when the cup is already flying, is not a member, or sits in a queued removal
    /// range. The cup stays in CupsToInjection, so UpdateMovements keeps moving it until the
    /// RemoveCups getup settles after about 0.25 s and raises Ended.
    /// </summary>
    public CupMovementInCollumn MoveCupFromCollumn(Cup cup, Vector3 posEnd)
    {
        if (!CupMovementInCollumn.CheckCupToCollumn(this, cup))
        {
            return null;
        }
        int i = CupsInCollumn.IndexOf(cup);
        if (i == -1)
        {
            Debug.LogError("Collumn.MoveCupFromCollumn : cup is not in collumn!");
            return null;
        }
        if (IsCupInRemover(i))
        {
            Debug.Log("Collumn.MoveCupFromCollumn : cup is now removing!");
            return null;
        }

        CupMovementInCollumn cupMov = new CupMovementInCollumn(this, cup);
        cupMov.IsFromCollumn = true;
        cupMov.PosStart = cup.Tr.position;
        cupMov.PosEnd = posEnd;

        Vector3 c = (cupMov.PosEnd - cupMov.PosStart) * 0.5f;
        c += cupMov.PosStart;
        c += new Vector3(cupMov.PosStart.x, (cupMov.PosEnd.y - cupMov.PosStart.y) * 0.5f);

        cupMov.FlightSpline = new QuadBez(cupMov.PosStart, cupMov.PosEnd, c);
        cupMov.FlightTime = Time.deltaTime * ScaleCupThrow;

        // The getup is built before RemoveAt since its constructor reads the cup still at i.
        CupGetup getDown = new CupGetup(this, CupGetupModes.RemoveCups, i);
        getDown.Setted += delegate(CupGetup CupGetup)
        {
            if (cup != null)
            {
                CupsToInjection.Remove(cup);
            }
            cupMov.End();
        };

        cup.Col = null;
        CupsInCollumn.RemoveAt(i);
        CupsToInjection.Add(cup, cupMov);

        return cupMov;
    }

    /// <summary>
    /// Builds upward from _lowPosition: it adds the bottom cup's radius, then, for each cup from
    /// the second-last up to index, that cup's radius and the XOffset of the cup below it. This
    /// matches UpdateMovements without getups or sway. Three cups of radius 0.5 with zero offsets
    /// at index 0 give low.y + 1.5. An index at or past Count-1 gives the bottom cup's position,
    /// and an empty column gives _lowPosition.
    /// </summary>
    private Vector3 GetPosInCollumnForIndex(int index)
    {
        var retur = _lowPosition;
        if (CupsInCollumn.Count == 0)
        {
            return retur;
        }
        retur += new Vector3(0.0f, CupsInCollumn[CupsInCollumn.Count - 1].RadiusInScene, CupZOffset);
        if (CupsInCollumn.Count == 1)
        {
            return retur;
        }
        for (int d = CupsInCollumn.Count - 2; d >= index; d--)
        {
            retur += new Vector3(CupsInCollumn[d + 1].XOffset, CupsInCollumn[d].RadiusInScene, CupZOffset);
        }
        return retur;
    }

    /// <summary>
    /// Sums XOffset from the bottom up (index 0 excluded) and records the leftmost and rightmost
    /// running drift among cups at or above index. Negative tilts are allowed only while the right
    /// drift stays under the width, and positive ones only while the left drift stays above -width.
    /// All offsets 0 gives -10..10; a right drift of 0.4 with width 0.3 gives 0..10.
    /// </summary>
    private float GetRotInCollumnForIndex(int index)
    {
        if (_collumnWidth > 0f)
        {
            float Xpos = 0, left = 0, right = 0;
            for (int i = CupsInCollumn.Count - 1; i > 0; i--)
            {
                Xpos += CupsInCollumn[i].XOffset;
                if (i <= index)
                {
                    if (Xpos < left)
                        left = Xpos;
                    if (Xpos > right)
                        right = Xpos;
                }
            }

            float minAngle = (right < _collumnWidth) ? -_maxCupAngle : 0f,
                maxAngle = (left > -_collumnWidth) ? _maxCupAngle : 0f;
            return Random.Range(minAngle, maxAngle);
        }
        return 0f;
    }

    public enum IntersectDirection
    {
        Both,
        Left,
        Right,
        None,
    }

    /// <summary>
    /// Scans from the top, index 0 excluded, for the first non-flying cup below toPos.y and returns
    /// its index in cupn. If there is none, cupn is Count and the test uses _lowPosition with
    /// tolerance 0.5; otherwise it uses half that cup's RadiusInScene. Both needs x within
    /// tolerance, Left also accepts anything at or left of the reference, Right anything at or
    /// right, and None is always true.
    /// </summary>
    public bool IsSwipeBetweenCups(Vector2 toPos, out int cupn, IntersectDirection dir = IntersectDirection.Both)
    {
        Vector2 toVec = _lowPosition;
        cupn = CupsInCollumn.Count;
        float defR = 0.5f;
        for (int i = 1; i < CupsInCollumn.Count; i++)
        {
            if (toPos.y > CupsInCollumn[i].Tr.position.y)
            {
                if (!CupsToInjection.ContainsKey(CupsInCollumn[i]))
                {
                    cupn = i;
                    break;
                }
            }
        }
        if (cupn < CupsInCollumn.Count)
        {
            toVec = CupsInCollumn[cupn].Tr.position;
            defR = 0.5f * CupsInCollumn[cupn].RadiusInScene;
        }

        bool retur = false;
        switch (dir)
        {
            case IntersectDirection.Both:
                if (Mathfx.Approx(toPos.x, toVec.x, defR))
                {
                    retur = true;
                }
                break;
            case IntersectDirection.Left:
                if (toPos.x <= toVec.x || Mathfx.Approx(toPos.x, toVec.x, defR))
                {
                    retur = true;
                }
                break;
            case IntersectDirection.Right:
                if (toPos.x >= toVec.x || Mathfx.Approx(toPos.x, toVec.x, defR))
                {
                    retur = true;
                }
                break;
            default:
                retur = true;
                break;
        }
        return retur;
    }

    /// <summary>
    /// Only the first non-flying cup from the top (index 1 on) whose lower edge, y minus
    /// RadiusVisual, is below toPos.y gets tested. The method returns true with its index when
    /// toPos.x lies within half its RadiusInScene, and false otherwise; cupn stays Count-1 on
    /// false.
    /// </summary>
    public bool IsSwipeOverCup(Vector2 toPos, out int cupn)
    {
        cupn = CupsInCollumn.Count - 1;
        for (int i = 1; i < CupsInCollumn.Count; i++)
        {
            if (!CupsToInjection.ContainsKey(CupsInCollumn[i]))
            {
                if (toPos.y > CupsInCollumn[i].Tr.position.y - CupsInCollumn[i].RadiusVisual)
                {
                    if (Mathfx.Approx(toPos.x, CupsInCollumn[i].Tr.position.x, 0.5f * CupsInCollumn[i].RadiusInScene))
                    {
                        cupn = i;
                        return true;
                    }
                    return false;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// All removers share one wait, the first pending remover's delay. The snapshot is taken after
    /// the wait, so removers queued meanwhile are handled too. Each remover leaves the list before
    /// its cups go, so its own RemOffset calls don't shift the range being walked, while later
    /// removers are shifted.
    /// </summary>
    private IEnumerator ProceedRemoving()
    {
        _routineStarted = true;
        if (RebuildBeforeCupRem != null)
            RebuildBeforeCupRem(this, null);

        yield return new WaitForSeconds(CupsRemovers[0].DelayBeforeRemove);
        CupsRemover[] cupsRems = CupsRemovers.ToArray();
        foreach (CupsRemover cupRem in cupsRems)
        {
            CupsRemovers.Remove(cupRem);
            if (cupRem.CupCount < 1)
            {
                continue;
            }
            if (Rebuild != null)
            {
                Rebuild(this, cupRem);
            }
            CupsRemover.ReasonLast = cupRem.Reason;
            // Each RemoveAt pulls the next cup into the same index, so the index stays put and
            // CupCount passes remove consecutive cups: StartRange 2 with CupCount 3 removes the
            // cups first at 2, 3 and 4. A flying cup is stepped over rather than exploded.
            int indexOfFallingCup = cupRem.StartRange;
            int end = cupRem.StartRange + cupRem.CupCount;
            for (int i = cupRem.StartRange; i < end; i++)
            {
                if (indexOfFallingCup >= CupsInCollumn.Count)
                {
                    break;
                }
                CupMovementInCollumn cupMov;
                if (CupsToInjection.TryGetValue(CupsInCollumn[indexOfFallingCup], out cupMov))
                {
                    indexOfFallingCup++;
                    if (cupMov.IsFromCollumn)
                    {
                        end--;
                    }
                    if (indexOfFallingCup >= CupsInCollumn.Count)
                    {
                        break;
                    }
                }

                // The getup must come before Explode and RemoveAt, because it reads the cup at
                // this index and shifts the remaining remover ranges.
                new CupGetup(this, CupGetupModes.RemoveCups, indexOfFallingCup);
                CupsInCollumn[indexOfFallingCup].Explode();
                CupsInCollumn.RemoveAt(indexOfFallingCup);
            }
        }

        if (RebuildAfterCupRem != null)
            RebuildAfterCupRem(this, null);

        // The guard is cleared first; the requested check runs only once the getups created above
        // have finished and no removers remain.
        _routineStarted = false;
        NeedCheckCollumnAfterChanges = true;
    }

    /// <summary>
    /// Removal waits until every getup animation is done. The coroutine goes through
    /// StaticCoroutine because Collumn is not a MonoBehaviour.
    /// </summary>
    public void UpdateLogic()
    {
        if (CupsRemovers.Count > 0 && _cupsGetups.Count == 0)
        {
            if (!_routineStarted)
            {
                StaticCoroutine.DoCoroutine(ProceedRemoving());
            }
        }
    }

    public void UpdateMovements()
    {
        // Iterating a copy lets idle getups be removed from the list mid-loop. A getup turns idle
        // inside UpdateMov and is dropped on the next call; dropping the last one triggers the
        // deferred column check.
        CupGetup[] allCG = new CupGetup[_cupsGetups.Count];
        _cupsGetups.CopyTo(allCG);
        foreach (CupGetup cg in allCG)
        {
            if (cg.Mode == CupGetupModes.Idle)
            {
                _cupsGetups.Remove(cg);
                if (_cupsGetups.Count == 0)
                {
                    NeedCheckCollumnAfterChanges = true;
                }
            }
            else
            {
                cg.UpdateMov();
            }
        }

        _cupColumnTotalDifferent = Mathf.Lerp(_cupColumnTotalDifferent, (float)(Cup.RightTurnedCount - Cup.LeftTurnedCount + 1) / Mathf.Max(CupsInCollumn.Count, 1) * 0.0000002f, 0.1f);

        _accelerometer = Mathf.Lerp(_accelerometer, Input.acceleration.x * 0.5f, 0.3f);
        
        const int CONSTANT_BEND_STOP = 10;
        // Sway is a cosine of half the time with amplitude 0.2, a period of about 12.6 s, minus
        // the smoothed tilt.
        _collumnBend = Mathf.Cos(Time.time * 0.5f) * 0.2f - _accelerometer;
        // When the level sets no maximum, the divisor follows Count-1 but never goes below 10.
        int cupMaxInCol = Levels.LevelCurrent.CountCupMax;
        if (cupMaxInCol == 0)
        {
            cupMaxInCol = CupsInCollumn.Count - 1;
            if (cupMaxInCol < CONSTANT_BEND_STOP)
            {
                cupMaxInCol = CONSTANT_BEND_STOP;
            }
        }
        _floatCupsInCollumn = Mathf.Lerp(_floatCupsInCollumn, cupMaxInCol, 0.1f);
        var v = _lowPosition;
        // z starts raised by Count × 0.01, so after every cup adds -0.01 the top cup lands on
        // _lowPosition.z and cup i at _lowPosition.z + 0.01·i.
        v.z -= CupsInCollumn.Count * CupZOffset;
        for (int i = CupsInCollumn.Count - 1; i >= 0; i--)
        {
            var cup = CupsInCollumn[i];
            cup.GetUp = Vector3.zero;
            // Each running getup whose LowCupId is at least i adds its offset, so only cups above
            // the changed slot are lifted or lowered.
            foreach (CupGetup cg in _cupsGetups)
            {
                if (cg.LowCupId >= i && cg.Mode != CupGetupModes.Idle)
                {
                    cup.GetUp += cg.GetUpAdd;
                }
            }
            // Bend weight is the cube of height above the bottom over the smoothed divisor,
            // clamped to 1. With a divisor of 10, a cup 5 above the bottom gets 0.125 ×
            // _collumnBend, the bottom cup 0, and cups 10 or more up the full bend. Rotation adds
            // 45° per unit of deviation.
            cup.SideDeviation = Mathf.Pow(Mathf.Clamp01(((CupsInCollumn.Count - 1) - i) / _floatCupsInCollumn), 3) * _collumnBend;
            cup.GetUp.x -= cup.SideDeviation;
            
            if (i < CupsInCollumn.Count - 1)
            {
                v += new Vector3(CupsInCollumn[i + 1].XOffset, cup.RadiusInScene, CupZOffset);
            }
            else
            {
                v += new Vector3(0.0f, cup.RadiusInScene, CupZOffset);
            }
            CupMovementInCollumn cupMov;
            // For a cup flying in, only the flight target is updated so it chases its moving slot;
            // a cup flying out keeps its fixed end, and every other cup is placed directly.
            if (CupsToInjection.TryGetValue(cup, out cupMov))
            {
                if (!cupMov.IsFromCollumn)
                {
                    cupMov.PosEnd = v + cup.GetUp;
                }
            }
            else
            {
                cup.Tr.position = v + cup.GetUp;
                cup.Tr.rotation = Quaternion.Euler(0f, 0f, cup.RotInitial + cup.SideDeviation * 45f);
                cup.UpdateLogic();
            }
        }
        // Advances every flight, including outbound cups that are no longer in the list.
        foreach (KeyValuePair<Cup, CupMovementInCollumn> cupPair in CupsToInjection)
        {
            cupPair.Value.Update();
        }
    }

    /// <summary>
    /// Disposes every cup and drops all getups, removers and flights without raising any event.
    /// </summary>
    public void Clear()
    {
        foreach (Cup cup in CupsInCollumn)
        {
            cup.Dispose();
        }
        CupsInCollumn.Clear();
        _cupsGetups.Clear();
        CupsRemovers.Clear();
        CupsToInjection.Clear();
    }

    public enum ColumnRebuildReasons
    {
        Default,    //обычное падение
        Bomb,
        BombTap,
        Freeze,
        Magnet,
        None,
        Totem,
        Pot,
        Clock,
        Reactor,
        ClockLast,
        /// <summary>
        /// Press and Timer are aliases sharing the values of BombTap and Bomb.
        /// </summary>
        Press = BombTap, Timer = Bomb,
    }

    /// <summary>
    /// Queues the inclusive range from..to; the remover registers itself and waits for UpdateLogic.
    /// </summary>
    public void RemoveCups(int from, int to, float delay, ColumnRebuildReasons crr)
    {
        new CupsRemover(this, from, to, delay, crr);
    }

    /// <summary>
    /// Looks up to r cups below i for cupType and continues from each match, turning magnet types
    /// into their Rem types. The scan goes on from the new position, so the deepest chained index
    /// is returned. With the magnet at 2 and RemNeg cups at 4 and 8, it returns 8.
    /// </summary>
    private int CheckMagnet(int i, int r, CupTypes cupType)
    {
        for (int rr = 1; rr <= r; rr++)
        {
            bool match = (i + rr > 0) && (i + rr < CupsInCollumn.Count) && CupsInCollumn[i + rr].CupOpt.CupType == cupType;
            if (match)
            {
                CupTypes pairType = (cupType == CupTypes.MagnetNeg) ? CupTypes.MagnetRemNeg :
                    (cupType == CupTypes.MagnetPos) ? CupTypes.MagnetRemPos :
                    cupType;
                i = CheckMagnet(i + rr, r, pairType);
            }
        }
        return i;
    }

    /// <summary>
    /// The first pass handles special-cup triggers, and the first trigger that fires queues one
    /// remover and returns. The run check after it only happens if no trigger fired.
    /// </summary>
    public void CheckColumn()
    {
        int removeFrom = -1, 
            removeTo = -1;
        for (int i = 0; i < CupsInCollumn.Count; i++)
        {
            var cup = CupsInCollumn[i];
            switch (cup.CupOpt.CupType)
            {
                case CupTypes.MagnetNeg:
                case CupTypes.MagnetPos:
                    removeFrom = i;

                    CupTypes pairType = (cup.CupOpt.CupType == CupTypes.MagnetNeg) ? CupTypes.MagnetRemNeg :
                    (cup.CupOpt.CupType == CupTypes.MagnetPos) ? CupTypes.MagnetRemPos :
                    cup.CupOpt.CupType;
                    removeTo = CheckMagnet(i, 6, pairType);

                    if (removeTo - removeFrom > 0)
                    {
                        // Index 0 is never removed, and the end is clamped to the last cup.
                        if (removeFrom <= 0)
                            removeFrom = 1;
                        if (removeTo >= CupsInCollumn.Count)
                            removeTo = CupsInCollumn.Count - 1;

                        new CupsRemover(this, removeFrom, removeTo, 0.3f, ColumnRebuildReasons.Magnet);
                        GameObject go = Resources.Load<GameObject>("Prefabs/CupMagnetLightBolt");
                        LightBolt lb = ((GameObject)Object.Instantiate(go, CupsInCollumn[removeFrom].Tr.position, Quaternion.identity)).GetComponent<LightBolt>();
                        
                        lb.StartPos = CupsInCollumn[removeFrom].Tr.position;
                        // Both bolt ends take the camera's z plus 2, whatever their cup depth.
                        lb.StartPos.z = Main.CamTransform.position.z + 2f;

                        lb.TargetPos = CupsInCollumn[removeTo].Tr.position;
                        lb.TargetPos.z = Main.CamTransform.position.z + 2f;

                        Main.SoundPlay(Main.Instance.audioMagnetExpl, false);
                        return;
                    }
                    break;
                case CupTypes.Pig:
                    // A pig goes once its timer reaches 0 or below; an SOS cup below, only once
                    // its timer is negative.
                    if (cup.TimerCurr > 0)
                        break;
                    removeFrom = removeTo = i;
                    new CupsRemover(this, removeFrom, removeTo, 0f, ColumnRebuildReasons.Default);
                    return;
                case CupTypes.SOS:
                    if (cup.TimerCurr >= 0)
                        break;
                    removeFrom = removeTo = i;
                    new CupsRemover(this, removeFrom, removeTo, 0f, ColumnRebuildReasons.Pot);
                    return;
                case CupTypes.Reactor:
                    if (cup.TimerCurr == -1f && cup.TimerInit == -1f)
                    {
                        // The range is the reactor ±5, clamped to 1..Count-1: a reactor at 3 in 20
                        // cups removes 1..8.
                        removeFrom = i - 5;
                        removeTo = i + 5;
                        if (removeFrom < 1)
                            removeFrom = 1;
                        if (removeTo > (CupsInCollumn.Count - 1))
                            removeTo = CupsInCollumn.Count - 1;
                        if (removeTo - removeFrom > -1)
                        {
                            new CupsRemover(this, removeFrom, removeTo, 1.1f, ColumnRebuildReasons.Reactor);
                            Main.SoundPlay(Main.Instance.audioReactorHit, false);
                            return;
                        }
                    }
                    break;
            }
        }
        
        // Starting with the Count sentinel makes the first cup open a new run; runs begin at index
        // 1.
        CupTypes CupTypeLast = CupTypes.Count;
        int iStart = -1, 
            iEnd = -1;
        for (int i = 1; i < CupsInCollumn.Count; i++)
        {
            var cup = CupsInCollumn[i];
            if (CupTypeLast != cup.CupOpt.CupType)
            {
                // iEnd - iStart > 1 means three or more equal cups: types A,A,A,B at 1..4 remove
                // 1..3 when B is reached.
                if (iEnd - iStart > 1)
                {
                    removeTo = iEnd;
                    removeFrom = iStart;
                    new CupsRemover(this, removeFrom, removeTo, 0.2f, ColumnRebuildReasons.Default);
                    return;
                }
                iStart = i;
                iEnd = i;
                CupTypeLast = cup.CupOpt.CupType;
                // A special cup resets the type to the sentinel, so it never extends a run, and
                // the next cup opens a fresh one.
                if (cup.CupOpt.IsSpecial)
                {
                    CupTypeLast = CupTypes.Count;
                }
                continue;
            }
            iEnd++;
        }
        // Catches a run that reaches the bottom of the column.
        if (iEnd - iStart > 1)
        {
            removeTo = iEnd;
            removeFrom = iStart;
            new CupsRemover(this, removeFrom, removeTo, 0.2f, ColumnRebuildReasons.Default);
            return;
        }
    }

    protected enum CupGetupModes
    {
        Idle,
        AddCups,
        RemoveCups,
        Count
    }

    /// <summary>
    /// Animates the gap made by adding or removing cups at a slot, shifting only the cups above it
    /// (LowCupId = cupId - 1). The constructor registers the getup and reads cupsAmount cups
    /// starting at cupId, so they must still be in the list at that index.
    /// </summary>
    protected class CupGetup
    {
        public delegate void CupGetUpEndMovement(CupGetup cupGetup);

        public event CupGetUpEndMovement Setted;
        public event CupGetUpEndMovement Upped;

        public int LowCupId;
        public CupGetupModes Mode;
        readonly Collumn _collumn;
        private float Timer;
        public Vector3 GetUpAdd = Vector3.zero;
        readonly Vector3 GetUpTarget = Vector3.zero;

        public CupGetup(Collumn collumn, CupGetupModes mode, int cupId, int cupsAmount = 1)
        {
            Mode = mode;
            LowCupId = cupId - 1;
            _collumn = collumn;
            collumn._cupsGetups.Add(this);
            GetUpTarget = new Vector3(0.0f, 0.0f, CupZOffset * cupsAmount);
            for (int i = cupId, k = cupId + cupsAmount; i < k; i++)
            {
                GetUpTarget.x += _collumn.CupsInCollumn[i].XOffset;
                GetUpTarget.y += _collumn.CupsInCollumn[i].RadiusInScene;
            }
            GetUpAdd.x = -GetUpTarget.x;
            GetUpAdd.y = -GetUpTarget.y;

            // Each added or removed cup shifts the column's remover ranges once.
            if (mode == CupGetupModes.AddCups)
            {
                for (int n = 0; n < cupsAmount; n++)
                {
                    CupsRemover.AddOffset(collumn, cupId);
                }
            }
            else if (mode == CupGetupModes.RemoveCups)
            {
                for (int n = 0; n < cupsAmount; n++)
                {
                    CupsRemover.RemOffset(_collumn, cupId);
                }
            }
            // Other getups whose LowCupId lies past cupId are moved by cupsAmount so they keep
            // marking the same cups.
            foreach (CupGetup cupGetup in collumn._cupsGetups)
            {
                if (cupGetup != this)
                {
                    if (cupGetup.LowCupId > cupId)
                    {
                        if (mode == CupGetupModes.AddCups)
                        {
                            cupGetup.LowCupId += cupsAmount;
                        }
                        else if (mode == CupGetupModes.RemoveCups)
                        {
                            cupGetup.LowCupId -= cupsAmount;
                        }
                    }
                }
            }
        }

        public void UpdateMov()
        {
            switch (Mode)
            {
                case CupGetupModes.Idle:
                    return;
                // On add, the offset runs from -target to 0, so the cups above first sit where
                // they were and then rise; Upped fires before Setted.
                case CupGetupModes.AddCups:
                    Timer += Time.deltaTime * ScaleCupThrow;
                    if (Timer >= 1f)
                    {
                        Timer = 1f;
                        if (Upped != null)
                        {
                            Upped(this);
                        }
                        if (Setted != null)
                        {
                            Setted(this);
                        }
                        Mode = CupGetupModes.Idle;
                    }
                    GetUpAdd.x = Mathf.Lerp(-GetUpTarget.x, 0f, Timer);
                    GetUpAdd.y = Mathfx.Sinerp(-GetUpTarget.y, 0f, Timer);
                    break;
                // On remove, the offset runs from +target to 0: after removing a cup of radius
                // 0.5, the cups above start 0.5 higher and settle in about 0.25 s. Only Setted
                // fires.
                case CupGetupModes.RemoveCups:
                    Timer += Time.deltaTime * ScaleCupDown;
                    if (Timer >= 1f)
                    {
                        Timer = 1f;
                        if (Setted != null)
                        {
                            Setted(this);
                        }
                        Mode = CupGetupModes.Idle;
                    }
                    GetUpAdd.x = Mathf.Lerp(GetUpTarget.x, 0f, Timer);
                    GetUpAdd.y = Mathfx.Coserp(GetUpTarget.y, 0f, Timer);
                    break;
            }
        }
    }

    /// <summary>
    /// Ranges are inclusive at both ends.
    /// </summary>
    public bool IsCupInRemover(int i)
    {
        foreach (CupsRemover cupRem in CupsRemovers)
        {
            if (i >= cupRem.StartRange && i <= cupRem.EndRange)
            {
                return true;
            }
        }
        return false;
    }

    public class CupsRemover
    {
        private readonly Collumn CollumnToUpdate;

        public int CupCount;
        public int StartRange = -1,
            EndRange = -1;
        public float DelayBeforeRemove;
        public ColumnRebuildReasons Reason = ColumnRebuildReasons.None;

        public CupsRemover(Collumn collumn, int start, int end, float delay, ColumnRebuildReasons reason)
        {
            CollumnToUpdate = collumn;
            CollumnToUpdate.CupsRemovers.Add(this);
            StartRange = start;
            EndRange = end;
            // The range is inclusive, so 1..3 gives 3 and from == to gives 1.
            CupCount = end - start + 1;
            Reason = reason;
            DelayBeforeRemove = delay;
        }

        /// <summary>
        /// Static and shared by all columns; it holds the reason of the remover ProceedRemoving
        /// handled last.
        /// </summary>
        public static ColumnRebuildReasons ReasonLast = ColumnRebuildReasons.None;

        /// <summary>
        /// A remover 3..5 becomes 4..6 after an insert at 2, and 3..6 with CupCount 4 after an
        /// insert at 4.
        /// </summary>
        public static void AddOffset(Collumn collumn, int index)
        {
            foreach (CupsRemover cr in collumn.CupsRemovers)
            {
                if (index <= cr.StartRange)
                {
                    cr.StartRange++;
                    cr.EndRange++;
                }
                    else if (index <= cr.EndRange)
                    {
                        cr.EndRange++;
                        cr.CupCount++;
                    }
            }
        }

        /// <summary>
        /// A removal before the start shifts the range up; one inside it shrinks the end and the
        /// count.
        /// </summary>
        public static void RemOffset(Collumn collumn, int index)
        {
            foreach (CupsRemover cr in collumn.CupsRemovers)
            {
                if (index < cr.StartRange)
                {
                    cr.StartRange--;
                    cr.EndRange--;
                }
                else if (index <= cr.EndRange)
                {
                    cr.EndRange--;
                    cr.CupCount--;
                }
            }
        }
    }

    /// <summary>
    /// Draws the spline of each active flight, given its current progress.
    /// </summary>
    public void OnDrawGizmos()
    {
        foreach (KeyValuePair<Cup, CupMovementInCollumn> cupPair in CupsToInjection)
        {
            cupPair.Value.FlightSpline.GizmoDraw(cupPair.Value.FlightTime);
        }
    }

    public class CupMovementInCollumn
    {
        public delegate void CupMovementEventHandler(CupMovementInCollumn sender);

        public event CupMovementEventHandler Ended;

        public Cup Cup;
        public QuadBez FlightSpline;
        public float FlightTime;
        public Vector3 PosStart, PosEnd;
        public Collumn CollumnToInjectction;

        public bool IsFromCollumn = false;

        public CupMovementInCollumn(Collumn collumn, Cup cup)
        {
            Cup = cup;
            CollumnToInjectction = collumn;
        }

        /// <summary>
        /// Only this column's dictionary is checked.
        /// </summary>
        public static bool CheckCupToCollumn(Collumn collumn, Cup cup)
        {
            if (collumn.CupsToInjection.ContainsKey(cup))
            {
                Debug.LogWarning("Collumn.CupMovementInCollumn : cup is already moving around collumn!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The ends are rewritten each frame so the flight follows a moving slot; progress grows at
        /// rate 6 and stops at 1.
        /// </summary>
        public virtual void Update()
        {
            FlightSpline.En = PosEnd;
            FlightSpline.St = PosStart;
            FlightSpline.Ctrl.x = PosStart.x;
            FlightSpline.Ctrl.y = PosEnd.y;
            FlightSpline.Ctrl.z = PosEnd.z;
            FlightTime += Time.deltaTime * ScaleCupThrow;
            if (FlightTime > 1f)
            {
                FlightTime = 1f;
            }
            Cup.Tr.position = FlightSpline.Interp(FlightTime);
        }

        public void End()
        {
            if (Ended != null)
                Ended(this);
        }
    }
}
