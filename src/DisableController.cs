using UnityEngine;

public class DisableController : MonoBehaviour {

	public string id;
	public bool enableOnParentDisable = true;

	public void DeactivateGameObject()
	{
		gameObject.SetActive(false);
	}

	public void OnDisable()
	{
		// When this object is disabled it forces itself back to enableOnParentDisable, which is on
		// by default.
		if(gameObject.activeSelf != enableOnParentDisable)
		{
			gameObject.SetActive(enableOnParentDisable);
		}
	}
}
