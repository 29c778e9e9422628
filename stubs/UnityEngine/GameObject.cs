// Stand-in for UnityEngine.GameObject (Unity 4): a named, activatable bag of components with a Transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> Components = new List<Component>();
		internal readonly Transform Tr;
		internal bool ActiveSelf = true;
		internal bool Template;		// a prefab template or placeholder: not in the scene, gets no messages
		internal bool NeverEmpty;	// came from a prefab or the scene: FindChild/GetComponent never come back empty

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool template)
		{
			Name = name;
			Template = template;
			IsAsset = template;
			Tr = new Transform();
			Attach(Tr);
			if (!template) Engine.AllObjects.Add(this);
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return Tr; }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public bool activeSelf
		{
			get { return ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get { return ActiveSelf && (Tr.Parent is null || Tr.Parent.Go.activeInHierarchy); }
		}

		// Active in the scene: gets messages.
		internal bool Live
		{
			get { return !Destroyed && !Template && ActiveSelf && (Tr.Parent is null || Tr.Parent.Go.Live); }
		}

		public void SetActive(bool value)
		{
			if (ActiveSelf == value) return;
			bool was = Live;
			ActiveSelf = value;
			Engine.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponentInternal(typeof(T), false);
		}

		public Component AddComponent(Type componentType)
		{
			return AddComponentInternal(componentType, false);
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)Lookup(typeof(T));
		}

		internal void Attach(Component c)
		{
			c.Go = this;
			Components.Add(c);
			Camera cam = c as Camera;
			if (cam is not null && !Template) Camera.All.Add(cam);
		}

		// fill: built from a prefab line, the scene or a never-empty lookup (gets blank placeholders).
		internal Component AddComponentInternal(Type type, bool fill)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (r.Required is not null && Find(r.Required) is null) AddComponentInternal(Concrete(r.Required), fill);
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (fill)
			{
				Prefabs.FillPlaceholders(c);
				c.Blank();
			}
			MonoBehaviour b = c as MonoBehaviour;
			if (b is not null) Engine.Awaken(b);
			return c;
		}

		internal static Type Concrete(Type type)
		{
			return type == typeof(Renderer) ? typeof(MeshRenderer) : type;
		}

		internal Component Find(Type type)
		{
			foreach (Component c in Components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		// GetComponent: inside prefab/scene objects a missing concrete component is added.
		internal Component Lookup(Type type)
		{
			Component c = Find(type);
			// On a never-empty object, a missing concrete component is added and filled with
			// placeholders, so GetComponent gives null only for the excluded base types. Unity
			// gives null whenever the component is absent.
			if (c is null && NeverEmpty && !Destroyed)
			{
				Type add = Concrete(type);
				if (!add.IsAbstract && add != typeof(Component) && add != typeof(Behaviour) && add != typeof(MonoBehaviour) && add != typeof(Transform))
					c = AddComponentInternal(add, true);
			}
			return c;
		}

		internal void Collect<T>(List<T> list, bool includeInactive, bool first) where T : Component
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in Components)
			{
				T t = c as T;
				if (t is null) continue;
				list.Add(t);
				if (first) return;
			}
			foreach (Transform child in Tr.Children)
			{
				if (first && list.Count > 0) return;
				child.Go.Collect(list, includeInactive, first);
			}
		}
	}
}
