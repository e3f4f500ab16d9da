/*
 * If a puzzle piece is selected, a drop calls its GetMeBack.
 */
using UnityEngine;

public class DropCollector : MonoBehaviour
{
    public void OnDrop()
    {
        if (PuzzleManager.selectedPiece != null)
        {
            PuzzleManager.selectedPiece.GetMeBack();
        }
    }
}
