/*
 * Totem cup that alternates between two phases. The active phase lasts 3 seconds, with the eyes
 * shown, both particle emitters on and a sound. The quiet phase lasts 1.5 seconds. Pressing it
 * while active stops the cycle, runs DoWork and removes the totem from its column; pressing while
 * quiet falls back to the base Press.
 */
using UnityEngine;

/// <summary>
/// Стакан-тотем
/// </summary>
public class CupTotem : Cup
{
    private Sprite _sprEye;
    private ParticleEmitter _peL;
    private ParticleEmitter _peR;
    
    protected override void Awake()
    {
        base.Awake();
        _sprEye = Tr.FindChild("Eyes").GetComponent<Sprite>();
        _peL = Tr.FindChild("L").particleEmitter;
        _peR = Tr.FindChild("R").particleEmitter;
        _peL.emit = false;
        _peR.emit = false;
    }
    protected override void BuildByCupOption() { }
    protected override void Start() { base.Start();
    }
    protected override void Update() 
    {
        if(_state == State.Work)
        {
            // TimerCurr -1 marks the cycle as stopped by Press. The phase is read from TimerInit:
            // above 2 means active, so 1.5 switches to 3.0 and back.
            if(TimerCurr > -1)
            {
                TimerCurr -= Time.deltaTime;
                if(TimerCurr <= 0)
                {
                    TimerInit = TimerInit > 2 ? 1.5f : 3.0f;
                    TimerCurr = TimerInit;
                    if(TimerInit > 2)
                    {
                        Main.SoundPlay(Main.Instance.audioTotemActive, false);
                    }
                    _sprEye.Go.SetActive(TimerInit > 2);
                    _peL.emit = TimerInit > 2;
                    _peR.emit = TimerInit > 2;
                }
            }
        }
    }
    public override void Initiate(bool fastInit = false)
    {
        base.Initiate(fastInit);
        if(_state == State.Work)
        {
            _sprEye.Go.SetActive(false);
            _peL.emit = false;
            _peR.emit = false;
        }
    }
    override protected bool Press()
    {
        if(_state == State.Work && TimerInit > 2.0f)
        {
            TimerCurr = -1;
            _sprEye.Go.SetActive(false);
            _peL.emit = false;
            _peR.emit = false;
            // The index is taken before DoWork and used afterwards to remove this cup.
            int cupPos = Col.CupsInCollumn.IndexOf(this);
            DoWork();
            Col.RemoveCups(cupPos, cupPos, 0.0f, Collumn.ColumnRebuildReasons.Totem);
            return true;
        }
        else
        {
            return base.Press();
        }
    }
}
