/*
 * Follows the virtual pointer in world space each frame, records its movement vector and
 * direction, and slashes any ISlashable trigger it touches while moving. Initalize must run before
 * Clear, since only it fetches the trail renderer.
 */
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
		// Seeds lastPointerPosition so the first frame's difference is measured from the real
		// pointer and not from the origin.
		lastPointerPosition = Camera.main.ScreenToWorldPoint (PELVIREX.VirtualMouse.Position);
	}

    private void Update()
    {
        Vector2 screenPosition = PELVIREX.VirtualMouse.Position;
        // For an off-screen pointer, the frame is skipped and all state, including
        // lastPointerPosition, stays unchanged.
        if (screenPosition.x < 0 || screenPosition.x >= Screen.width || screenPosition.y < 0 || screenPosition.y >= Screen.height)
            return;
        Vector3 pointerPosition = Camera.main.ScreenToWorldPoint(PELVIREX.VirtualMouse.Position);
        difference = pointerPosition - lastPointerPosition;
        // When the pointer stays still the direction is zero.
        direction = difference.normalized;
        // Scaling by (1, 1, 0) keeps the pointer on the z = 0 plane.
        transform.position = Vector3.Scale(pointerPosition, new Vector3(1, 1, 0));
        isMooving = lastPointerPosition != pointerPosition; 
        lastPointerPosition = pointerPosition;
    }

    public void Clear(){
		tRenderer.Clear ();
	}

	void OnTriggerEnter2D(Collider2D collider)
    {
		ISlashable slashable = collider.GetComponent<ISlashable>();
		// A stationary pointer never slashes; isMooving reflects the most recent Update.
		if(slashable!=null && isMooving)
        {
			slashable.Slash(collider.transform.position);
		}
	}


}
