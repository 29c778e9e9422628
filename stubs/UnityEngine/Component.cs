// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity 4): lookups, shortcuts, enabled, coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject Go;

		public GameObject gameObject
		{
			get { return Go; }
		}

		public Transform transform
		{
			get { return Go.Tr; }
		}

		/// <summary>
		/// Only four shortcuts here; Unity 4 also has rigidbody, collider, light, camera and
		/// others.
		/// </summary>
		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public AudioSource audio
		{
			get { return GetComponent<AudioSource>(); }
		}

		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		public ParticleEmitter particleEmitter
		{
			get { return GetComponent<ParticleEmitter>(); }
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)Go.Lookup(typeof(T));
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			List<T> list = new List<T>();
			Go.Collect(list, false, true);
			return list.Count > 0 ? list[0] : null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			List<T> list = new List<T>();
			Go.Collect(list, includeInactive, false);
			return list.ToArray();
		}

		// Gives a component built from a prefab or a lookup its missing art (see Renderer, Animation).
		internal virtual void Blank()
		{
		}
	}

	public class Behaviour : Component
	{
		internal bool Enabled = true;

		public bool enabled
		{
			get { return Enabled; }
			set
			{
				if (Enabled == value) return;
				Enabled = value;
				MonoBehaviour b = this as MonoBehaviour;
				if (b is null || !b.Awoken || Destroyed || !Go.Live) return;
				if (value && !b.EnabledSent)
				{
					b.EnabledSent = true;
					Engine.Send(b, "OnEnable");
				}
				else if (!value && b.EnabledSent)
				{
					b.EnabledSent = false;
					Engine.Send(b, "OnDisable");
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool Awoken, Started, EnabledSent;

		/// <summary>
		/// Only the IEnumerator overload; Unity also accepts a method name and offers StopCoroutine
		/// and StopAllCoroutines.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}
	}
}
