/*
 * Builds the level grid for the current world on every show. Levels are laid out nine per row, and
 * each row is a new instance of the LvlSlctGrp prefab added to the scroller. Each slot is wrapped
 * in a ButtonLevel, which registers itself in a static list. A level is open once the previous
 * level has at least one star, and its cup texture follows its star count. OnHide clears the
 * static list, so list indices match slot positions only within one showing.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

// =============================================================================
/// <summary>
/// Страница с выбором уровня
/// </summary>
public class GUIScreenPageSelectLevel : GUIScreenPage
{
  static Scroller _scrollerLvls;
  /// <summary>
  /// Wraps one grid slot. The constructor looks up the slot's sprite and button, gives the sprite
  /// its own material, and hooks a click that starts the level only when Opened. It then appends
  /// itself to BtnLevelList.
  /// </summary>
  public sealed class ButtonLevel
  {
    public ButtonLevel(GameObject go)
    {
      GoRoot = go;

      SprCup = GoRoot.GetComponent<Sprite>();
      SprCup.MatCreate("Unlit/UnlitAlpha", 0);

      Btn = GoRoot.GetComponent<Button>();

      Btn.OnClick += a =>
      {
        if (Opened)
        {
          Debug.Log("Selected level " + Level.NameInDB);
          FadeInOut.FadeOutMain();
          Main.Instance.InitiateLevel(Level);

          return true;
        }

        // A closed slot returns false from the click handler and starts nothing.
        return false;
      };
      
      BtnLevelList.Add(this);
    }
    /// <summary>
    /// This list is static and shared by every slot on the page. Its order is creation order, which
    /// the lookup of the previous level in OnShow depends on.
    /// </summary>
    public static List<ButtonLevel> BtnLevelList = new List<ButtonLevel>();
    public GameObject GoRoot;
    public Sprite SprCup;
    public Button Btn;
    public bool Opened;
    public Levels.Level Level;
  }

  protected override void OnShow()
  {
    base.OnShow();
    
    Debug.Log("Level selector for world " + Levels.WorldCurrent.Name);

    Main.MenuMode = Main.MenuModes.MenuLevelSelect;
    Main.TryStartMusic(ResourceManager.AudioMenu);

    Sprite spr = Tr.FindChild("Title").GetComponent<Sprite>();
    spr.Mats[0].mainTexture = ResourceManager.LoadResource<Texture>("title");

    int n = 0;

    // The number of rows is the level count divided by nine, rounded up. For example, 20 levels
    // give 2 + 1 = 3 rows, and 18 levels give exactly 2.
    int count = (Levels.WorldCurrent.TotalStoryLevelsInWorld/9) + (Levels.WorldCurrent.TotalStoryLevelsInWorld%9 > 0?1:0);

    for (int i = 0; i < (count); i++)
    {
      GameObject goAsset = ResourceManager.LoadResource<GameObject>("LvlSlctGrp");
      Transform trRow = ((GameObject)Instantiate(goAsset)).transform;
      _scrollerLvls.AddObject(trRow);
      
      for (int j = 0; j < 9; j++)
      {
        ButtonLevel btnLevel = new ButtonLevel(trRow.FindChild("btn" + j).gameObject);
        if (n < Levels.WorldCurrent.TotalStoryLevelsInWorld)
        {
          btnLevel.Level = Levels.WorldCurrent.LevelsInWorld[n];
          if (n > 0)
          {
            // The previous slot always holds a real level here, because hidden slots come only
            // after the last level.
            btnLevel.Opened = ButtonLevel.BtnLevelList[n - 1].Level.CheckStars() > 0;
          }
          else
          {
            btnLevel.Opened = true;
          }

          
          string sprname = "closed";
          if (btnLevel.Opened)
          {
            sprname = "opened";
            // An opened level with no stars keeps the "opened" texture. One, two or three stars
            // select bronze, silver or gold.
            switch (btnLevel.Level.CheckStars())
            {
              case 1:
                sprname = "bronze";
                break;

              case 2:
                sprname = "silver";
                break;

              case 3:
                sprname = "gold";
                break;
            }
          }
          btnLevel.SprCup.Mats[0].mainTexture = Resources.Load<Texture>("Textures/lvlSlctcups/" + sprname);
          // The label shows the one-based level number, and the pre-increment also moves n on to
          // the next level index.
          btnLevel.GoRoot.transform.FindChild("n").GetComponent<TextMesh>().text = (++n).ToString(CultureInfo.InvariantCulture);
          

        }
        else 
        {
          btnLevel.GoRoot.gameObject.SetActive(false);
          // Empty trailing slots still advance n, so n keeps matching the slot's index in
          // BtnLevelList.
          n += 1;
        }
      }
    }

    if (Levels.WorldCurrentLast != Levels.WorldCurrent)
    {
      _scrollerLvls.Reset(0);
    }
    else
    {
      // When returning to the same world, the scroller moves to the current level's row, N / 9, so
      // N = 13 gives row 1. It starts at row 0 when no level is set or the last level was a quick
      // game.
      int xScr = ((Levels.LevelCurrent == null) || Levels.LevelCurrent.IsQuick) ? 0 : (Levels.LevelCurrent.N / 9);
      
      _scrollerLvls.Reset(xScr);
    }

    Main.CamTargetLerpPos = new Vector3(0, 0, -5);
    Main.CamTransform.position = Main.CamTargetLerpPos;
  }

  protected override void OnHide()
  {
    base.OnHide();

    ButtonLevel.BtnLevelList.Clear();

    Resources.UnloadUnusedAssets();
  }

  protected override void Awake()
  {
    base.Awake();

    _scrollerLvls = Tr.GetComponent<Scroller>();
    Tr.FindChild("Title").GetComponent<Sprite>().MatCreate("Unlit/UnlitAlpha", 0);
  }
}
