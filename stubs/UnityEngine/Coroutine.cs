// Stand-in for Unity's coroutines (Unity 4): YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float Seconds;

		public WaitForSeconds(float seconds)
		{
			Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour Owner;
		internal bool Done;
		readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		object _waiting;
		int _resumeFrame;
		double _resumeTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Owner = owner;
			_stack.Push(routine);
		}

		internal bool Ready()
		{
			if (Engine.FrameCount < _resumeFrame) return false;
			if (_waiting is WaitForSeconds) return Time.Now >= _resumeTime - 1e-6;
			if (_waiting is Coroutine c) return c.Done;
			if (_waiting is WWW w) return w.isDone;
			// AsyncOperation and WaitForEndOfFrame end up here and resume on the next frame. Unity
			// holds an AsyncOperation until it finishes, and resumes WaitForEndOfFrame late in the
			// same frame.
			return true;
		}

		// Runs the routine up to its next yield; a yielded IEnumerator runs as a sub-routine.
		internal void Step()
		{
			while (!Done)
			{
				IEnumerator top = _stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Engine.LogException(e);
					Done = true;
					return;
				}
				if (!more)
				{
					_stack.Pop();
					if (_stack.Count == 0) Done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator sub)
				{
					_stack.Push(sub);
					continue;
				}
				_waiting = y;
				_resumeFrame = Engine.FrameCount + 1;
				if (y is WaitForSeconds s) _resumeTime = Time.Now + s.Seconds;
				return;
			}
		}
	}
}
