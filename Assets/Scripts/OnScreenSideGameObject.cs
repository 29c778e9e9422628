using System;
using System.Collections.Generic;
using UnityEngine;

public class OnScreenSideGameObject : MonoBehaviour
{
	public static List<OnScreenSideGameObject> OnScreeOnScreenSideGameObjects = new List<OnScreenSideGameObject>();
	public bool IsSingletone;

	public byte N;
	public Transform Tr;
	public Button Bt;

	public float Radius = 0.5f;

	public List<Cup> TargetObjects = new List<Cup>();

    void Awake()
	{
		Tr = transform;
		Bt = GetComponent<Button>();
	}

	void Start()
	{
		Vector2 size = new Vector2(Camera.main.orthographicSize * Camera.main.aspect, Camera.main.orthographicSize);

		Vector3 pos = Vector3.zero;
		pos.x = size.x - Radius;

		Tr.localPosition = pos;

		SpriteMover move = GetComponent<SpriteMover>();
		if (move != null)
			move.Reset();
	}

	void Update()
	{

	}

	void OnDestroy()
	{
		OnScreeOnScreenSideGameObjects.Remove(this);
	}

	public static OnScreenSideGameObject Find(string name)
	{
		return null;
	}

	public static OnScreenSideGameObject Create(Cup go, string objname, Transform root)
	{
		foreach (var onScreenSide in OnScreeOnScreenSideGameObjects)
		{
			if (onScreenSide.name == objname && onScreenSide.IsSingletone)
			{
				onScreenSide.TargetObjects.Add(go);
				go.OnScreenSideGameGui = onScreenSide;
				return onScreenSide;
			}
		}

		GameObject resObj = ResourceManager.LoadResource<GameObject>("gui/onscreenside" + objname);
		GameObject go1 = (GameObject)Instantiate(resObj);
		go1.name = objname;

		var script = go1.GetComponent<OnScreenSideGameObject>();

		if (script != null)
		{
			OnScreeOnScreenSideGameObjects.Add(script);
			script.TargetObjects.Add(go);

			go1.transform.parent = root;

			go.OnScreenSideGameGui = script;
		}

		return script;
	}

	public void DetachObject(Cup go)
	{
		if (TargetObjects.Contains(go))
			TargetObjects.Remove(go);

		if (TargetObjects.Count == 0)
			Destroy(gameObject);
	}
}
