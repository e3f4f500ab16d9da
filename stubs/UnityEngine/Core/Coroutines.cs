// Stand-in for the game engine's coroutine yield types (WaitForSeconds, WaitForEndOfFrame, WaitUntil, ...),
// CustomYieldInstruction, AsyncOperation and Coroutine. The scheduler lives in Engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		public virtual bool isDone { get { return m_IsDone; } }
		/// <summary>
		/// Progress is only ever 0 or 1 here, while Unity's AsyncOperation reports fractions in
		/// between as the operation runs.
		/// </summary>
		public virtual float progress { get { return m_IsDone ? 1f : 0f; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal const int WaitNextFrame = 0, WaitSeconds = 1, WaitEndOfFrame = 2, WaitCoroutine = 3, WaitAsync = 4;

		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal int m_WaitKind;
		internal int m_WaitFrame;
		internal float m_WaitTime;
		internal Coroutine m_WaitCo;
		internal AsyncOperation m_WaitOp;

		internal Coroutine() { }
	}
}
