// Stand-in for UnityEngine.Input and KeyCode (Unity 4): the mouse/touch pointer and keys, fed by Player.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static Vector3 _mouse;
		static int _downFrame = -1, _upFrame = -1;
		static readonly Dictionary<KeyCode, int> _keyFrames = new Dictionary<KeyCode, int>();

		public static Vector3 mousePosition
		{
			get { return _mouse; }
		}

		public static Vector3 acceleration
		{
			get { return Vector3.zero; }
		}

		public static int touchCount
		{
			// A held button 0 counts as one touch. Unity counts only real touches, so the mouse
			// gives 0.
			get { return GetMouseButton(0) ? 1 : 0; }
		}

		public static bool GetMouseButtonDown(int button)
		{
			// Only button 0 is tracked; Unity also reports the other mouse buttons.
			return button == 0 && Engine.FrameCount == _downFrame;
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && _downFrame >= 0 && Engine.FrameCount >= _downFrame && (_upFrame < _downFrame || Engine.FrameCount < _upFrame);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && Engine.FrameCount == _upFrame;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			int f;
			return _keyFrames.TryGetValue(key, out f) && Engine.FrameCount == f;
		}

		public static bool GetKeyUp(KeyCode key)
		{
			int f;
			return _keyFrames.TryGetValue(key, out f) && Engine.FrameCount == f + 1;
		}

		// Player's side: events show in the next frame; a release is seen at least one frame after its press.
		internal static void Move(Vector2 pixels)
		{
			_mouse = pixels;
		}

		internal static void Press(Vector2 pixels)
		{
			_mouse = pixels;
			_downFrame = Engine.FrameCount + 1;
			_upFrame = -1;
		}

		internal static void Release()
		{
			if (_downFrame < 0 || _upFrame >= _downFrame) return;
			_upFrame = System.Math.Max(Engine.FrameCount + 1, _downFrame + 1);
		}

		internal static void Key(KeyCode key)
		{
			_keyFrames[key] = Engine.FrameCount + 1;
		}

		internal static void Reset()
		{
			_mouse = Vector3.zero;
			_downFrame = _upFrame = -1;
			_keyFrames.Clear();
		}
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Menu = 319
	}
}
