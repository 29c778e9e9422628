/*
 * Shared base for the character cups. Awake binds the character sprite, optional model, plate and
 * audio source. Start and OnEnable sync the plate with Config.GamePlateCurrent, and Start then
 * puts the character into Idle. Subclasses override the empty Idle, Fear, Enjoy, Shock and Win
 * reactions. ReplaceHippo swaps the current character cup for the next character's prefab and
 * announces the swap through CupCharChanged.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class CupChar : Cup
{
    private Plate _plate;

    protected const float Fps = 16.0f;

    public Material[]     MatAnims        = new Material[4];
    public AudioClip[]    AudioClipIdle   = new AudioClip[3];
    public AudioClip[]    AudioClipFear   = new AudioClip[3];
    public AudioClip[]    AudioClipEnjoy  = new AudioClip[4];
    public AudioClip[]    AudioClipShock  = new AudioClip[3];
    public AudioClip[]    AudioClipWin    = new AudioClip[4];
    protected byte        _idleMode;
    protected AudioSource _audio;
    protected Sprite      _sprHippo;
    protected int         _animNum        = -1;
    private Transform     _model;
    
    public delegate void CupCharChangedEventHandler(CupChar cupChar);
    public static event CupCharChangedEventHandler CupCharChanged;

    public enum Chars
    {
        Hippo,
        Foxxy,
        Count
    }

    public Sprite SprHippo { get { return _sprHippo; } }
    public Plate  Plate    { get { return _plate;    } }
    
    /// <summary>
    /// This only runs with the "full" tag, and only when the cup still uses the Hippo option or has
    /// none. GameCharCurrent wraps at Chars.Count: Foxxy (1) becomes 2, then 0, so the prefab
    /// becomes CupCharHippo. Listeners are told only if ChangeCup succeeds.
    /// </summary>
    public static void ReplaceHippo(CupChar hippo)
    {
        if(!Config.Tags.Contains("full")) { return; }
        Levels.CupOption hippoOpt = Levels.CupOption.ReturnCupOptionByCupType(CupTypes.Hippo, true);
        if(hippo.CupOpt == hippoOpt || hippo.CupOpt == null)
        {
            Config.GameCharCurrent++;
            if(Config.GameCharCurrent >= (int)Chars.Count) { Config.GameCharCurrent = 0; }
            hippoOpt.PrefabName = GetCharPrefabName();
            Cup cup = hippo;
            cup.CupOpt = null;
            if(Cup.ChangeCup(ref cup, hippoOpt))
            {
                hippo = (CupChar) cup;
                if(CupCharChanged != null) { CupCharChanged(hippo); }
            }
        }
    }
    
    public static string GetCharPrefabName()
    {
        // The enum value's name is appended, giving CupCharHippo or CupCharFoxxy.
        return "CupChar" + (Chars)Config.GameCharCurrent;
    }
    
    protected override void Awake()
    {
        base.Awake();
        _sprHippo = Tr.FindChild("Hippo").GetComponent<Sprite>();
        _model = Tr.FindChild("Model");
        // When a Model child exists, the Hippo sprite is hidden.
        if(_sprHippo != null && _model != null)
        { 
            _sprHippo.Go.SetActive(false);
        }
        Sprite sprPlate = Tr.FindChild("Plate").GetComponent<Sprite>();
        _plate = sprPlate.GetComponent<Plate>();
        _audio = this.audio;
        _audio.volume = Config.AudioSoundVelocity;
    }
    protected override void Start()
    {
        base.Start();
        _plate.I = Config.GamePlateCurrent;
        _plate.Reinit();
        Idle();
    }
    public virtual void Idle() { }
    public virtual void Fear(byte m = 0) { }
    public virtual void Enjoy(byte m = 0) { }
    public virtual void Shock(byte m = 0, bool force = false) { }
    public virtual void Win(byte m = 0) { }
    
    /// <summary>
    /// This re-applies the plate from Config each time the object is enabled again.
    /// </summary>
    private void OnEnable()
    {
        if(_plate != null)
        {
            _plate.I = Config.GamePlateCurrent;
            _plate.Reinit();
        }
    }
}
