/*
 * Fills the difficulty page for the current world. Each of the three buttons, named 0 to 2, is
 * bound to the level at the same index of that world. A button shows that level's best score
 * unless the score still holds the default, and on click it fades out and starts that level. The
 * title sprite gets a new material and texture every time the page is shown.
 */
using UnityEngine;
using System.Globalization;

// =============================================================================
/// <summary>
/// Страница с выбором уровня
/// </summary>
public class GUIScreenPageDiffSelect : GUIScreenPage
{
  protected override void OnShow()
  {
    base.OnShow();

    Debug.Log("Select diffic " + Levels.WorldCurrent.Name);

    Main.TryStartMusic(ResourceManager.AudioMenu);

    Main.MenuMode = Main.MenuModes.MenuDiffSelect;

    for (int i = 0; i < 3; i++)
    {
      Button btn = Tr.FindChild(i.ToString(CultureInfo.InvariantCulture)).GetComponent<Button>();

      // The handler is attached only while UserData is still null, which is on the first showing.
      // Later showings only replace UserData, and the handler reads the level from the sender, so
      // a click starts the level that was bound most recently.
      if (btn.UserData == null)
        btn.OnClick += btn_sender => 
        {
          Debug.Log("Diff selected #" + (btn_sender.UserData));
          FadeInOut.FadeOutMain();
          Main.Instance.InitiateLevel((Levels.Level)btn_sender.UserData);

          return true;
        };
      btn.UserData = Levels.WorldCurrent.LevelsInWorld[i];

      int bestScore = Levels.WorldCurrent.LevelsInWorld[i].ScoreBest;
      // DEFAULTSCORE marks a level that has no score yet, so the score child is hidden instead of
      // displaying that value.
      if (bestScore == Levels.Level.DEFAULTSCORE)
      {
        btn.Tr.FindChild("s").gameObject.SetActive(false);
      }
      else
      {
        btn.Tr.FindChild("s").gameObject.SetActive(true);
        btn.Tr.FindChild("s").GetComponent<TextMesh>().text = bestScore.ToString(CultureInfo.InvariantCulture);
      }
    }

    Sprite spr = Tr.FindChild("Title").GetComponent<Sprite>();
    spr.MatCreate("Unlit/UnlitAlpha", 0);
    spr.Mats[0].mainTexture = ResourceManager.LoadResource<Texture>("title");
  }
}
