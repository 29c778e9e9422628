/*
 * Fills a scroller with achievement buttons built from a prefab: reached achievements first, in
 * Config.Achieves order, then every unreached one. Start resets the scroll and, when online, opens
 * a timed analytics event that OnDestroy closes.
 */
using UnityEngine;

public class GUIScreenAchievements : MonoBehaviour {

	private Transform			_tr;
	private Scroller			scrollerAchi;

	void Awake()
	{
		_tr	= transform;
		scrollerAchi = _tr.GetComponent<Scroller>();
		foreach (byte num in Config.Achieves) {
			CreateButtonAchiev(Achievements.AchievementsAll[num]);
			// Marked as viewed only after its button is built, so its new mark still shows this
			// time.
			Achievements.AchievementsAll[num].SetViewed();
		}

		foreach (Achievements.Achievement achiv in Achievements.AchievementsAll) {
			if (!achiv.Reached)
				CreateButtonAchiev(achiv);
		}
	}

	void Start () {	
		scrollerAchi.Reset(0);
		if (Config.IsInternetReachable)
			FlurryUIManagerSkyCups.LogEvent("OpenedAchievements", true);
	}

	void Update () {
	}

	void OnDestroy() {
		if (Config.IsInternetReachable)
			FlurryUIManagerSkyCups.EndTimedEvent ("OpenedAchievements");
	}

	private void	CreateButtonAchiev(Achievements.Achievement achiv) {
		Transform tr = ((GameObject)Instantiate(Resources.Load("Prefabs/ButtonAchiev", typeof(GameObject)))).transform;
		tr.FindChild("name").GetComponent<TextMesh>().text = achiv.StrName;
		tr.FindChild("info").GetComponent<TextMesh>().text = achiv.StrInfo;
		scrollerAchi.AddObject(tr);
		Sprite  sprAchiv = tr.FindChild("icn").GetComponent<Sprite>();
		int numAchiev = achiv.N;
		sprAchiv.MatCreate("Unlit/UnlitAlphaColored");
		sprAchiv.Mats[0].mainTexture = Achievements.GetAtlas(ref numAchiev);
		sprAchiv.Mats[0].mainTextureScale = new Vector2(1.0f / Achievements.SizePerAtlasX, 1.0f / Achievements.SizePerAtlasY);
		sprAchiv.Mats[0].mainTextureOffset = new Vector2(0, 1.0f - 1.0f / Achievements.SizePerAtlasY);
		// GetAtlas takes the number by ref, and the value it leaves is the frame the icon jumps
		// to.
		sprAchiv.AnimAdd(0, Sprite.AnimModes.JumpToFrame, 0, numAchiev);

		if (!achiv.Reached) {
			// Unreached icons are tinted half-transparent black.
			sprAchiv.clrs[0]= new Color(0, 0, 0, 0.5f);
			sprAchiv.MatColorUpdate(0);
		}
		// The new mark shows only for reached achievements not yet viewed.
		if (!achiv.Reached || (achiv.Reached && achiv.WasViewed))
			tr.FindChild("newMark").gameObject.SetActive(false);
	
	}
}
