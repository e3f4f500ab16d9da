// Stand-in for the game engine's animation components: Animator keeps its parameters; Animation records that it
// played. Nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}

	public class RuntimeAnimatorController : Object
	{
	}

	public struct AnimatorStateInfo
	{
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public sealed class Animator : Behaviour
	{
		Dictionary<string, object> m_Params = new Dictionary<string, object>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		T Get<T>(string name) { object v; return m_Params.TryGetValue(name, out v) && v is T ? (T)v : default(T); }

		public void SetBool(string name, bool value) { m_Params[name] = value; }
		public bool GetBool(string name) { return Get<bool>(name); }
		public void SetInteger(string name, int value) { m_Params[name] = value; }
		public void SetTrigger(string name) { m_Params[name] = true; }
		public void Play(string stateName) { m_Params["state"] = stateName; }
	}

	public sealed class Animation : Behaviour
	{
		public bool isPlaying { get; private set; }
		/// <summary>
		/// Play only sets isPlaying, which then stays true, unlike Unity, which clears it when the
		/// clip ends.
		/// </summary>
		public bool Play() { isPlaying = true; return true; }
	}
}
