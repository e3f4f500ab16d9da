/*
 * Base panel whose Enable, Disable and IsActive map onto its GameObject's active state.
 */
using UnityEngine;

public class SubView : MonoBehaviour {
	public bool IsActive(){
		return gameObject.activeSelf;
	}
	public virtual void Enable ()
    {
		gameObject.SetActive (true);
	}

	public virtual void Disable ()
    {
		gameObject.SetActive (false);
	}
}
