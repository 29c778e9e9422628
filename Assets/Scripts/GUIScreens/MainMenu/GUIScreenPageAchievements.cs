/*
 * Fills the achievements page of the main menu once in Awake with one button per achievement:
 * first those listed in Config.Achieves, each then marked viewed, then every achievement not yet
 * reached. Showing the page sets the menu mode, rewinds the scroller and starts a timed logged
 * event that hiding ends.
 */
using UnityEngine;
using Object=UnityEngine.Object;

public class GUIScreenPageAchievements : GUIScreenPage
{
    private Scroller _scrollerAchi;

    protected override void OnShow()
    {
        base.OnShow();
        Main.MenuMode = Main.MenuModes.MenuAchiev;
        _scrollerAchi.Reset(0);
        FlurryUIManagerSkyCups.LogEvent("OpenedAchievements", true);        
    }

    protected override void OnHide()
    {
        base.OnHide();
        FlurryUIManagerSkyCups.EndTimedEvent("OpenedAchievements");        
    }

    protected override void Awake()
    {
        base.Awake();
        _scrollerAchi = Tr.GetComponent<Scroller>();
        // Config.Achieves holds indices into AchievementsAll. SetViewed runs after the button is
        // built, so the new mark still reflects the earlier state.
        foreach (byte b in Config.Achieves) 
        {
            CreateButtonAchiev(Achievements.AchievementsAll[b]);
            Achievements.AchievementsAll[b].SetViewed();
        }
        foreach (Achievements.Achievement ach in Achievements.AchievementsAll)
            if (!ach.Reached)
                CreateButtonAchiev(ach);
    }

    private void CreateButtonAchiev(Achievements.Achievement achiv)
    {
        Transform go = ((GameObject) Instantiate(Resources.Load<GameObject>("Prefabs/ButtonAchiev"))).transform;

        TextMesh tm = go.FindChild("name").GetComponent<TextMesh>();
        tm.text = achiv.StrName;
        tm = go.FindChild("info").GetComponent<TextMesh>();
        tm.text = achiv.StrInfo;

        _scrollerAchi.AddObject(go);
        Sprite spriteAchiv = go.FindChild("icn").GetComponent<Sprite>();
        // GetAtlas takes num by reference and returns the atlas texture; the num it leaves is the
        // frame that JumpToFrame then shows.
        int num = achiv.N;
        spriteAchiv.MatCreate("Unlit/UnlitAlphaColored", 0);
        spriteAchiv.Mats[0].mainTexture = Achievements.GetAtlas(ref num);
        // Each icon shows one cell of a SizePerAtlasX by SizePerAtlasY grid, starting from the top
        // row. For example, a 4 by 4 atlas gives a scale of 0.25 and a y offset of 0.75.
        spriteAchiv.Mats[0].mainTextureScale = new Vector2(1f / Achievements.SizePerAtlasX, 1f / Achievements.SizePerAtlasY);
        spriteAchiv.Mats[0].mainTextureOffset = new Vector2(0, 1 - 1f / Achievements.SizePerAtlasY);
        spriteAchiv.AnimAdd(0, Sprite.AnimModes.JumpToFrame, 0, num);
        if (!achiv.Reached)
        {
            // Unreached achievements show a half-transparent black icon.
            spriteAchiv.clrs[0] = new Color(0, 0, 0, 0.5f);
            spriteAchiv.MatColorUpdate(0);
        }

        // The new mark stays only on achievements that are reached but not yet viewed.
        if(!achiv.Reached || (achiv.Reached && achiv.WasViewed))
            go.FindChild("newMark").gameObject.SetActive(false);
    }
}
