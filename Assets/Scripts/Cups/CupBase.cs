/*
 * Configures a base cup's sprites and materials from its CupOpt during the build step. It first
 * checks the option and the state, names the object, and keeps or destroys the FxDE child sprite.
 * It then fills the base sprite's material slots. A switch on the cup type seeds timers, destroys
 * the sprites that type does not use, and lays out and mirrors the hand textures for magnets and
 * for the Base1 to Base8 handles. Start and Update are left empty for this cup.
 */
using System;
using UnityEngine;

/// <summary>
/// Базовый тип стаканчика
/// </summary>
public class CupBase : Cup
{
    protected override void BuildByCupOption()
    {
        base.BuildByCupOption();
        
        // Both checks come after the base build. A missing CupOpt or any state other than Create
        // logs a warning and returns before any sprite is touched.
        if (CupOpt == null) { Debug.LogWarning("Cup.Start : cupOpt == null"); return; }
        if (_state != State.Create) { Debug.LogWarning("Cup.BuildByCupOption : wrong state"); return; }

        name = "Cup_" + CupOpt.CupType;

        #region Создание объектов

        // Special cups other than Freeze keep the FxDE child and bind it to SprFxDe. Every other
        // cup destroys that child here.
        if(CupOpt.IsSpecial && CupOpt.CupType != CupTypes.Freeze)
        {
            SprBase.MatSetAmount(3);
            SprHand = Tr.FindChild("Hand").GetComponent<Sprite>();
            SprFxDe = Tr.FindChild("FxDE").GetComponent<Sprite>();
        }
        else
        {
            SprBase.MatSetAmount(3);
            SprHand = Tr.FindChild("Hand").GetComponent<Sprite>();
            Destroy(Tr.FindChild("FxDE").gameObject);
        }

        // The base sprite gets three material slots: the FxOL material at 0 and 2, with the type's
        // own base material at 1. MatCupsBase is indexed by CupTypeInt, so its order has to follow
        // the cup type numbering.
        Material matBaseOrig = ResourceManager.MatCupsBase[CupOpt.CupTypeInt];

        SprBase.MatInstantiate(ResourceManager.MatCupsFxOL[0], 0);
        SprBase.MatInstantiate(matBaseOrig, 1);
        SprBase.MatInstantiate(ResourceManager.MatCupsFxOL[0], 2);

        #endregion

        #region Настройка общих моментов

        // This is the per-type setup. Timers are seeded, and the sprites a type does not use
        // (hand, FxDE, explosion) are destroyed.
        switch(CupOpt.CupType)
        {
            case CupTypes.Necromancer:
                Destroy(SprHand.Go);
                Destroy(SprFxDe.Go);
                break;
            case CupTypes.NecromancerMother:
                // Random.Range with floats includes both ends, so the timer starts anywhere from 1
                // to 2 seconds.
                TimerInit = UnityEngine.Random.Range(1.0f, 2.0f);
                TimerCurr = TimerInit;
                Destroy(SprHand.Go);
                Destroy(SprFxDe.Go);
                break;
            case CupTypes.Pig:
                TimerInit = 10f;
                TimerCurr = TimerInit;
                Destroy(SprHand.Go);
                Destroy(SprFxDe.Go);
                Destroy(SprExpl.Go);
                break;
            case CupTypes.MagnetNeg:
                // CheckPairThrow holds the first unmatched magnet pole and is reset to None when
                // the opposite pole follows. For example, MagnetNeg then MagnetPos leaves None,
                // while MagnetNeg twice leaves MagnetNeg.
                if(CheckPairThrow == CupTypes.None)
                    CheckPairThrow = CupTypes.MagnetNeg;
                else if(CheckPairThrow == CupTypes.MagnetPos)
                    CheckPairThrow = CupTypes.None;
                // Hand and FxDE both use the magnet material. Each is scaled to half width and a
                // quarter height and pushed 0.5 to either side. FxDE's texture is mirrored by an x
                // scale of -1 with an x offset of 1, so the two halves face each other.
                SprHand.MatInstantiate(ResourceManager.MatCupsHand[(int)CupTypes.MagnetNeg], 0);
                SprHand.Scl = new Vector3(0.5f, 0.25f, 1.0f);
                SprHand.Trn.localScale = SprHand.Scl;
                SprFxDe.MatInstantiate(ResourceManager.MatCupsHand[(int)CupTypes.MagnetNeg], 0);
                SprFxDe.Scl = SprHand.Scl;
                SprFxDe.Trn.localScale = SprFxDe.Scl;
                SprHand.Trn.Translate(new Vector3(-0.5f, 0.0f, 0.0f));
                SprFxDe.Trn.Translate(new Vector3( 0.5f, 0.0f, 0.0f));
                SprHand.Mats[0].SetTextureScale ("_MainTex", new Vector2(1.0f, 0.5f));
                SprFxDe.Mats[0].SetTextureScale ("_MainTex", new Vector2(-1.0f, 0.5f));
                SprFxDe.Mats[0].SetTextureOffset("_MainTex", new Vector2(1.0f, 0.5f));

                // The lighting prefab is parented to the cup, so it moves with the cup and is
                // destroyed with it.
                GameObject magnetLightingL = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/CupMagnetLightings"), this.Tr.position, Quaternion.identity);
                magnetLightingL.transform.parent = this.Tr;

                break;
            case CupTypes.MagnetPos:
                if(CheckPairThrow == CupTypes.None)
                    CheckPairThrow = CupTypes.MagnetPos;
                else if(CheckPairThrow == CupTypes.MagnetNeg)
                    CheckPairThrow = CupTypes.None;
                SprHand.MatInstantiate(ResourceManager.MatCupsHand[(int)CupTypes.MagnetPos], 0);
                SprHand.Scl = new Vector3(0.5f, 0.25f, 1.0f);
                SprHand.Trn.localScale = SprHand.Scl;
                SprFxDe.MatInstantiate(ResourceManager.MatCupsHand[(int)CupTypes.MagnetPos], 0);
                SprFxDe.Scl = SprHand.Scl;
                SprFxDe.Trn.localScale = SprFxDe.Scl;
                SprHand.Trn.Translate(new Vector3(-0.5f, 0.0f, 0.0f));
                SprFxDe.Trn.Translate(new Vector3(0.5f, 0.0f, 0.0f));
                SprHand.Mats[0].SetTextureScale ("_MainTex", new Vector2(1.0f, 0.5f));
                SprFxDe.Mats[0].SetTextureScale ("_MainTex", new Vector2(-1.0f, 0.5f));
                // This uses the same layout as MagnetNeg, except the mirrored half samples the
                // texture with a y offset of 0 instead of 0.5.
                SprFxDe.Mats[0].SetTextureOffset("_MainTex", Vector2.right);

                GameObject magnetLightingR = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/CupMagnetLightings"), this.Tr.position, Quaternion.identity);
                magnetLightingR.transform.parent = this.Tr;
                break;
            case CupTypes.Hive:
                Destroy(SprHand.Go);
                Destroy(SprFxDe.Go);
                break;
            case CupTypes.Question:
                Destroy(SprHand.Go);
                Destroy(SprFxDe.Go);
                // Question cups keep the explosion sprite but reset its scale and size to one.
                SprExpl.Scl = Vector3.one;
                SprExpl.Size = Vector2.one;
                break;
            case CupTypes.SOS:
                TimerInit = 2.0f;
                TimerCurr = TimerInit;
                SprBase.AnimAdd(1, Sprite.AnimModes.Cicle, 4.0f, -1); // Fx
                Destroy(SprHand.Go);
                Destroy(SprFxDe.Go);
                Destroy(SprExpl.Go);
                break;
            case CupTypes.Reactor:
                SprHand.MatInstantiate(ResourceManager.MatCupsHand[(int)CupTypes.Reactor], 0);
                SprHand.Trn.Translate(new Vector3(0.62f, 0.07f, 0.0f));
                Destroy(SprFxDe.Go);

                break;
            case CupTypes.Base1:
            case CupTypes.Base2:
            case CupTypes.Base3:
            case CupTypes.Base4:
            case CupTypes.Base5:
            case CupTypes.Base6:
            case CupTypes.Base7:
            case CupTypes.Base8:
                // MatCupsHand is indexed by cup type number. A null entry means this base type has
                // no handle, and the hand sprite is destroyed.
                Material matHandOrig = ResourceManager.MatCupsHand[CupOpt.CupTypeInt];
                if(matHandOrig != null)
                {
                    SprHand.Scl = new Vector3(0.5f, 0.5f, 1.0f);
                    SprHand.Trn.localScale = SprHand.Scl;
                    // Integer Random.Range excludes the upper bound, so HandleSide is 1 or 2. For
                    // right, the texture is drawn as is and the hand moves 0.5 left. For left, the
                    // texture is flipped (x scale -1, offset 1) and the hand moves 0.5 right.
                    HandleSide = UnityEngine.Random.Range(1, 3); // 1 - Right, 2 - Left
                    SprHand.MatInstantiate(matHandOrig, 0);
                    SprHand.Mats[0].SetTextureScale("_MainTex", new Vector2((CupHandleSides)HandleSide == CupHandleSides.right ? 1.0f : -1.0f, 1.0f));
                    SprHand.Mats[0].SetTextureOffset("_MainTex", (CupHandleSides)HandleSide == CupHandleSides.right ? Vector2.zero : Vector2.right);
                    SprHand.Trn.Translate(new Vector3((CupHandleSides)HandleSide == CupHandleSides.right ? -0.5f : 0.5f, 0.0f, 0.0f));
                }
                else
                {
                    Destroy(SprHand.Go);
                }
                break;
        }

        #endregion
    }
    /// <summary>
    /// These empty overrides keep the base Cup Start and Update logic from running for these cups.
    /// </summary>
    protected override void Start() { }
    protected override void Update() { }
}
