/*
 * One entry in the composer's layer list; its up, down and delete buttons pass the entry itself to
 * PictogramComposer, which finds the matching layer by it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    public class ImageLayerListElement : MonoBehaviour
    {
        public Button upBtn;
        public Button downBtn;
        public Image img;

        public void UpAction()
        {
            PictogramComposer.LayerUp(this);
        }
        public void DownAction()
        {
            PictogramComposer.LayerDown(this);
        }
        public void Delete()
        {
            PictogramComposer.DeleteLayer(this);
        }
    }
}
