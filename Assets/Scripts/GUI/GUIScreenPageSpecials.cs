/*
 * Specials page. Awake binds the buttons to page transitions, a random quick game, a config reset,
 * and toggles for sound, music and the social login. OnShow refreshes those toggles from current
 * state. The quick game button stays locked until the level at index 5 of the first world has at
 * least one star.
 */
using UnityEngine;

// =============================================================================
/// <summary>
/// Страница со спец возможностями
/// </summary>
public class GUIScreenPageSpecials : GUIScreenPage
{
  protected override void Awake()
  {
    base.Awake();

    Tr.FindChild("btnQuickGame").GetComponent<Button>().OnClick += a => Main.InitiateLevelRandom();
    Tr.FindChild("btnAchiev").GetComponent<Button>().OnClick += a => GUIScreenPage.GoTo("GUIAchievements");
    Tr.FindChild("btnPlates").GetComponent<Button>().OnClick += a => GUIScreenPage.GoTo("GUIPlateShop");
    Tr.FindChild("btnTrophies").GetComponent<Button>().OnClick += a => GUIScreenPage.GoTo("GUITrophies");
    Tr.FindChild("btnStore").GetComponent<Button>().OnClick += a => GUIScreenPage.GoTo("GUIStore");
    Tr.FindChild("btnStat").GetComponent<Button>().OnClick += a => GUIScreenPage.GoTo("GUIStat");
    Tr.FindChild("btnCredits").GetComponent<Button>().OnClick += a => GUIScreenPage.GoTo("GUICredits");
    Tr.FindChild("btnResetGame").GetComponent<Button>().OnClick += a => { Config.Reset(); return true; };

    Button btn = Tr.FindChild("btnSndSfx").GetComponent<Button>();
    // The press state mirrors whether the effects volume is above zero.
    btn.IsPressed = Config.AudioSoundVelocity > 0;
    btn.OnPress += delegate(Button sender)
    {
      // A pressed button sets the volume to 0 and an unpressed one sets it to 1. The same value is
      // applied at once to the effects source and to the throw player's audio.
      Config.AudioSoundVelocity = sender.IsPressed ? 0 : 1;
      Main._audioSfx.volume = Config.AudioSoundVelocity;
      Main.AudioThrowPlayer.audio.volume = Config.AudioSoundVelocity;
      return true;
    };

    btn = Tr.FindChild("btnSndOst").GetComponent<Button>();
    btn.IsPressed = Config.AudioMusicVelocity > 0;
    btn.OnPress += delegate(Button sender)
    {
      // Music toggles between 0 and 0.5 rather than 1, so music is at most half volume.
      Config.AudioMusicVelocity = sender.IsPressed ? 0 : 0.5f;
      Main._audioOst.volume = Config.AudioMusicVelocity;
      return true;
    };

    btn = Tr.FindChild("btnToggleFacebook").GetComponent<Button>();
    btn.IsPressed = FacebookUIManagerSkyCups.IsOnlineAndConnected;
    // The handler checks the live connection state rather than the button state, so it logs out
    // when connected and tries to log in otherwise.
    btn.OnPress += _btn =>
    {
      if (FacebookUIManagerSkyCups.IsOnlineAndConnected)
      {
        FacebookUIManagerSkyCups.TryLogout();
      }
      else
      {
        FacebookUIManagerSkyCups.TryLogin();
      }
      
      return true;
    };
  }

  protected override void OnShow()
  {
    base.OnShow();
    Main.MenuMode = Main.MenuModes.MenuSpecials;

    // The lock icon and the button's enabled flag come from the same star check, so the button can
    // be clicked exactly when the lock is hidden.
    Tr.FindChild("btnQuickGame").FindChild("lock").gameObject.SetActive(Levels.Worlds[0].LevelsInWorld[5].CheckStars() == 0);
    Tr.FindChild("btnQuickGame").GetComponent<Button>().enabled = Levels.Worlds[0].LevelsInWorld[5].CheckStars() > 0;

    Button btn = Tr.FindChild("btnToggleFacebook").GetComponent<Button>();
    // The toggles are set again on every show, so they reflect current values rather than those
    // read once in Awake.
    btn.IsPressed = FacebookUIManagerSkyCups.IsOnlineAndConnected;

    btn = Tr.FindChild("btnSndSfx").GetComponent<Button>();
    btn.IsPressed = Config.AudioSoundVelocity > 0;

    btn = Tr.FindChild("btnSndOst").GetComponent<Button>();
    btn.IsPressed = Config.AudioMusicVelocity > 0;
  }
}
