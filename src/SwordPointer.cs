using UnityEngine;

public class SwordPointer : MonoBehaviour
{

	#region Lazy Singleton

	private static SwordPointer instance;
	public Vector3 lastPointerPosition;
	public Vector2 direction;
	public Vector2 difference;
	TrailRenderer tRenderer;
	public bool isMooving;

	public static SwordPointer Instance{
		get{
			if(instance == null ){
				instance = Resources.FindObjectsOfTypeAll(typeof(SwordPointer))[0] as SwordPointer;
			}

			return instance;				
		}
	}

	#endregion

	public void Initalize()
    {
		tRenderer = gameObject.GetComponent<TrailRenderer> ();
		// Initalize must run before Clear, which uses the trail renderer.
		lastPointerPosition = Camera.main.ScreenToWorldPoint (PELVIREX.VirtualMouse.Position);
	}

    private void Update()
    {
        Vector2 v = PELVIREX.VirtualMouse.Position;
        // Positions outside the screen are skipped so the sword does not jump to the edge.
        if (v.x < 0 || v.x >= Screen.width || v.y < 0 || v.y >= Screen.height)
            return;
        Vector3 tmpPosition = Camera.main.ScreenToWorldPoint(PELVIREX.VirtualMouse.Position);
        difference = tmpPosition - lastPointerPosition;
        // When the pointer stays still the direction is zero.
        direction = difference.normalized;
        // Z is set to zero so the sword stays on the 2D plane.
        transform.position = Vector3.Scale(tmpPosition, new Vector3(1, 1, 0));
        isMooving = lastPointerPosition != tmpPosition; 
        lastPointerPosition = tmpPosition;
    }

    public void Clear(){
		tRenderer.Clear ();
	}

	void OnTriggerEnter2D(Collider2D collider)
    {
		ISlashable i = collider.GetComponent<ISlashable>();
		// Only a moving pointer slashes, so resting on an object does nothing.
		if(i!=null && isMooving)
        {
			i.Slash(collider.transform.position);
		}
	}


}
