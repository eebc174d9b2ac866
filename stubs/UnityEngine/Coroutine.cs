// Stand-in for UnityEngine.Coroutine: a running routine of a MonoBehaviour (nested IEnumerators on a stack).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitingOn;
		float resumeTime;
		int yieldFrame;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			stack.Push(routine);
		}

		internal void Stop()
		{
			done = true;
			stack.Clear();
		}

		// Whether what the routine waits on is over (checked once per frame, after Update).
		internal bool Ready()
		{
			if (Time.frameCount <= yieldFrame)
				return false;
			if (waitingOn == null)
				return true;
			if (waitingOn is WaitForSeconds)
				return Time.time >= resumeTime;
			Coroutine c = waitingOn as Coroutine;
			if (c != null)
				return c.done;
			AsyncOperation op = waitingOn as AsyncOperation;
			if (op != null)
				return op.isDone;
			return true;
		}

		// Runs the routine up to its next wait (or its end).
		internal void Step()
		{
			while (!done && stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (done)
					return;
				if (!moved)
				{
					stack.Pop();
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					stack.Push(nested);
					continue;
				}
				waitingOn = y;
				yieldFrame = Time.frameCount;
				WaitForSeconds w = y as WaitForSeconds;
				if (w != null)
					resumeTime = Time.time + w.seconds;
				return;
			}
			done = true;
		}
	}
}
