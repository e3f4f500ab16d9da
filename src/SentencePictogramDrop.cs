/*
 * Dropping an element here clears its ContainerElement and removes it from the sentence bar.
 */
using UnityEngine;

public class SentencePictogramDrop : DropArea
{
    public override void OnDrop(GameObject target)
    {
        base.OnDrop(target);

        if(target.GetComponent<ContainerElement>() != null)
            target.GetComponent<ContainerElement>().Clear();

        View_Main.Instance.sentenceBar.Remove(target);
    }
}
