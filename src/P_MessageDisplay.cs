/*
 * When enabled, this view moves the main sentence bar's content into its own grid container and
 * sizes its cells from columns. When disabled, it moves the content back to the bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class P_MessageDisplay : View
{
    public Transform parentContainer;
    public int columns = 8;

    public override void Enable()
    {
        base.Enable();
        View_Main.Instance.sentenceBar.content.SetParents(parentContainer);
        parentContainer.GetComponent<GridLayoutGroup>().SetCellSize(columns, 1);
    }

    public override void Disable()
    {
        base.Disable();
        View_Main.Instance.sentenceBar.content.SetParents(View_Main.Instance.sentenceBar.container);
    }
}
