/*
 * Binds a world-selection prefab to a world. CreateButtonForWorld loads the world's ButtonWorld
 * prefab through ResourceManager, which tries the world folder first and then the generic folder.
 * It then sets World and registers the button in BtnWorldList, and OnDestroy removes it again.
 * Awake caches the planet and title children and subscribes to a sibling Button's clicks. A click
 * sets Pressed only while the button is active and its world is currently opened.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Button of a world on the world selection page</summary>
public class ButtonWorld : MonoBehaviour
{
	/// <summary>Live world buttons in the order they were created</summary>
	public static List<ButtonWorld> BtnWorldList = new List<ButtonWorld>();

	public Levels.World World;
	public bool Pressed;

	protected Transform trPlanet;
	protected Sprite sprTitle;
	protected bool _active;

	private Transform _tr;
	private Button _btn;

	public Transform Tr
	{
		get
		{
			if (_tr == null)
				_tr = transform;
			return _tr;
		}
	}

	/// <summary>Instantiates the world's "ButtonWorld" prefab, or returns null when it has none</summary>
	public static ButtonWorld CreateButtonForWorld(Levels.World world)
	{
		GameObject prefab = ResourceManager.LoadResource<GameObject>("ButtonWorld", world);
		if (prefab == null)
			return null;

		GameObject go = (GameObject)Instantiate(prefab);
		go.name = world.Name;

		ButtonWorld btn = go.GetComponent<ButtonWorld>();
		if (btn == null)
		{
			// A prefab without this component is discarded, so BtnWorldList holds only real world
			// buttons.
			Destroy(go);
			return null;
		}

		btn.World = world;
		BtnWorldList.Add(btn);
		return btn;
	}

	protected virtual void Awake()
	{
		_tr = transform;
		trPlanet = _tr.FindChild("planet");

		Transform trTitle = _tr.FindChild("title");
		if (trTitle != null)
			sprTitle = trTitle.GetComponent<Sprite>();

		_btn = GetComponent<Button>();
		if (_btn != null)
			_btn.OnClick += Btn_OnClick;
	}

	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
	}

	protected virtual void OnDestroy()
	{
		BtnWorldList.Remove(this);
	}

	public virtual void SetActive(bool active = true)
	{
		_active = active;
		// Deactivating also clears a pending press so it cannot be acted on later.
		if (!_active)
			Pressed = false;
	}

	bool Btn_OnClick(Button sender)
	{
		// Returning false leaves Pressed untouched for an inactive button, an unbound button or a
		// world that is not opened.
		if (!_active || World == null || !World.OpenedCurr)
			return false;

		Pressed = true;
		return true;
	}
}
