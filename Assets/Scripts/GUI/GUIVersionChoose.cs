/*
 * Offers a choice between the free and full versions, using two panels under one root. Update
 * slides the root toward the choose or buy position for the current state, and Escape acts as
 * "free" or "later". Picking full only switches to the buy panel. The purchase goes through
 * IAPSkyCups, and the full reward is granted only when the completion event reports the full
 * version product. Every choice ends in ChoosedVersion, which closes the page and opens the main
 * menu if no page is left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Procurios.Public;
using UnityEngine;

// =============================================================================
/// <summary>
/// Класс описывает GUI покупки версии FULL
/// </summary>
public class GUIVersionChoose : GUIScreenPage
{
  /// <summary>
  /// This is the lerp rate. Each frame the root covers 5 × deltaTime of its remaining distance,
  /// which is about 8% per frame at 60 fps.
  /// </summary>
  const float _thickness = 5.0f;
  enum State
  {
    Choose,
    Buy,
  }

  State _state;
  readonly Vector3 _posRootChoose = Vector3.zero;
  /// <summary>
  /// The buy state moves the root 7 units up from its choose position.
  /// </summary>
  readonly Vector3 _posRootBuy = Vector3.up * 7;
  Transform _trRoot;

  /// <summary>
  /// Posts the purchase as a form to a remote endpoint and logs the JSON reply. A "log" key is
  /// logged as success, and an "error" key or a network error is logged as a warning. The reply
  /// never changes game state.
  /// </summary>
  IEnumerator SendPurchaseToAldeVo()
  {
    WWWForm form = new WWWForm();
    form.AddField("packagename", "com.elvirex.skycups");
    form.AddField("devicetoken", SystemInfo.deviceUniqueIdentifier);
    form.AddField("price", 1);

    WWW www = new WWW("http://app.jalmetra.example/v1/index.php?action=purchaseapp", form);
    yield return www;

    if (string.IsNullOrEmpty(www.error))
    {
      string result = www.text;
      object parsedString = JSON.JsonDecode(result);
      Hashtable hashT = parsedString as Hashtable;
      if ((hashT != null) && (hashT.Count > 0))
      {
        if (hashT.Contains("log"))
        {
          string outLog = hashT["log"].ToString();
          Debug.Log("Data sended to AldeVo: " + outLog);
        }
        else if (hashT.Contains("error"))
        {
          string outLog = hashT["error"].ToString();
          Debug.LogWarning("Unable send data to AldeVo: " + outLog);
        }
      }
    }
    else
    {
      Debug.LogWarning("Unable send data to AldeVo: " + www.error);
    }
  }

  /// <summary>
  /// Cases 0 and 1 change nothing and only close the page. Case 2 adds 1000 coins and the full tag,
  /// saves, rechecks levels, and starts the report coroutine.
  /// </summary>
  void ChoosedVersion(int v)
  {
    switch (v)
    {
      case 0: // Choose Later
        {
        }
        break;

      case 1: // Free Version 
        {
        }
        break;

      case 2: // Full Version
        {
          Config.GameCoinCount += 1000;
          Config.Tags.Add("full");
          Config.Save();
          Levels.Check();
          StartCoroutine(SendPurchaseToAldeVo());
          
        }
        break;
    }

    // Back pops this page. If that leaves the stack empty, the main menu is opened so that a page
    // remains shown.
    GUIScreenPage.Back();
    if (GUIScreenPage.PagesStack.Count == 0)
    {
      GUIScreenPage.GoTo("GUIMainMenu");
    }
  }

  void DoChooseElete()
  {
    _state = State.Buy;
  }

  void DoChooseFree()
  {
    ChoosedVersion(1);
  }

  /// <summary>
  /// The flag is static, so the guard holds across instances. Further buy presses are ignored until
  /// a purchase completion event clears it.
  /// </summary>
  static bool _isBtnBuyWasPressed;
  void DoBuyElete()
  { 
    if (!_isBtnBuyWasPressed)
    {
      IAPSkyCups.TryBuy("fullVersion", false);
      _isBtnBuyWasPressed = true;
    }
  }

  void OnBuyElete()
  {
    Debug.Log("full version was bought");
    ChoosedVersion(2);
  }

  void DoBuyLater()
  {
    ChoosedVersion(0);
  }

  protected override void Awake()
  {
    base.Awake();

    _trRoot = Tr.FindChild("root");

    Transform trgo1 = _trRoot.FindChild("GUIMenuChooseVer");
    trgo1.FindChild("btnFree").GetComponent<Button>().OnPress += a =>
    {
      DoChooseFree();
      return true;
    };
    trgo1.FindChild("btnElete").GetComponent<Button>().OnPress += a =>
    {
      DoChooseElete();
      return true;
    };

    Transform trgo2 = _trRoot.FindChild("GUIMenuBuy");
    trgo2.FindChild("btnBuy").GetComponent<Button>().OnPress += a =>
    {
      DoBuyElete();
      return true;
    };
    trgo2.FindChild("btnLater").GetComponent<Button>().OnPress += a =>
    {
      DoBuyLater();
      return true;
    };

    IAPSkyCups.PurchaseCompletionAction += PurchaseCompletionHandler;
  }

  /// <summary>
  /// Runs for every completion event, including a null purchase. Only the full version product
  /// grants the reward, but the buy guard is released in every case so the user can press buy
  /// again.
  /// </summary>
  private void PurchaseCompletionHandler(IAPSkyCups.IAPSkyCupsPurchase purchase)
  {
    Debug.LogWarning("event was raised " + (purchase == null ? "null" : purchase.ProductId));
    if ((purchase != null) && (IAPSkyCups.GetNameByProductId(purchase.ProductId) == "fullVersion"))
    {
      OnBuyElete();
    }
    _isBtnBuyWasPressed = false;
  }

  protected override void Update()
  {
    base.Update();

    // The root is eased toward its target every frame, so a state change becomes a smooth slide
    // rather than a jump.
    switch (_state)
    {
      case State.Choose:
        {
          _trRoot.localPosition = Vector3.Lerp(_trRoot.localPosition, _posRootChoose, _thickness * Time.deltaTime);
        }
        break;
      case State.Buy:
        {
          _trRoot.localPosition = Vector3.Lerp(_trRoot.localPosition, _posRootBuy, _thickness * Time.deltaTime);
        }
        break;
    }

    if (Input.GetKeyDown(KeyCode.Escape))
    {
      switch (_state)
      {
        case State.Choose:
          {
            DoChooseFree();
          }
          break;

        case State.Buy:
          {
            DoBuyLater();
          }
          break;
      }
    }
  }

  /// <summary>
  /// The event is reached through the IAPSkyCups type. Without unsubscribing, it would keep calling
  /// this destroyed page.
  /// </summary>
  protected override void OnDestroy()
  {
    base.OnDestroy();

    IAPSkyCups.PurchaseCompletionAction -= PurchaseCompletionHandler;
  }
 

  protected override void OnShow()
  {
    base.OnShow();
    Main.MenuMode = Main.MenuModes.MenuVersionChoose;

    // The common GUI is hidden while this page is shown and restored in OnHide.
    GUIScreenPage.ObjGUICommon.SetActive(false);
    Main.TryStartMusic(ResourceManager.AudioMenu);
  }

  protected override void OnHide()
  {
    base.OnHide();

    GUIScreenPage.ObjGUICommon.SetActive(true);
  }
}
