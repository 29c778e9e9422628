/*
 * Drives one cup game object through its life: static selection picks a level cup option,
 * CreateCup instantiates its prefab, and the cup then moves from Create (Awake) to Waiting
 * (PostAwake), to Work (Initiate), and finally to Explode (Explode or Dispose). Each cup keeps a
 * list of Influence components that are loaded by name from prefabs and filtered by name.
 * Influences get the first say on presses, and they are torn down with the cup. Static events
 * shared by every cup let outside code join in on update, press, initiation, work and deletion.
 * ChangeCup swaps a live cup for a new option in place, keeping its transform, its column slot and
 * its inheritable influences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Cup : MonoBehaviour
{
    /// <summary>
    /// ChangeCup copies this onto the replacement cup; nothing else in this class reads it.
    /// </summary>
    public Vector3 GetUp = Vector3.zero;

    public Sprite SprBase;
    public Sprite SprHand;
    public Sprite SprFxDe;
    public Sprite SprExpl;

    /// <summary>
    /// Go and Tr are cached in Awake, which runs inside Instantiate, so the RotInitial and
    /// RadiusMul setters can use Tr right after creation.
    /// </summary>
    public GameObject Go;
    public new Transform Tr;

    /// <summary>
    /// Both radii are rescaled by the RadiusMul setter; for example, a multiplier of 2 gives 0.8
    /// visual and 0.95 in scene.
    /// </summary>
    public float RadiusVisual = _radiusCupOnSpriteVisual;
    public float RadiusInScene = _radiusCupOnSpriteScene;

    public const float ZSPRITES = -.0001f;
    public const float ZINFLUENCES = -.001f;
    public const float ZSPRITEEXPLOSION = -.03f;

    private const float _radiusCupOnSpriteScene = .475f;
    private const float _radiusCupOnSpriteVisual = .4f;

    /// <summary>
    /// Awake sets Create, PostAwake sets Waiting, Initiate moves Waiting to Work, and Explode or
    /// Dispose set Explode, which makes later calls to either one do nothing.
    /// </summary>
    protected enum State
    {
        None,
        Create,
        Explode,
        Timed,
        Waiting,
        Work,
        Count
    } protected State _state;

    public static int LeftTurnedCount;
    public static int RightTurnedCount;

    private Button _btn;

    /// <summary>
    /// CreateCup assigns this before BuildByCupOption and PostAwake; PostAwake reads
    /// CupOpt.RadiusMul, so it must be set by then.
    /// </summary>
    public Levels.CupOption CupOpt;
    public int HandleSide;

    public AudioClip AudioInit;
    public AudioClip AudioThrow;

    /// <summary>
    /// The setter converts degrees to radians (0.017453292 is pi/180), so XOffset equals -sin of
    /// the angle: 0 degrees gives 0 and 90 degrees gives -1. It then rotates the transform about Z.
    /// </summary>
    public float RotInitial
    {
        get { return _rotInitial; }
        set
        {
            _rotInitial = value;
            XOffset = -Mathf.Cos(0.017453292f * value - Mathf.PI / 2);
            Tr.rotation = Quaternion.Euler(0f, 0f, value);
        }
    } private float _rotInitial;
    
    public float SideDeviation;
    public float TimerInit;
    public float TimerCurr;
    
    public Collumn Col;
    public float XOffset;

    /// <summary>
    /// InfluenceAdd fills this list and sets each entry's CupInfluenced back-reference. Explode and
    /// Dispose destroy the entries' objects and clear the list.
    /// </summary>
    public readonly List<Influence> Influences = new List<Influence>();
    /// <summary>
    /// Matching is by substring, so an entry "Freeze" would block both "InfluenceFreeze" and
    /// "InfluenceApplyfierCupFreeze".
    /// </summary>
    public string[] InfluencesNotAllowed = new string[0];

    public delegate void CupEventHandler(Cup cup);
    public delegate void CupUpdateEventHandler(Cup cup);
    public delegate void CupInitiateEventHandler(Cup cup, bool fastInit);
    public delegate void CupWorkEventHandler(Cup cup);
    public delegate Levels.CupOption CupGetTypeEventHandler(int mode);
    public delegate bool CupPressEventHandler(Cup cup);

    /// <summary>
    /// GetNewCupType asks this only after the level's list has been reinitialised. With several
    /// subscribers, only the last one's return value counts.
    /// </summary>
    public static event CupGetTypeEventHandler GetOption;
    /// <summary>
    /// When set to a magnet type, GetNewCupType returns the opposite magnet option if the level
    /// offers one. Nothing in this class resets it.
    /// </summary>
    public static CupTypes CheckPairThrow = CupTypes.None;
    /// <summary>
    /// A soft filter for GetNewCupType. CreateCup clears it after choosing, so entries affect a
    /// single creation.
    /// </summary>
    public static readonly List<CupTypes> CupTypesNotAllow = new List<CupTypes>();

    public static event CupUpdateEventHandler UpdateCup;
    public static event CupUpdateEventHandler UpdateCupLogic;
    public static event CupInitiateEventHandler InitiateCup;
    /// <summary>
    /// PressCup returns a bool; with several subscribers, Press sees only the last handler's
    /// result.
    /// </summary>
    public static event CupPressEventHandler PressCup;
    public static event CupWorkEventHandler WorkCup;
    public static event CupEventHandler CupDelete;

    public OnScreenSideGameObject OnScreenSideGameGui;

    /// <summary>
    /// The setter does nothing when the value is unchanged. For example, 1.5 gives a visual radius
    /// of 0.6, a scene radius of 0.7125, and an X/Y scale of 1.5 with Z kept at 1.
    /// </summary>
    public float RadiusMul
    {
        get
        {
            return _radiusMul;
        }
        set
        {
            if (_radiusMul != value)
            {
                _radiusMul = value;
                RadiusVisual = _radiusCupOnSpriteVisual * _radiusMul;
                RadiusInScene = _radiusCupOnSpriteScene * _radiusMul;
                Tr.localScale = new Vector3(_radiusMul, _radiusMul, 1f);
            }
        }
    } private float _radiusMul = 1f;

    /// <summary>
    /// Returns the first entry in list order that is T or derives from T, or null if there is none.
    /// </summary>
    public T InfluenceGet<T>() where T : Influence
    {
        foreach (var infl in Influences)
        {
            var n = infl as T;
            if (n != null)
                return n;
        }
        return default(T);
    }

    /// <summary>
    /// Compares GameObject names. InfluenceAdd&lt;T&gt; sets these to the resource name, while
    /// influences found in Awake keep their prefab child names.
    /// </summary>
    public Influence InfluenceGet(string name)
    {
        foreach (var infl in Influences)
            if (infl.name == name)
                return infl;
        return null;
    }

    /// <summary>
    /// Duplicates are not checked and Init is not called here. Tutorial is told only when the cup
    /// is already in Work, because Initiate reports every influence present at that point itself.
    /// </summary>
    public void InfluenceAdd(Influence infl)
    {
        Influences.Add(infl);
        infl.CupInfluenced = this;
        if (_state == State.Work)
        {
            Tutorial.NewCup(Tr, infl.name);
        }
    }

    public Influence InfluenceAdd(string nameOfInfluence)
    {
        return InfluenceAdd<Influence>(nameOfInfluence);
    }

    /// <summary>
    /// The type's short name is used as the resource name, so the prefab must be named after the
    /// class.
    /// </summary>
    public Influence InfluenceAdd(Type typeOfInfluence)
    {
        return InfluenceAdd<Influence>(typeOfInfluence.Name);
    }

    /// <summary>
    /// Steps: reject on a name filter hit, load the prefab, instantiate it, and look for a T
    /// component. If T is absent, the fresh instance is destroyed and null is returned.
    /// </summary>
    public T InfluenceAdd<T>(string nameOfInfluence) where T : Influence
    {
        foreach (var name in InfluencesNotAllowed)
            if (nameOfInfluence.Contains(name))
                return default(T);

        var prefabResource = ResourceManager.LoadResource<GameObject>(nameOfInfluence);
        if (prefabResource == null)
        {
            Debug.LogWarning("Prefab of influence " + nameOfInfluence + " not exist");
            return default(T);
        }

        var goInfluence = (GameObject)Instantiate(prefabResource);
        var influence = goInfluence.GetComponent<T>();
        if (influence != null)
        {
            goInfluence.name = nameOfInfluence;
            InfluenceAdd(influence);
            return influence;
        }
        Destroy(goInfluence);
        Debug.LogWarning("Prefab with name " + name + " does not contains " + typeof(T).Name);
        return default(T);
    }

    /// <summary>
    /// Only the first match is removed from the list; its object is not destroyed and its
    /// CupInfluenced is not reset.
    /// </summary>
    public void InfluenceRemove<T>() where T : Influence
    {
        var influence = InfluenceGet<T>();
        if (influence != null)
            Influences.Remove(influence);
    }

    public void InfluenceRemove(Influence infl)
    {
        Influences.Remove(infl);
    }

    /// <summary>
    /// Works as get-or-create by name. An existing influence is returned unchanged, without its
    /// parent or timer being updated. A new one gets its parent and timer set before Init. The
    /// result is null when the name is filtered out or the prefab is missing.
    /// </summary>
    public Influence InfluenceEffect(string name, Influence parentInfluence = null, float timer = 0f)
    {
        var influence = InfluenceGet(name);
        if (influence == null)
        {
            influence = InfluenceAdd(name);
            if (influence != null)
            {
                influence.ParentInfluence = parentInfluence;
                influence.TimerCurr = timer;
                influence.Init();
            }
        }
        return influence;
    }

    /// <summary>
    /// Same as the name-keyed version, but looks up by type and loads the prefab named after T.
    /// </summary>
    public T InfluenceEffect<T>(Influence parentInfluence, float timer = 0f) where T : Influence
    {
        var influence = InfluenceGet<T>();
        if (influence == null)
        {
            influence = InfluenceAdd<T>(typeof(T).Name);
            if (influence != null)
            {
                influence.ParentInfluence = parentInfluence;
                influence.TimerCurr = timer;
                influence.Init();
            }
        }
        return influence;
    }

    /// <summary>
    /// Calls Press on every influence rather than stopping at the first true, so each influence
    /// reacts to the same tap. Destroyed entries compare equal to null in Unity and are skipped.
    /// </summary>
    protected bool InfluencesOnPress()
    {
        var res = false;
        for (var i = 0; i < Influences.Count; i++)
        {
            var infl = Influences[i];
            if (infl != null)
                if (infl.Press())
                    res = true;
        }
        return res;
    }

    /// <summary>
    /// Runs during Instantiate, before CreateCup sets CupOpt, so it must not read CupOpt.
    /// GetComponentsInChildren also returns influences on this object itself.
    /// </summary>
    protected virtual void Awake()
    {
        _state = State.Create;
        
        Go = gameObject;
        Tr = Go.transform;

        var trSprite = Tr.FindChild("Base");
        if (trSprite != null)
        {
            SprBase = trSprite.GetComponent<Sprite>();
        }

        var trSpriteExpl = Tr.FindChild("Expl");
        if (trSpriteExpl != null)
        {
            SprExpl = trSpriteExpl.GetComponent<Sprite>();
        }

        var influences = GetComponentsInChildren<Influence>();
        foreach (var infl in influences)
            InfluenceAdd(infl);

        _btn = Go.GetComponent<Button>();
        if (_btn != null)
        {
            // The handler drops Press's return value; it only triggers the press logic.
            _btn.OnPress += sender => Press();
        }
    }

    protected virtual void Start()
    {
    }

    protected virtual void BuildByCupOption()
    {
    }

    /// <summary>
    /// Hides the explosion sprite until Explode shows it, and moves the cup to Waiting, the only
    /// state from which Initiate proceeds.
    /// </summary>
    protected virtual void PostAwake()
    {
        if (SprExpl != null)
        {
            SprExpl.Rndr.enabled = false;
        }
        RadiusMul = CupOpt.RadiusMul;
        if (_state != State.Waiting)
        {
            _state = State.Waiting;
        }
    }

    /// <summary>
    /// The Tutorial reports and the frozen check run before the influences are destroyed and the
    /// list is cleared, because both read that list.
    /// </summary>
    public void Explode()
    {
        if (_state == State.Explode)
            return;
        _state = State.Explode;

        if (CupDelete != null)
            CupDelete(this);

        Tutorial.CupDel(Tr, (CupOpt != null) ? CupOpt.CupType.ToString() : name);
        foreach (var infl in Influences)
            Tutorial.CupDel(Tr, infl.name);

        var frozen = InfluenceGet<InfluenceFreeze>() != null;
        foreach (var influence in Influences)
        {
            if (influence != null)
            {
                if (influence.Go != null)
                {
                    Destroy(influence.Go);
                }
            }
        }
        Influences.Clear();

        if (OnScreenSideGameGui != null)
            OnScreenSideGameGui.DetachObject(this);

        // When an explosion sprite exists, the other sprites are removed and the cup object is
        // destroyed after the explosion animation ends. Otherwise the object is destroyed at once.
        if (SprExpl != null)
        {
            if (SprBase != null)
            {
                Destroy(SprBase.Go);
                SprBase = null;
            }
            if (SprHand != null)
            {
                Destroy(SprHand.Go);
                SprHand = null;
            }
            if (SprFxDe != null)
            {
                Destroy(SprFxDe.Go);
                SprFxDe = null;
            }

            SprExpl.Rndr.enabled = true;
            // CupTypeInt values below 8 get one of the first three generic explosion materials,
            // tinted by the current world's colour for that type. Higher values use the material
            // at their own type index.
            var effectState = CupOpt != null && CupOpt.CupTypeInt < 8;

            Material materialExplosion;
            // A material already set on the explosion sprite takes priority; in that case no
            // material is instantiated and no tint is applied.
            if (SprExpl.Mats.Length > 0)
            {
                materialExplosion = SprExpl.Rndr.sharedMaterials[0];
            }
            else
            {
                if (frozen)
                {
                    materialExplosion = ResourceManager.MatCupsExpl[(int)CupTypes.Freeze];
                }
                else if (effectState)
                {
                    materialExplosion = ResourceManager.MatCupsExpl[UnityEngine.Random.Range(0, 3)]; // Default Explosion
                }
                else
                {
                    materialExplosion = ResourceManager.MatCupsExpl[CupOpt.CupTypeInt]; // By Cup Type
                }

                if (materialExplosion != null)
                {
                    SprExpl.MatInstantiate(materialExplosion, 0);
                    if (effectState)
                    {
                        SprExpl.clrs[0] = Levels.WorldCurrent.ExplColor[CupOpt.CupTypeInt];
                        SprExpl.MatColorUpdate(0);
                    }
                }
            }

            if (materialExplosion != null)
            {
                // The duration 2f / 4 is half a second; the last argument switches on whether the
                // texture tiling width is below 0.2.
                SprExpl.AnimAdd(0, Sprite.AnimModes.Single, 2f / 4, materialExplosion.mainTextureScale.x < 0.2f ? -2 : -1)
                    .OnEnded += a => Destroy(Go);
            }
            else
            {
                Destroy(Go);
            }
        }
        else
        {
            Destroy(Go);
        }

        if (CupOpt != null)
        {
            // Runs even when destruction is deferred to the end of the animation, so the statistic
            // counts the explosion as soon as it starts.
            Config.StatTotalSpecialCupsDestroyedByType[CupOpt.CupTypeInt]++;
        }
    }

    /// <summary>
    /// Uses the same guard and teardown as Explode, but without Tutorial reports, explosion
    /// animation or statistics; the object is destroyed immediately.
    /// </summary>
    public void Dispose()
    {
        if (_state == State.Explode)
            return;
        _state = State.Explode;

        if (CupDelete != null)
            CupDelete(this);

        foreach (var influence in Influences)
        {
            if (influence != null)
            {
                if (influence.Go != null)
                {
                    Destroy(influence.Go);
                }
            }
        }
        Influences.Clear();

        if (SprBase != null)
        {
            Destroy(SprBase.Go);
            SprBase = null;
        }
        if (SprHand != null)
        {
            Destroy(SprHand.Go);
            SprHand = null;
        }
        if (SprFxDe != null)
        {
            Destroy(SprFxDe.Go);
            SprFxDe = null;
        }

        Destroy(Go);

        if (OnScreenSideGameGui != null)
            OnScreenSideGameGui.DetachObject(this);
    }

    /// <summary>
    /// Presses count only in Work. Both the influences and the PressCup event are always evaluated,
    /// influences first, and the tap is reported to Tutorial only if at least one responded.
    /// </summary>
    protected virtual bool Press()
    {
        if (_state == State.Work)
        {
            var influenced = false;
            if (InfluencesOnPress()) influenced = true;
            if (PressCup != null && PressCup(this)) influenced = true;

            if (influenced)
            {
                Tutorial.CupTap(Tr, (CupOpt != null) ? CupOpt.CupType.ToString() : name);
                foreach (var infl in Influences)
                    Tutorial.CupTap(Tr, infl.name);
            }

            return influenced;
        }
        return false;
    }

    /// <summary>
    /// A per-cup AudioThrow overrides the type-based sound. Without it, CupOpt must be non-null for
    /// the switch.
    /// </summary>
    public void LaunchCup()
    {
        if (AudioThrow != null)
        {
            Main.SoundPlay(AudioThrow);
        }
        else
        {
            switch (CupOpt.CupType)
            {
                default:
                    Main.SoundPlay(ResourceManager.AudioCupFly);
                    break;

                case CupTypes.Freeze:
                    Main.SoundPlay(Main.Instance.audioFreezeFly);
                    break;

                case CupTypes.MagnetNeg:
                case CupTypes.MagnetPos:
                    Main.SoundPlay(Main.Instance.audioMagnetFly);
                    break;

                case CupTypes.Question:
                    Main.SoundPlay(Main.Instance.audioChamelionFly);
                    break;

                case CupTypes.SOS:
                    Main.SoundPlay(Main.Instance.audioSOSFly);
                    break;

                case CupTypes.Reactor:
                    Main.SoundPlay(Main.Instance.audioReactorFly);
                    break;
            }
        }
    }

    /// <summary>
    /// Acts only from Waiting, so a second call does nothing. ChangeCup passes fastInit true, which
    /// skips the intro animation and all hit sounds but still initialises the influences and raises
    /// InitiateCup.
    /// </summary>
    public virtual void Initiate(bool fastInit = false)
    {
        if (_state == State.Waiting)
        {
            _state = State.Work;
            if (!Go.activeSelf)
                Go.SetActive(true);

            Tutorial.NewCup(Tr, (CupOpt != null) ? CupOpt.CupType.ToString() : name);
            foreach (var infl in Influences)
                Tutorial.NewCup(Tr, infl.name);

            if (!fastInit)
                if (SprBase != null && SprBase.Mats.Length == 3 && SprBase.Anims.Count == 0)
                {
                    SprBase.MatInstantiate(ResourceManager.MatCupsFxOL[5], 0);
                    SprBase.MatInstantiate(ResourceManager.MatCupsFxOL[6], 2);
                    SprBase.AnimAdd(0, Sprite.AnimModes.Single, 0.5f, -2);
                    SprBase.AnimAdd(2, Sprite.AnimModes.Single, 0.5f, -2).OnEnded +=
                        a =>
                        {
                            SprBase.MatInstantiate(ResourceManager.MatCupsFxOL[0], 0);
                            SprBase.MatInstantiate(ResourceManager.MatCupsFxOL[0], 2);
                        };
                }

            if (AudioInit != null)
            {
                if (!fastInit) Main.AudioThrowPlayer.Play(AudioInit);
            }
            else switch (CupOpt.CupType)
            {
                default:
                    break;

                case CupTypes.Base1:
                case CupTypes.Base2:
                case CupTypes.Base3:
                case CupTypes.Base4:
                case CupTypes.Base5:
                case CupTypes.Base6:
                case CupTypes.Base7:
                case CupTypes.Base8:
                    if (!fastInit) Main.AudioThrowPlayer.Play(ResourceManager.AudioCupHit);
                    break;

                case CupTypes.Freeze:
                    if (!fastInit) Main.SoundPlay(Main.Instance.audioFreezeHit);
                    break;
            }

            // Every influence present, including ones added earlier by CreateCup, is initialised
            // here, before subscribers to InitiateCup run.
            foreach (var infl in Influences)
                if (infl != null)
                    infl.Init();

            if (InitiateCup != null)
                InitiateCup(this, fastInit);
        }
    }

    public virtual void DoWork()
    {
        if (WorkCup != null)
            WorkCup(this);
    }

    protected virtual void Update()
    {
        if (UpdateCup != null)
            UpdateCup(this);
    }

    /// <summary>
    /// In Waiting or Work, an idle three-material base sprite has a 0.2 in 100 chance per physics
    /// step, about 1 in 500, to play a glint on material 2.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        switch (_state)
        {
            case State.Create:
                break;

            case State.Timed:
                break;

            case State.Explode:
                break;

            case State.Waiting:
            case State.Work:
                {
                    if (CupOpt != null)
                    {
                        if (SprBase != null && SprBase.Mats.Length == 3 && SprBase.Anims.Count == 0 &&
                            UnityEngine.Random.Range(0.0f, 100.0f) < .2f)
                        {
                            SprBase.MatInstantiate(ResourceManager.MatCupsFxOL[7], 2);
                            if (SprBase.Mats.Length > 2)
                                SprBase.AnimAdd(2, Sprite.AnimModes.Single, 0.6f, -2).OnEnded +=
                                    a =>
                                    {
                                        // SprBase is checked again because Explode or Dispose may
                                        // have cleared it before the animation ended.
                                        if (SprBase != null) SprBase.MatInstantiate(ResourceManager.MatCupsFxOL[0], 2);
                                    };
                        }
                    }
                }
                break;
        }
    }

    public void UpdateLogic()
    {
        if (UpdateCupLogic != null)
            UpdateCupLogic(this);
    }

    /// <summary>
    /// The order of checks is: magnet pairing, then the level's per-mode pick, then a reinitialised
    /// list, then the GetOption event, then a uniform random pick from what the filters leave.
    /// </summary>
    public static Levels.CupOption GetNewCupType(int mode, List<CupTypes> ignoredTypes = null)
    {
        Levels.CupOption cup = null;
        if (CheckPairThrow != CupTypes.None)
        {
            switch (CheckPairThrow)
            {
                case CupTypes.MagnetNeg:
                    CupTypes cupType = CupTypes.MagnetPos;
                    {
                        foreach (var item in Levels.LevelCurrent.CurrentCupsForCreate)
                        {
                            if (item.CupType == cupType)
                            {
                                return item;
                            }
                        }
                    }
                    break;
                case CupTypes.MagnetPos:
                    cupType = CupTypes.MagnetNeg;
                    {
                        foreach (var item in Levels.LevelCurrent.CurrentCupsForCreate)
                        {
                            if (item.CupType == cupType)
                            {
                                return item;
                            }
                        }
                    }
                    break;
            }
        }

        // Like the magnet branch above, this result is returned without applying ignoredTypes or
        // CupTypesNotAllow.
        cup = Levels.LevelCurrent.GetCupFromListForMode(mode);
        if (cup != null)
            return cup;

        Levels.LevelCurrent.ReinitializeAvailibleCups(0, 0, mode);
        if (Levels.LevelCurrent.CurrentCupsForCreate.Count == 0)
            return null;

        if (GetOption != null)
        {
            cup = GetOption(mode);
            if (cup != null)
            {
                // An event result whose type is in ignoredTypes is dropped, and selection falls
                // through to the random pick.
                if (ignoredTypes == null || (ignoredTypes != null && !ignoredTypes.Contains(cup.CupType)))
                {
                    return cup;
                }
            }
        }

        List<Levels.CupOption> acceptableCups;
        if (ignoredTypes == null)
            acceptableCups = Levels.LevelCurrent.CurrentCupsForCreate;
        else
        {
            acceptableCups = new List<Levels.CupOption>();
            foreach (var curResource in Levels.LevelCurrent.CurrentCupsForCreate)
                if (!ignoredTypes.Contains(curResource.CupType))
                    acceptableCups.Add(curResource);
        }

        if (acceptableCups.Count == 0)
        {
            Debug.LogWarning("No allowed cups. mode = " + mode);
            return null;
        }

        // A soft filter: if it would remove every option, the unfiltered list is kept. For
        // example, with [Base1, MagnetPos] and {Base1} the pick is MagnetPos; with {Base1,
        // MagnetPos} both stay.
        if (CupTypesNotAllow.Count > 0)
        {
            var newAcceptableCups = new List<Levels.CupOption>();
            foreach (var acceptableCup in acceptableCups)
            {
                if (!CupTypesNotAllow.Contains(acceptableCup.CupType))
                {
                    newAcceptableCups.Add(acceptableCup);
                }
            }
            if (newAcceptableCups.Count > 0)
            {
                acceptableCups = newAcceptableCups;
            }
        }

        // The int overload of Random.Range excludes its upper bound, so every index is valid.
        var randIndex = UnityEngine.Random.Range(0, acceptableCups.Count);
        return acceptableCups[randIndex];
    }

    /// <summary>
    /// Replaces the caller's cup through ref. Explode destroys the old object, so its position,
    /// parent, rotation, column slot and inheritable influence names are captured first.
    /// </summary>
    public static bool ChangeCup(ref Cup cup, Levels.CupOption cupOpt)
    {
        if (cupOpt == null)
        {
            Debug.LogWarning("No option to change cup");
            return false;
        }

        if (cupOpt == cup.CupOpt)
        {
            Debug.LogWarning("Must be other new option");
            return false;
        }

        if (cup._state == State.Explode)
            return false;

        var cupGetUp = cup.GetUp;
        var cupPos = cup.Tr.position;
        var cupPar = cup.Tr.parent;
        var cupRotInitial = cup.RotInitial;
        var cupSideDev = cup.SideDeviation;
        var cupCol = cup.Col;
        var indInCol = -1;

        if (cupCol != null)
            indInCol = cupCol.CupsInCollumn.IndexOf(cup);

        var newInfluences = new List<string>();
        foreach (var infl in cup.Influences)
        {
            if (infl.IsInheritable)
            {
                newInfluences.Add(infl.name);
            }
        }

        // If CreateCup then fails, the old cup is already gone and the caller's reference is left
        // null.
        cup.Explode();
        cup = null;
        cup = CreateCup(cupOpt);
        if (cup == null)
        {
            Debug.LogWarning("Cup.ChangeCup :: cup == null");
            return false;
        }
        if (cupCol != null && indInCol >= 0)
            cupCol.CupsInCollumn[indInCol] = cup;

        // Influences are re-applied through InfluenceEffect, so the new cup's name filter still
        // applies and each one gets Init.
        foreach (var infl in newInfluences)
            cup.InfluenceEffect(infl);

        cup.GetUp = cupGetUp;
        cup.RotInitial = cupRotInitial;
        cup.SideDeviation = cupSideDev;
        cup.Tr.position = cupPos;
        cup.Tr.parent = cupPar;
        cup.Col = cupCol;
        // Only a cup placed in a column is initiated, silently, and put to work; a cup outside a
        // column stays in Waiting.
        if (cup.Col != null)
        {
            cup.Initiate(true);
            cup.DoWork();
        }

        return true;
    }

    /// <summary>
    /// Freeze and Chameleon are not built from their own prefab. A base option is picked with both
    /// types excluded, and the matching influences are added afterwards. A Freeze result from the
    /// unfiltered early paths of GetNewCupType is rejected.
    /// </summary>
    public static Cup CreateCup(Levels.CupOption forceCupOpt = null, int mode = 0)
    {
        var cupOpt = forceCupOpt ?? GetNewCupType(mode);

        if (cupOpt == null)
        {
            Debug.LogWarning("Unable to create cup in mode " + mode);
            return null;
        }

        Levels.CupOption infCupOpt = null;
        if (cupOpt.CupType == CupTypes.Freeze || cupOpt.CupType == CupTypes.Chameleon)
        {
            infCupOpt = cupOpt;
            var excludedTypes = new List<CupTypes> { CupTypes.Freeze, CupTypes.Chameleon };
            cupOpt = GetNewCupType(mode, excludedTypes);
            if (cupOpt == null || cupOpt.CupType == CupTypes.Freeze)
            {
                Debug.LogWarning("No base type for influenced cup in mode = " + mode + " cupOpt=" + (cupOpt == null ? "null" : cupOpt.CupType.ToString()));
                return null;
            }
        }

        // Cleared after the last selection this call makes, so the soft filter applies only to
        // this creation.
        CupTypesNotAllow.Clear();

        var prefabResource = ResourceManager.LoadResource<GameObject>(cupOpt.PrefabName);
        if (prefabResource == null)
        {
            // If the option's prefab cannot be loaded, Main.Instance.cup1 is used instead.
            prefabResource = Main.Instance.cup1;
        }
        var goCup = (GameObject)Instantiate(prefabResource);
        var cup = goCup.GetComponent<Cup>();

        cup.CupOpt = cupOpt;
        cup.BuildByCupOption();

        // After this the cup is in Waiting; the caller still has to call Initiate before presses
        // count.
        cup.PostAwake();

        if (infCupOpt != null && infCupOpt.CupType == CupTypes.Freeze)
        {
            cup.InfluenceAdd("InfluenceFreeze");
            cup.InfluenceAdd("InfluenceApplyfierCupFreeze");
        }

        if (infCupOpt != null && infCupOpt.CupType == CupTypes.Chameleon)
        {
            cup.InfluenceAdd("InfluenceTypeChanger");
        }

        return cup;
    }
}
