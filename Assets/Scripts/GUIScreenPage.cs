/*
 * A static page manager keys pages by name in Pages. They come either from the scene hierarchy or
 * from Resources/Prefabs, instantiated under TrRoot. PagesStack holds the navigation history: GoTo
 * hides the current page, shows the new one and pushes its name, and Back pops and re-shows the
 * previous one. IsShowing must be true before GoTo or Back work. Prefab pages destroy themselves
 * on hide and OnDestroy removes them from Pages, so they are reloaded on the next visit.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIScreenPage : MonoBehaviour
{
	public static GUIScreenPage PageCurrent;

	public static Transform TrRoot;
	public static GameObject ObjGUICommon;
	public static GameObject ObjBtnBack;

	static bool _isShowing;

	[HideInInspector]public Transform Tr;
	[HideInInspector]public GameObject Go;

	private bool _isFromPrefab;

	public static Dictionary<string, GUIScreenPage> Pages = new Dictionary<string, GUIScreenPage>();
	public static List<string> PagesStack = new List<string>();

	public static void GetPrecreatedPagesOnObject(Transform tr)
	{
		GUIScreenPage[] pages = tr.GetComponentsInChildren<GUIScreenPage>(true);

		foreach (GUIScreenPage page in pages)
		{
			string name = page.gameObject.name;
			
			// On a duplicate name, the first page found keeps the key.
			if (!Pages.ContainsKey(name))
			{
				Pages.Add(name, page);
			}
		}
	}
	
	static GUIScreenPage GetByName(string prefabName)
	{
		GUIScreenPage page;

		if (!Pages.TryGetValue(prefabName, out page))
		{
			GameObject preffab = Resources.Load<GameObject>("Prefabs/" + prefabName);
			if (preffab == null)
				return null;

			GameObject go = (GameObject)Instantiate(preffab);
			go.name = prefabName;

			Transform tr = go.transform;
			tr.parent = TrRoot;
			tr.localPosition = Vector3.zero;
	
			page = go.GetComponent<GUIScreenPage>();
			// This marks the page so OnHide destroys it instead of leaving it in the scene.
			page._isFromPrefab = true;
	
			Pages.Add(prefabName, page);
		}
	
		return page;
	}

	public static bool GoTo(string prefabName)
	{
		if (!_isShowing)
		{
			Debug.LogError("GoTo for inactive page manager");
			return false;
		}

		if (PageCurrent != null)
			PageCurrent.OnHide();
		
		GUIScreenPage page = GetByName(prefabName);
		
		if (page == null)
		{
			Debug.LogError("No page with name " + prefabName);
			return false;
		}
		
		page.OnShow();
		
		PageCurrent = page;
		// Names are not deduplicated, so going to the same page twice pushes it twice.
		PagesStack.Add(prefabName);
		
		if (ObjBtnBack != null)
			ObjBtnBack.SetActive(PagesStack.Count > 1);
		
		return true;
	}
	
	public static void Back()
	{
		if (!_isShowing)
		{
			Debug.LogError("Back for inactive page manager");
			return;
		}
		
		if (PageCurrent == null)
		{
			Debug.LogError("No page");
			return;
		}
		
		PageCurrent.OnHide();
		PageCurrent = null;
		
		PagesStack.RemoveAt(PagesStack.Count - 1);
		
		// An emptied stack leaves no page shown and the back button unchanged.
		if (PagesStack.Count < 1)
			return ;
		
		string prefabName = PagesStack[PagesStack.Count - 1];
		
		GUIScreenPage page = GetByName(prefabName);
		
		if (page == null)
			return;
		
		page.OnShow();
		
		PageCurrent = page;
		
		if (ObjBtnBack != null)
			ObjBtnBack.SetActive(PagesStack.Count > 1);
	}

	public static bool IsShowing
	{
		get { return _isShowing; }
		set
		{
			_isShowing = value;
			
			// ObjGUICommon must be assigned before this setter runs.
			ObjGUICommon.SetActive(_isShowing);
			
			if (_isShowing)
			{
				if (PagesStack.Count > 0)
				{
					string prefabName = PagesStack[PagesStack.Count - 1];

					GUIScreenPage page = GetByName(prefabName);
					
					if(page != null)
					{
						page.OnShow();
						
						PageCurrent = page;
					}
					
					if (ObjBtnBack != null)
						ObjBtnBack.SetActive(PagesStack.Count > 1);
				}
			}
			else if (PageCurrent != null)
			{
				// PageCurrent and the stack are kept, so setting IsShowing true again re-shows the
				// top page.
				PageCurrent.OnHide ();
			}
		}
	}

	protected virtual void OnShow()
	{}
	
	protected virtual void OnHide()
	{
		if (_isFromPrefab)
			Destroy(Go);
	}

	#region gameobject
	protected virtual void Awake()
	{
		Tr = transform;
		Go = gameObject;
	}

	protected virtual void Start()
	{}

	protected virtual void Update()
	{}

	protected virtual void OnDestroy()
	{
		// The key matches because GetByName names instantiated objects after their key.
		Pages.Remove(name);
	}
	#endregion
}
