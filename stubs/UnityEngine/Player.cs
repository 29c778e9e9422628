// Stand-in only (not Unity API): the host's handle on the engine stand-in. Nothing in the game calls it.
//   LoadScene(name)      instantiates the prefabs.txt line `name` as the scene (root keeps the plain name; Awake/OnEnable run); null if not listed
//   Frame()              runs one frame of 1/30 s: Start, FixedUpdate every 0.02 s, Update, coroutines, then end-of-frame Destroy
//   Run(seconds)         runs frames for that much game time
//   PointerDown(pixels)  presses the mouse/touch at screen pixels (GetMouseButtonDown(0) in the next frame)
//   PointerMove(pixels)  moves the pointer
//   PointerUp()          releases it (GetMouseButtonUp(0) in the next frame, at least one frame after the press)
//   Key(key)             presses and releases a key (GetKeyDown in the next frame, GetKeyUp in the one after)
//   Type(text)           types into the open TouchScreenKeyboard and finishes it (done, not active)
//   CancelKeyboard()     cancels the open keyboard (wasCanceled, done, not active)
//   Objects              every live scene object (no templates), roots in creation order, then depth-first
//   WorldToScreen(world) screen pixels of a world point through Camera.main
//   Log                  every Debug line since the last Clear
//   Clear()              destroys every scene object now (OnDisable/OnDestroy run), drops templates and Resources caches,
//                        resets time, input, Random, the keyboard and Log
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Player
	{
		public static List<string> Log { get; } = new List<string>();

		public static GameObject LoadScene(string name)
		{
			GameObject template = Prefabs.Template(name);
			if (template is null)
			{
				Debug.LogError("No scene '" + name + "' in prefabs.txt");
				return null;
			}
			return (GameObject)Cloner.Instantiate(template, false, Vector3.zero, Quaternion.identity, true);
		}

		public static void Frame()
		{
			Engine.Frame(Time.FrameStep);
		}

		public static void Run(float seconds)
		{
			int frames = (int)Math.Ceiling(seconds / Time.FrameStep - 1e-3);
			for (int i = 0; i < frames; i++) Frame();
		}

		public static void PointerDown(Vector2 screenPixels)
		{
			Input.Press(screenPixels);
		}

		public static void PointerMove(Vector2 screenPixels)
		{
			Input.Move(screenPixels);
		}

		public static void PointerUp()
		{
			Input.Release();
		}

		public static void Key(KeyCode key)
		{
			Input.Key(key);
		}

		public static void Type(string text)
		{
			TouchScreenKeyboard k = TouchScreenKeyboard.Current;
			if (k != null && k.active) k.Finish(text, false);
		}

		public static void CancelKeyboard()
		{
			TouchScreenKeyboard k = TouchScreenKeyboard.Current;
			if (k != null && k.active) k.Finish(null, true);
		}

		public static IEnumerable<GameObject> Objects
		{
			get { return Engine.SceneObjects(); }
		}

		public static Vector2 WorldToScreen(Vector3 world)
		{
			Camera cam = Camera.main;
			return cam != null ? (Vector2)cam.WorldToScreenPoint(world) : Vector2.zero;
		}

		public static void Clear()
		{
			Engine.Clear();
			Log.Clear();
		}
	}
}
