/*
 * A grid slot that accepts the dragged piece. An empty slot makes the piece its child and
 * stretches it to fill the slot. An occupied slot first sends its current piece back to its start
 * point and then accepts the new one. While a drag is active, hovering shows the dragged sprite as
 * a preview.
 */
using UnityEngine;
using UnityEngine.UI;

public class PuzzlePlace : MonoBehaviour 
{
	public int ID;
	public PuzzlePiece myPiece;
	public int myColumn;
	public int myRow;
	private Image _image;

	void Start()
	{
		_image = GetComponent<Image>();
	}

	public void OnDrop()
	{
		if(myPiece == null)
		{
			if(PuzzleManager.selectodOne != null)
			{
				myPiece = PuzzleManager.selectodOne.GetComponent<PuzzlePiece>();
				myPiece.myPlace = this;
				PuzzleManager.selectodOne.transform.SetParent(transform);
				PuzzleManager.selectodOne.transform.localPosition = Vector3.zero;
				PuzzleManager.selectodOne.transform.localRotation = Quaternion.identity;
                myPiece._rectTransform.anchorMax = Vector2.one;
                myPiece._rectTransform.anchorMin = Vector2.zero;
                myPiece._rectTransform.sizeDelta = Vector2.zero;
            }
        }
		else
		{
			myPiece.GetMeBack();
            myPiece.ClearPlace();
            myPiece = null;
			// This call cannot loop again, because `myPiece` was just set to null.
			OnDrop();
		}
	}

	public void ClearBackground()
	{
		// Turns the slot back to the unmarked sprite after a hover preview.
		_image.sprite = PuzzleManager._this.unmarkedImage;
	}

	public void PointerEnter()
	{
		if(PuzzleManager.selected)
		{
			_image.sprite = PuzzleManager._this.markedImage;
		}
	}

	public void PointerExit()
	{
		if(PuzzleManager.selected)
		{
			ClearBackground();
		}
	}
}
