/*
 * Clock cup that counts down and clears neighbouring cups in its column. Awake starts the timer at
 * four periods of TimerInit, and BuildByCupOption only places the hand on a random side. While in
 * State.Work, Update acts each time the rounded-up timer drops by a whole second.
 */
using System;
using UnityEngine;

/// <summary>
/// Стаканчик-часы
/// </summary>
public class CupClock : Cup
{
    protected override void Awake()
    {
        base.Awake();
        SprHand = Tr.FindChild("Hand").GetComponent<Sprite>();
        TimerInit = 2.0f;
        TimerCurr = TimerInit * 4;
    }
    protected override void BuildByCupOption()
    {
        HandleSide = UnityEngine.Random.Range(1, 3); // 1 - Right, 2 - Left
        SprHand.Mats[0].SetTextureScale("_MainTex", new Vector2((CupHandleSides)HandleSide == CupHandleSides.right ? 1.0f : -1.0f, 1.0f));
        SprHand.Mats[0].SetTextureOffset("_MainTex", (CupHandleSides)HandleSide == CupHandleSides.right ? Vector2.zero : Vector2.right);
        SprHand.Trn.Translate(new Vector3((CupHandleSides)HandleSide == CupHandleSides.right ? -0.5f : 0.5f, 0.0f, 0.0f));
    }
    
    protected override void Start() { base.Start(); }
    protected override void Update() 
    {
        if (_state == State.Work)
        {
            if (TimerCurr > 0)
            {
                int intOld = Mathf.CeilToInt(TimerCurr);
                TimerCurr -= Time.deltaTime;
                int intNew = Mathf.CeilToInt(TimerCurr);
                if (intOld > intNew)
                {                    
                    // With TimerInit 2 and TimerCurr 8, the drops to 7, 5, 3 and 1 play the tick
                    // sound. The drops to 6, 4 and 2 remove the cups at the neighbouring indexes.
                    // Reaching 0 removes the range around the clock with reason ClockLast. DoWork
                    // follows each removal.
                    if (intNew % TimerInit == 0)
                    {
                        int cupPos = Col.CupsInCollumn.IndexOf(this);
                        int pos1 = cupPos - 1;
                        int pos2 = cupPos + 1;
                        if (intNew > 0)
                        {
                            // Index 0 is never removed: pos1 must be above 0 here and is raised to
                            // 1 in the final step.
                            if (pos1 > 0)
                            {
                                Col.RemoveCups(pos1, pos1, 0.0f, Collumn.ColumnRebuildReasons.Clock);
                            }
                            if (pos2 < Col.CupsInCollumn.Count)
                            {
                                Col.RemoveCups(pos2, pos2, 0.0f, Collumn.ColumnRebuildReasons.Clock);
                            }
                        }
                        else
                        {
                            if (pos1 < 1)   { pos1 = 1; }
                            if (pos2 > Col.CupsInCollumn.Count-1) { pos2 = Col.CupsInCollumn.Count - 1; }
                            Col.RemoveCups(pos1, pos2, 0.0f, Collumn.ColumnRebuildReasons.ClockLast);
                        }
                        
                        DoWork();
                    }
                    else
                    {
                        Main.SoundPlay(Main.Instance.audioClockExpl, false);
                    }

                    // Every whole-second step, whether a tick or a removal, also adds the base
                    // sprite's JumpToFrame animation.
                    SprBase.AnimAdd(0, Sprite.AnimModes.JumpToFrame, 0, 1);
                }
            }
        }
    }
    protected override void FixedUpdate() { base.FixedUpdate(); }
    public override void Initiate(bool fastInit = false)
    {
        base.Initiate(fastInit);
    }
}
