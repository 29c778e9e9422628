/*
 * Bomb cup that finds its Wick gauge in Awake and pushes every TimerFX assignment into that gauge.
 * Building, Update and Initiate add nothing beyond the base.
 */
using UnityEngine;

/// <summary>
/// Стаканчик-бомба
/// </summary>
public class CupBomb : Cup
{
    private Gauge _wick;
    private float _timerFx = -1;
    
    protected override void Awake()
    {
        base.Awake();
        _wick = Tr.FindChild("Wick").GetComponent<Gauge>();
    }
    /// <summary>
    /// This override is empty, so the base build is skipped.
    /// </summary>
    protected override void BuildByCupOption() { }
    protected override void Start() { base.Start(); }
    protected override void Update() 
    {
        if (_state == State.Work)
        {
            
        }
    }
    public override void Initiate(bool fastInit = false)
    {
        base.Initiate(fastInit);
        if (_state == State.Work)
        {
        }
    }

    public float TimerFX
    {
        set
        {
            _timerFx = value;
            _wick.Value = _timerFx;
        }
    }
}
