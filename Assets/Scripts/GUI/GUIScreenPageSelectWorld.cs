/*
 * World selection page. Each show sets the menu mode and requests an interstitial ad when the full
 * tag is absent. It then recounts stars, adds a button for every world that ButtonWorld returns
 * one for, scrolls to the current world, and shows the star total. Awake hooks the scroller's
 * selection so the world button losing focus is deactivated and the one gaining it is activated.
 */
using System;

using UnityEngine;
using System.Globalization;

// =============================================================================
/// <summary>
/// Страница с выбором мира
/// </summary>
public class GUIScreenPageSelectWorld: GUIScreenPage
{
  static Scroller _scrollerSets;

  protected override void OnShow()
  {
    base.OnShow();
    
    Debug.Log("World selector"); 

    Main.MenuMode = Main.MenuModes.MenuSetSelect;

    if (!Config.Tags.Contains("full"))
    {
      AdMobSkyCups.RequestInterstital();
    }

    Main.TryStartMusic(ResourceManager.AudioMenu); 

    // Stars are recounted before the buttons are built and before StatTotalStars is displayed, so
    // both use fresh totals.
    Config.CheckStars();

    for (int i = 0; i < Levels.Worlds.Count; i++)
    {
      ButtonWorld btn = ButtonWorld.CreateButtonForWorld(Levels.Worlds[i]);
      if (btn != null)
      {
        _scrollerSets.AddObject(btn.Tr);
      }
    }

    Main.CamTargetLerpPos = new Vector3(0, 0, -5);
    Main.CamTransform.position = Main.CamTargetLerpPos;

    // With no current world yet, the scroller starts at index 0; otherwise it starts at that
    // world's I.
    _scrollerSets.Reset(Levels.WorldCurrent == null ? 0 : Levels.WorldCurrent.I);

    Tr.FindChild("stars").GetComponent<TextMesh>().text = Config.StatTotalStars.ToString(CultureInfo.InvariantCulture);
  }
  protected override void OnHide()
  {
    base.OnHide();

    Resources.UnloadUnusedAssets();
  }

  protected override void Awake()
  {
    base.Awake();

    _scrollerSets = Tr.GetComponent<Scroller>();
    _scrollerSets.OnSelect += delegate(Scroller sender, int indexNew, int indexOld)
    {
      // Each index is checked against the button count before use, so a selection index beyond the
      // list is ignored.
      if (indexOld < ButtonWorld.BtnWorldList.Count) 
      {
        ButtonWorld.BtnWorldList[indexOld].SetActive(false);
      }

      if (indexNew < ButtonWorld.BtnWorldList.Count) 
      {
        ButtonWorld.BtnWorldList[indexNew].SetActive(true);
      }
    }; 

    Tr.FindChild("btnPlateShop").GetComponent<Button>().OnPress += sender => GUIScreenPage.GoTo("GUIPlateShop");
  }
}
