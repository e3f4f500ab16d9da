/*
 * One draggable piece. At drag start it becomes the selected piece in PuzzleManager's static
 * state, leaves any place it occupied, and turns off raycasts on itself and on every other piece
 * so that the places underneath receive the drop. During the drag it follows the virtual pointer.
 * At drag end it triggers the result check, turns raycasts back on and clears the place
 * highlights. A second click within half a second on a placed piece sends it back to its scattered
 * start point.
 */
using UnityEngine;
using UnityEngine.UI;

public class PuzzlePiece : MonoBehaviour 
{
	public Transform container;
	public PuzzlePlace myPlace;
	public int ID;
	public int myColumn;
	public int myRow;
	public Vector3 startPlace;
	private Animator _animator;
	public Image background;
	public Image _image;
	[HideInInspector]
	public RectTransform _rectTransform;
	private float lastTimeClicked;

	void Start()
	{
		_animator = GetComponent<Animator>();
		_rectTransform = GetComponent<RectTransform>();
		// Start runs after Generate has positioned the piece, so this records the random scattered
		// position.
		startPlace = transform.localPosition;
	}

	public void GetMeBack()
	{
		transform.SetParent(container);
		transform.localPosition = startPlace;
        ResetParameters();
	}

	public void OnBeginDrag()
	{
        PuzzleManager.selected = true;
        // Hovered places preview this sprite through PuzzlePlace.PointerEnter.
        PuzzleManager._this.markedImage = _image.sprite;
        PuzzleManager.selectodOne = gameObject;
		PuzzleManager.selectedPiece = this;
		PuzzleManager._this.SetRaycastOn(ID, false);
		transform.SetParent(container);
        ResetParameters();
        ClearPlace();
		background.raycastTarget = false;
		_animator.SetBool("Up", true);
		transform.SetAsLastSibling();
	}

	public void OnDrag()
	{
		// Scaling by (1,1,0) keeps the pointer's x and y and sets z to zero.
		transform.position = Vector3.Scale(PELVIREX.VirtualMouse.Position, new Vector3(1,1,0));
	}

	public void EndDrag()
	{
		PuzzleManager._this.CheckResult();
		PuzzleManager._this.SetRaycastOn(-1, true);
	 	_animator.SetBool("Up", false);
		PuzzleManager.selected = false;
		PuzzleManager._this.ClearPlacesBackground();
	}

	public void OnClick()
	{
		// Compares against the previous click; the first click only records the time.
		if(Time.realtimeSinceStartup - lastTimeClicked < 0.5f)
		{
			if(myPlace != null)
			{
                myPlace.ClearBackground();
                ClearPlace();
				GetMeBack();
			}
		}

		lastTimeClicked = Time.realtimeSinceStartup;
	}

    private void ResetParameters()
    {
        // Undoes the stretch-to-fill anchors set by PuzzlePlace.OnDrop and makes the piece a
        // centered `miniSize` square again.
        _rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        _rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        _rectTransform.sizeDelta = new Vector2(PuzzleManager.miniSize, PuzzleManager.miniSize);
    }

    public void ClearPlace()
    {
        // Clears the link on both sides so that the place can accept another piece.
        if (myPlace != null)
        {
            myPlace.myPiece = null;
            myPlace = null;
        }
    }
}
