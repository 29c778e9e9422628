/*
 * Main menu page. Every show sets the menu mode and the menu music. The first time the title
 * object is still inactive, it picks the full or free title material from the "full" config tag,
 * activates the title, and shows the tutor animation only for the full version. Awake wires the
 * menu buttons to page transitions and to opening the social link.
 */
using System;
using UnityEngine;

// =============================================================================
/// <summary>
/// Страница с главным меню
/// </summary>
public class GUIScreenPageMenuMain : GUIScreenPage
{
  protected override void OnShow()
  {
    base.OnShow();

    Main.MenuMode = Main.MenuModes.MenuMain;
    Main.TryStartMusic(ResourceManager.AudioMenu);

    // The title setup is guarded by the object's own active flag, so it runs only once, even
    // though OnShow runs on every showing.
    if (!Tr.FindChild("title").gameObject.activeSelf)
    {
      bool full = Config.Tags.Contains("full");
      Tr.FindChild("title").renderer.sharedMaterial =
        Resources.Load<Material>("Materials/title_" + (full ? "full" : "free"));
      Tr.FindChild("title").gameObject.SetActive(true);

      Tr.FindChild("hippoAskLike").FindChild("animTutor").gameObject.SetActive(full);
    }
  }
  protected override void Awake()
  {
    base.Awake();

    Tr.FindChild("_unlocker").GetComponent<Button>().OnClick += a => GUIScreenPage.GoTo("GUIPromoCode");

    Tr.FindChild("btnPlay").GetComponent<Button>().OnClick += a => GUIScreenPage.GoTo("GUISelectWorld");
    Tr.FindChild("btnOptions").GetComponent<Button>().OnClick += a => GUIScreenPage.GoTo("GUISpecials");
    Tr.FindChild("btnOpenFacebook").GetComponent<Button>().OnClick += a =>
    {
      Application.OpenURL(HelpMethods.APPSOCIALPATH);
      return true;
    };
  }
}
