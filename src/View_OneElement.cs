/*
 * Shows one pictogram as a large image with its name in upper case and reads the name aloud. The
 * image handle is kept so Disable can release it, and AddToExpression appends the pictogram to the
 * main sentence bar and closes the view.
 */
using UnityEngine;
using UnityEngine.UI;

public class View_OneElement: SubView {
  public Image img;
  public Text txt;

  private ulong? imageID;

  private Pictogram currentPictogram;

  //--------------------------------------------
  // Instancja
  //--------------------------------------------

  private static View_OneElement instance;

  public static View_OneElement Instance{
    get{
      if(instance == null){
  			instance = Resources.FindObjectsOfTypeAll(typeof(View_OneElement))[0] as View_OneElement;
  		}
  		return instance;
    }
  }

  //--------------------------------------------
  // Metody skryptu
  //--------------------------------------------

  public static void Enable(Pictogram p){
    // Static entry point that acts on the singleton instance.
    Instance.Enable();

    Instance.imageID = ImageUtility.AddImage(p, Instance.img, null, ImageUtility.ImageSize._400);

    Instance.currentPictogram = p;
    SpeakerController.Read(p.GetName(), true);
    Instance.txt.text = p.GetName().ToUpper();

    Instance.gameObject.SetActive(true);
  }

  public override void Disable(){
    // The image is released only when Enable has stored a handle.
    if(imageID != null) { ImageUtility.RemoveImage(imageID); }

    base.Disable();
  }

  //--------------------------------------------
  // Wyrażenie
  //--------------------------------------------

  public void AddToExpression() {
    View_Main.Instance.sentenceBar.AddToBar(currentPictogram);
    Instance.Disable();
  }
}
