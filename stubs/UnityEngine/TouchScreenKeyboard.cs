// Stand-in for UnityEngine.TouchScreenKeyboard (Unity 4): the device's on-screen keyboard; Player types into it.
namespace UnityEngine
{
	public sealed class TouchScreenKeyboard
	{
		internal static TouchScreenKeyboard Current;
		string _text;
		bool _done, _canceled;

		TouchScreenKeyboard(string text)
		{
			_text = text ?? "";
			active = true;
		}

		public static bool hideInput { get; set; }

		/// <summary>
		/// Every argument but text is ignored here, while Unity uses them to set up the device
		/// keyboard.
		/// </summary>
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			Current = new TouchScreenKeyboard(text);
			return Current;
		}

		public bool active { get; set; }

		public bool done
		{
			get { return _done; }
		}

		public bool wasCanceled
		{
			get { return _canceled; }
		}

		public string text
		{
			get { return _text; }
		}

		// Player's side.
		internal void Finish(string text, bool canceled)
		{
			if (!canceled) _text = text;
			_canceled = canceled;
			_done = true;
			active = false;
		}

		internal static void Reset()
		{
			Current = null;
			hideInput = false;
		}
	}

	public enum TouchScreenKeyboardType
	{
		Default
	}
}
