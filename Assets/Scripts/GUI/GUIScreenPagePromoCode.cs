/*
 * Takes a promo code from the on-screen keyboard and applies it. Update polls the open keyboard
 * each frame and copies its text into the input TextMesh while the user types. When the keyboard
 * is done, the trimmed lower-case text is compared with fixed codes. One code adds the full tag,
 * one opens every level, and one adds the full tag only inside a fixed UTC window. After a result
 * the keyboard reference is dropped, and a new press opens another keyboard.
 */
using System;

using UnityEngine;

// =============================================================================
/// <summary>
/// Страница с вводом промо-кода
/// </summary>
public class GUIScreenPagePromoCode : GUIScreenPage
{
  const string StrEnterThePromoCode = "enter the promo code";
  const string StrAcceptedPromoCode = "promo code accepted";
  const string StrNotAcceptedPromo = "promo code not accepted";
  const string StrObsoletePromo = "this promo obsolete, sorry";

  TextMesh _textMeshInput;
  TouchScreenKeyboard _tsk;

  protected override void Awake()
  {
    base.Awake();
    Main.MenuMode = Main.MenuModes.MenuSpecials;
    _textMeshInput = Tr.FindChild("GUITextField").gameObject.GetComponent<TextMesh>();
    _textMeshInput.text = StrEnterThePromoCode ;
  }

 

  protected override void OnShow()
  {
    base.OnShow();

    // Hiding the keyboard's own input field means the typed text is seen only through the
    // TextMesh.
    TouchScreenKeyboard.hideInput = true;
    _tsk = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default, false, false, false, false, "promo code here");
  }

  protected override void OnHide()
  {
    base.OnHide();

    // A keyboard left open when the page hides is deactivated so it does not stay on screen over
    // other pages.
    if (_tsk != null)
    {
      _tsk.active = false;
    }
  }

  protected override void Update()
  {
    base.Update();

    if (_tsk != null)
    {
      if (_tsk.done)
      {
        if (_tsk.wasCanceled)
        {
          _textMeshInput.text = StrEnterThePromoCode; 
        }
        else
        {
          // Trimming and lowering the text make matching lenient, so " GiveMeFull " takes the same
          // branch as "givemefull".
          string promo = _tsk.text.Trim().ToLowerInvariant();

          switch (promo)
          {
            case "givemefull":
              {
                Config.Tags.Add("full"); 
                Config.Save();
                Debug.Log("full version by promo code");
                
                _textMeshInput.text = StrAcceptedPromoCode + "\nfull version activated";
              }
              break;

            case "unlockmenow":
              {
                // Every world is marked opened, and each of its levels gets a best score of 1000
                // and a best time of 10. Each level is saved to prefs, and Levels.Check runs after
                // each save.
                foreach (Levels.World w in Levels.Worlds)
                {
                  w.OpenedCurr = true;

                  foreach (Levels.Level l in w.LevelsInWorld)
                  {
                    l.ScoreBest = 1000;
                    l.TimeBest = 10;
                    l.SavePrefs();
                    Levels.Check();
                  }
                }
                Debug.LogWarning("unlock by promo code");
                
                _textMeshInput.text = StrAcceptedPromoCode + "\nall levels unlocked";
              }
              break;

            case "appoftheday":
              {
                DateTime utcNow = DateTime.UtcNow;
                // dateStart and dateEnd bound the day and hour within the month, and both hour
                // limits are exclusive. Together with the year and month test below, they form one
                // fixed window in UTC.
                bool dateStart = (utcNow.Day == 24 && utcNow.Hour > 5) || utcNow.Day > 24;
                bool dateEnd = (utcNow.Day == 30 && utcNow.Hour < 19) || utcNow.Day < 30;

                if ((utcNow.Year == 2014) && (utcNow.Month == 3) && dateStart && dateEnd)
                {
                  Config.Tags.Add("full");
                  Config.Save();
                  Debug.Log("full version by promo code");

                  _textMeshInput.text = StrAcceptedPromoCode + "\nfull version activated";
                }
                else
                {
                  Debug.Log("App of The Day promo obsolete");
                  _textMeshInput.text = StrObsoletePromo;
                }
              }
              break;

            default:
              {
                _textMeshInput.text = StrNotAcceptedPromo;
              }
              break;
          }
        }
        // Clearing the reference stops the polling and lets the next press open a fresh keyboard.
        // The result text stays on screen until a new keyboard starts updating it.
        _tsk = null;
      }
      else if (!string.IsNullOrEmpty(_tsk.text))
      {
        _textMeshInput.text = _tsk.text;
      }
      else
      {
        _textMeshInput.text = StrEnterThePromoCode;
      }
    }

    if (Input.GetMouseButtonDown(0))
    {
      // A keyboard opens only when none is tracked or the tracked one is no longer active, so
      // repeated presses do not stack keyboards.
      if (_tsk == null || (_tsk != null && !_tsk.active))
      {
        _tsk = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default, false, false, false, false, "promo code here");
      }
    }
  }
}
