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
		// When a parent is disabled (this object itself stays active) it forces itself to
		// enableOnParentDisable, which is on by default; its own deactivation is left alone.
		if(gameObject.activeSelf && gameObject.activeSelf != enableOnParentDisable)
		{
			gameObject.SetActive(enableOnParentDisable);
		}
	}
}
