// Stand-in for Unity's player loop: the scene, messages by reflection, frames, activation and deferred destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> AllObjects = new List<GameObject>();	// scene objects in creation order
		internal static readonly List<Object> Pending = new List<Object>();
		internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
		internal static readonly List<WWW> Requests = new List<WWW>();
		internal static int FrameCount;
		static double _fixedAccum;
		static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
		const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		// Invokes the most-derived parameterless declaration of the message, any access level.
		internal static void Send(MonoBehaviour b, string message)
		{
			Type type = b.GetType();
			MethodInfo m;
			if (!_methods.TryGetValue((type, message), out m))
			{
				for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(message, Declared, null, Type.EmptyTypes, null);
				_methods[(type, message)] = m;
			}
			if (m == null) return;
			try
			{
				// The return value is dropped, so a Start declared as IEnumerator never runs its
				// body here. Unity starts such a Start as a coroutine.
				m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}

		// One error line: type, message and the first stack line outside the engine stand-in.
		internal static void LogException(Exception e)
		{
			string[] lines = (e.StackTrace ?? "").Split('\n');
			string first = Array.Find(lines, l => !l.TrimStart().StartsWith("at UnityEngine.")) ?? lines[0];
			Debug.LogError(e.GetType().Name + ": " + e.Message + (first.Trim().Length > 0 ? " " + first.Trim() : ""));
		}

		// Activation

		internal static void ActiveChanged(GameObject g, bool was)
		{
			bool now = g.Live;
			if (now && !was) Activate(g);
			else if (was && !now) Deactivate(g);
		}

		internal static void Activate(GameObject g)
		{
			if (!g.Live) return;
			foreach (Component c in g.Components.ToArray())
				if (c is MonoBehaviour b) Awaken(b);
			foreach (Transform t in g.Tr.Children.ToArray())
				if (t.Go.ActiveSelf) Activate(t.Go);
		}

		internal static void Awaken(MonoBehaviour b)
		{
			if (b.Destroyed || !b.Go.Live) return;
			if (!b.Awoken)
			{
				b.Awoken = true;
				Send(b, "Awake");
			}
			if (b.Enabled && !b.EnabledSent && !b.Destroyed && b.Go.Live)
			{
				b.EnabledSent = true;
				Send(b, "OnEnable");
			}
		}

		static void Deactivate(GameObject g)
		{
			foreach (Component c in g.Components.ToArray())
				if (c is MonoBehaviour b) Disable(b);
			foreach (Transform t in g.Tr.Children.ToArray())
				if (t.Go.ActiveSelf) Deactivate(t.Go);
		}

		static void Disable(MonoBehaviour b)
		{
			StopCoroutines(b);
			if (!b.EnabledSent) return;
			b.EnabledSent = false;
			Send(b, "OnDisable");
		}

		// Destruction

		internal static void Destroy(Object o, bool now)
		{
			if (o is null || o.Destroyed) return;
			GameObject g = o as GameObject ?? (o as Component)?.Go;
			if (o.IsAsset || (g is not null && g.Template))
			{
				Debug.LogWarning("Destroying assets is not permitted to avoid data loss: " + o.name);
				return;
			}
			if (now) DestroyNow(o);
			else if (!Pending.Contains(o)) Pending.Add(o);
		}

		internal static void ProcessDestroys()
		{
			while (Pending.Count > 0)
			{
				Object[] batch = Pending.ToArray();
				Pending.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
		}

		static void DestroyNow(Object o)
		{
			if (o.Destroyed) return;
			if (o is GameObject g)
			{
				SendDestroy(g);
				if (g.Destroyed) return;
				MarkDestroyed(g);
				if (g.Tr.Parent is not null) g.Tr.Parent.Children.Remove(g.Tr);
				AllObjects.RemoveAll(x => x.Destroyed);
			}
			else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
			else if (o is Component c)
			{
				if (c is MonoBehaviour b) Finish(b);
				c.Go.Components.Remove(c);
				c.Destroyed = true;
			}
			else o.Destroyed = true;
		}

		static void Finish(MonoBehaviour b)
		{
			Disable(b);
			if (b.Awoken) Send(b, "OnDestroy");
		}

		static void SendDestroy(GameObject g)
		{
			foreach (Component c in g.Components.ToArray())
				if (c is MonoBehaviour b && !b.Destroyed) Finish(b);
			foreach (Transform t in g.Tr.Children.ToArray()) SendDestroy(t.Go);
		}

		static void MarkDestroyed(GameObject g)
		{
			g.Destroyed = true;
			foreach (Component c in g.Components)
			{
				c.Destroyed = true;
				if (c is MonoBehaviour b) StopCoroutines(b);
			}
			foreach (Transform t in g.Tr.Children) MarkDestroyed(t.Go);
		}

		// Frames

		internal static void Frame(float dt)
		{
			FrameCount++;
			Time.Now += dt;
			Time.Delta = dt;
			foreach (WWW w in Requests.ToArray())
				if (FrameCount >= w.ReadyFrame)
				{
					Requests.Remove(w);
					w.Complete();
				}
			RunStarts();
			_fixedAccum += dt;
			// Fixed steps are not capped: a large dt runs as many FixedUpdate passes as fit into
			// it. Unity limits the time taken per frame with Time.maximumDeltaTime.
			while (_fixedAccum >= Time.FixedStep - 1e-6)
			{
				_fixedAccum -= Time.FixedStep;
				Time.FixedNow += Time.FixedStep;
				Time.InFixed = true;
				foreach (MonoBehaviour b in Behaviours())
					if (Runs(b)) Send(b, "FixedUpdate");
				Time.InFixed = false;
			}
			RunStarts();
			foreach (MonoBehaviour b in Behaviours())
				if (Runs(b)) Send(b, "Update");
			// No LateUpdate is sent. Unity sends it to each running behaviour after Update and
			// after the coroutines that resume with null.
			RunCoroutines();
			ProcessDestroys();
		}

		static bool Runs(MonoBehaviour b)
		{
			return b.Started && b.Enabled && !b.Destroyed && b.Go.Live;
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour b in Behaviours())
				if (!b.Started && b.Awoken && b.Enabled && !b.Destroyed && b.Go.Live)
				{
					b.Started = true;
					Send(b, "Start");
				}
		}

		// Behaviours on active scene objects, in hierarchy order.
		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject g in AllObjects)
				if (g.Tr.Parent is null) Gather(g, list);
			return list;
		}

		static void Gather(GameObject g, List<MonoBehaviour> list)
		{
			if (!g.ActiveSelf || g.Destroyed) return;
			foreach (Component c in g.Components)
				if (c is MonoBehaviour b) list.Add(b);
			foreach (Transform t in g.Tr.Children) Gather(t.Go, list);
		}

		// Every live scene object: roots in creation order, then depth-first.
		internal static List<GameObject> SceneObjects()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject g in AllObjects)
				if (g.Tr.Parent is null) AddTree(g, list);
			return list;
		}

		static void AddTree(GameObject g, List<GameObject> list)
		{
			list.Add(g);
			foreach (Transform t in g.Tr.Children) AddTree(t.Go, list);
		}

		// Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine is null) return null;
			if (!owner.Go.Live)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(owner, routine);
			c.Step();
			if (!c.Done) Coroutines.Add(c);
			return c;
		}

		static void RunCoroutines()
		{
			foreach (Coroutine c in Coroutines.ToArray())
			{
				if (c.Done) continue;
				if (c.Owner.Destroyed || !c.Owner.Go.Live) c.Done = true;
				else if (c.Ready()) c.Step();
			}
			Coroutines.RemoveAll(c => c.Done);
		}

		internal static void StopCoroutines(MonoBehaviour b)
		{
			foreach (Coroutine c in Coroutines)
				if (ReferenceEquals(c.Owner, b)) c.Done = true;
		}

		// Destroys every scene object now and resets the world.
		internal static void Clear()
		{
			for (int pass = 0; pass < 3 && AllObjects.Count > 0; pass++)
			{
				foreach (GameObject g in AllObjects.ToArray())
					if (!g.Destroyed && g.Tr.Parent is null) DestroyNow(g);
				ProcessDestroys();
			}
			foreach (GameObject g in AllObjects) MarkDestroyed(g);
			AllObjects.Clear();
			Pending.Clear();
			Coroutines.Clear();
			Requests.Clear();
			FrameCount = 0;
			_fixedAccum = 0;
			Time.Reset();
			Input.Reset();
			Random.Reset();
			Camera.All.Clear();
			TouchScreenKeyboard.Reset();
			Prefabs.Reset();
			Resources.Reset();
		}
	}
}
