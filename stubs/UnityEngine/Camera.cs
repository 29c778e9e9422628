// Stand-in for UnityEngine.Camera and Screen (Unity 4): an orthographic camera over a 480 x 800 pixel screen.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		internal static readonly List<Camera> All = new List<Camera>();	// scene cameras in creation order

		public float orthographicSize { get; set; } = 5f;

		public float aspect
		{
			get { return Screen.width / (float)Screen.height; }
		}

		// The first camera made in the scene that is not destroyed.
		public static Camera main
		{
			// Unlike Unity, this ignores the MainCamera tag and whether the camera is enabled.
			get
			{
				foreach (Camera c in All)
					if (!c.Destroyed && !c.Go.Template) return c;
				return null;
			}
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 cam = transform.position;
			return new Vector3(
				cam.x + (position.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect,
				cam.y + (position.y / Screen.height - 0.5f) * 2f * orthographicSize,
				cam.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 cam = transform.position;
			return new Vector3(
				((position.x - cam.x) / (2f * orthographicSize * aspect) + 0.5f) * Screen.width,
				((position.y - cam.y) / (2f * orthographicSize) + 0.5f) * Screen.height,
				position.z - cam.z);
		}
	}

	public static class Screen
	{
		public static int width
		{
			get { return 480; }
		}

		public static int height
		{
			get { return 800; }
		}
	}
}
