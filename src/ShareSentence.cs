/*
 * Shares the current sentence as an image, and moves pictograms dropped here to the end of the
 * sentence bar. Share renders a duplicate of content 1000 pixels high on a grey background, with
 * an option to destroy its "Suggestions" object. The texture and the sentence text then go to the
 * native share dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine.Events;

public class ShareSentence : DropArea {
    public RectTransform content;
    public void Share() {
        if (View_Main.Instance.sentenceBar.content.Count == 0) {
            Information.Create(MyExtensions.LangGet("information"), "Wyrażenie jest puste.", null, Information.InfoType.Info);
            return;
        }
        RenderCanvas rendCanv = Instantiate(UniversalElements.Instance.rectRenderPrefab).GetComponent<RenderCanvas>();
        rendCanv.cam.backgroundColor = Color.gray;
        rendCanv.Render(RenderCanvas.Dimension.Height, 1000, ShareReady, content,true,
            RenderCanvas.Content.Duplicate, new RenderCanvasOption("Suggestions", RenderCanvasOption.Option.destroyGameObject));
    }

    void ShareReady(Texture2D tex) {
        PELVIREX.Native.Share.Image(tex, View_Main.Instance.sentenceBar.GetSentence(), MyExtensions.LangGet("sharing"), () => {
            // The texture is destroyed only once sharing has finished with it.
            Destroy(tex);
        });
    }
    public override void OnDrop(GameObject target) {
        base.OnDrop(target);
        View_Main.Instance.sentenceBar.MoveToEnd(target);
    }
}
