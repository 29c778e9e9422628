// Stand-in for UnityEngine.WWW and WWWForm (Unity 4): nothing leaves the machine; scores.example answers in process.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public class WWW
	{
		internal readonly string Url;
		internal readonly Dictionary<string, string> Form;
		internal readonly int ReadyFrame;
		internal bool isDone;
		string _error, _text;
		Texture2D _texture;

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			Url = url;
			if (form != null)
			{
				Form = new Dictionary<string, string>();
				foreach (KeyValuePair<string, string> f in form.Fields) Form[f.Key] = f.Value;
			}
			// The request finishes one frame later whatever it asks for, whereas Unity's timing
			// depends on the network.
			ReadyFrame = Engine.FrameCount + 1;
			Engine.Requests.Add(this);
		}

		public string error
		{
			get { return _error; }
		}

		public string text
		{
			get { return _text; }
		}

		/// <summary>
		/// Always null here, unlike Unity, which decodes the downloaded image into a texture.
		/// </summary>
		public Texture2D texture
		{
			get { return _texture; }
		}

		internal void Complete()
		{
			isDone = true;
			_text = "";
			string host;
			try
			{
				host = new Uri(Url).Host;
			}
			catch (Exception)
			{
				host = Url;
			}
			if (host != "scores.example")
			{
				_error = "Could not resolve host: " + host;
				return;
			}
			string reply = null;
			try
			{
				reply = Stubs.ScoresServer.Answer(Url, Form);
			}
			catch (Exception e)
			{
				_error = e.Message;
			}
			if (reply == null) _error = _error ?? "404 Not Found";
			else _text = reply;
		}
	}

	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			Fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
		}
	}
}
