/*
 * Trophy list page. Awake refreshes trophy state and builds one scroller entry per trophy,
 * choosing the prefab and image path from the first word of the trophy's Para. It tints trophies
 * that are not reached dark and hides the "new" mark unless the trophy is reached and not yet
 * viewed. Each entry adds a selection handler that marks its trophy viewed when selected while
 * reached. OnShow only sets the menu mode and scrolls back to the start.
 */
using System;

using UnityEngine;

// =============================================================================
/// <summary>
/// Класс описывает АЧИВКИ игры
/// </summary>
public class Goblets : GUIScreenPage
{
  Scroller _scroller;

  protected override void OnShow()
  {
    base.OnShow();

    Main.MenuMode = Main.MenuModes.MenuTrophies;

    _scroller.Reset(0);
  } 

  protected override void Awake()
  {
    base.Awake();

    _scroller = GetComponent<Scroller>();
    Trophies.Check();
    int items = 0;

    foreach (Trophies.Trophy t in Trophies.TrophiesAll) 
    {
      string[] namesParts = t.Para.Split(' ');

      string resGoName;

      // A Para starting with "world" uses that world's own trophy prefab, and the trophy is
      // skipped when no world has the second word as its name. Any other first word selects a
      // generic prefab named after that word.
      switch (namesParts[0])
      {
        case "world":
          {
            Levels.World world = Levels.GetWorldByName(namesParts[1]);
            if (world == null)
            {
              continue;
            }

            resGoName = "worlds/" + world.Name + "/Trophy";
          }
          break;

        default:
          {
            resGoName = "worlds/_generic/Trophy/" + namesParts[0];
          }
          break; 
      }

      UnityEngine.Object go = Resources.Load<GameObject>(resGoName);
      // When the specific prefab cannot be loaded, the shared Prefabs/Trophy prefab is used
      // instead.
      if ((go == null) || !(go is GameObject))
      {
        go = Resources.Load<GameObject>("Prefabs/Trophy");
      }

      GameObject goinst = (GameObject)Instantiate(go);
      
      Transform tr = goinst.transform;
      _scroller.AddObject(tr);
      // item holds this entry's index in the scroller. It is captured per iteration, so each
      // selection handler compares against its own entry.
      int item = items++;

      Transform trImg = tr.FindChild("img");

      if (trImg != null)
      {
        Sprite spr = trImg.GetComponent<Sprite>();
        spr.MatCreate("Unlit/UnlitAlphaColored", 0);

        spr.Mats[0].mainTexture = Resources.Load<Texture>(resGoName);
        // Reached trophies keep their texture colours; trophies not yet reached are drawn black at
        // half alpha.
        spr.clrs[0] = t.Reached ? Color.white : new Color(0.0f, 0.0f, 0.0f, 0.5f);
        spr.MatColorUpdate(0);

        if (namesParts[0] == "lose")
        {
          spr.Size = new Vector2(1.5f, 1.5f);
        }
      }

      trImg = tr.FindChild("model");

      if (trImg != null)
      {
        MeshRenderer[] mrs = trImg.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer mr in mrs)
        {
          // Meshes are tinted the same way, but unreached ones get plain black with no reduced
          // alpha.
          mr.material.color = t.Reached? Color.white : new Color(0.0f, 0.0f, 0.0f);
        }
      }

      tr.FindChild("name").GetComponent<TextMesh>().text = t.Name;
      tr.FindChild("descr").GetComponent<TextMesh>().text = t.Desc;
      tr.FindChild("info").GetComponent<TextMesh>().text = t.Info;
      tr.FindChild("count").GetComponent<TextMesh>().text = t.Cont;
      if (!t.Reached || t.WasViewed)
      {
        tr.FindChild("new").gameObject.SetActive(false);
      }

      _scroller.OnSelect += delegate(Scroller sender, int indexNew, int indexOld) 
      {
        // The |= only ever sets WasViewed, and only when the trophy is reached. An unreached
        // trophy selected now will still show as new once it is reached.
        if (indexNew == item) t.WasViewed |= t.Reached;
      };
    }
  }
}
