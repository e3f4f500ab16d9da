/*
 * Offers ways of adding a pictogram to a container: duplicating an existing one, importing one
 * from the PC, or creating a new one from the gallery, from the camera or blank for editing.
 * EnableFromContainer must be called first, because it stores the container ID and the callback
 * that InvokeAndDisable runs when the view closes. While the view is shown, the left menu's return
 * action points at InvokeAndDisable, and Disable clears it. The gallery and camera flows create
 * the pictogram before an image is chosen and keep its ID in lastInsertedID, so
 * AddPictogramCallback can remove it if the image step fails.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using PELVIREX;
using PELVIREX.UI.Dialogs;

public class View_NewPictogramType: SubView {

  /// <summary>
  /// Written by AddFromGallery and AddFromCamera and read by AddPictogramCallback; each new add
  /// overwrites it, so only the latest pictogram is tracked.
  /// </summary>
  private int lastInsertedID; //żeby wiedzieć co nie dodało się w prawidłowy sposób...
  private int containerID;

  /// <summary>
  /// Set by EnableFromContainer and run by InvokeDisableMethod; it may be null, so every call site
  /// checks it first.
  /// </summary>
  private VoidMethod disableEvent;


  //--------------------------------------------
  // Instancja
  //--------------------------------------------

  private static View_NewPictogramType instance;

  public static View_NewPictogramType Instance{
    get{
      if(instance == null){
  			// The first loaded instance found is cached; if none is loaded, indexing the empty
  			// array throws.
  			instance = Resources.FindObjectsOfTypeAll(typeof(View_NewPictogramType))[0] as View_NewPictogramType;
  		}
  		return instance;
    }
  }


  //--------------------------------------------
  // Metody skryptu
  //--------------------------------------------


  public void EnableFromContainer(VoidMethod disableEvent, int containerID=0){

    this.containerID = containerID;

    this.disableEvent = disableEvent;

    this.Enable();

    // From now on the left menu's back action closes this view and notifies the caller.
    View_LeftMenu.Instance.SetReturnMethod(InvokeAndDisable);
  }

  public void Duplicate(){
    // The limit is checked before the picker opens; when it is reached, only the information
    // dialog appears and nothing changes.
    if(!Data.CanCreate()) { Information.Create("Uwaga!", "Osigąnięto limit własnych symboli."); return; }

    // A local copy is captured so the callback uses the container ID from this call, even if a
    // later EnableFromContainer changes the field before the pick returns.
    int cID = containerID;
    View_PickElements.Instance.Enable(new List<PickerCategory>(){new PickerCategory(Data.pictograms.Values.ToList<Pictogram>(), "Piktogramy", ColorsController.Instance.picotgramColor)}, null, (o)=>{
      if(o != null){
        List<int> picked = o as List<int>;
        if(picked.Count > 0){
          // The question is asked only for a pictogram with children: the first answer passes
          // false and the second passes true. A pictogram without children always passes true.
          if(Data.pictograms[picked[0]].Children.Count > 0){
            PopUpYesNo.Create("Skopiować z zawartością?", ()=>{
              Data.pictograms[picked[0]].DuplicatePictogram(cID, false);
              InvokeAndDisable();
            }, ()=>{
              Data.pictograms[picked[0]].DuplicatePictogram(cID, true);
              InvokeAndDisable();
            });
          }else{
            Data.pictograms[picked[0]].DuplicatePictogram(cID, true);
            InvokeAndDisable();
          }
        }else{
          this.InvokeAndDisable();
        }
      }else{
        // A null result means the picker was cancelled. The view is shown again and the return
        // action is restored, because Disable after opening the picker had cleared it.
        this.Enable();
        View_LeftMenu.Instance.SetReturnMethod(InvokeAndDisable);
      }
    }, false, false, true, "Wybierz piktogram");
    // Disable runs right after the picker opens and clears the left menu's return action.
    this.Disable();
  }

  public void AddFromPC(){
    ImportLAN.Instance.Open(containerID, this.InvokeAndDisable);
  }

  public void AddFromGallery(){
    if(!Data.CanCreate()) { Information.Create("Uwaga!", "Osigąnięto limit własnych symboli."); return; }

    PopUpText.Create("Dodaj nowy piktogram:", "Podaj nazwę...", null, delegate(string text){
        // The pictogram already exists in the container before any image is picked.
        lastInsertedID = Data.AddPictogram(containerID);

        Data.pictograms[lastInsertedID].name = text;
        ImageEditor.SetImageFromGallery(Data.pictograms[lastInsertedID], AddPictogramCallback);
    });

  }
  /// <summary>
  /// On failure the pictogram created beforehand is removed; on success a statistic with empty
  /// details is sent. In both cases the caller is notified and the view closes.
  /// </summary>
  private void AddPictogramCallback(bool result){
    if(!result){
      Data.RemovePictogram(lastInsertedID);
    }else{
      ServerStatistics.Instance.AddStatistic("pictogram_add", "");
    }

    this.InvokeAndDisable();
  }

  public void AddFromCamera(){
    if(!Data.CanCreate()) { Information.Create("Uwaga!", "Osigąnięto limit własnych symboli."); return; }

    PopUpText.Create("Dodaj nowy piktogram:", "Podaj nazwę...", null, delegate(string text){
      lastInsertedID = Data.AddPictogram(containerID);

      Data.pictograms[lastInsertedID].name = text;
      ImageEditor.SetImageFromCamera(Data.pictograms[lastInsertedID], AddPictogramCallback);
    });
  }

  public void AddMyPictogram(){
    if(!Data.CanCreate()) { Information.Create("Uwaga!", "Osigąnięto limit własnych symboli."); return; }


    PopUpText.Create("Dodaj nowy piktogram:", "Podaj nazwę...", null, delegate(string text){
      // Unlike the gallery and camera flows, the blank pictogram is saved at once and never
      // removed. The view is disabled without running disableEvent, which runs only when the edit
      // view invokes the delegate.
      int id = Data.AddPictogram(containerID);
      Pictogram newP = Data.pictograms[id];

      newP.name = text;

      Data.Save();
      Disable();

      View_EditElement.Instance.EnableFromView(newP, delegate{
        if(disableEvent != null){ disableEvent(); }
      });

      ServerStatistics.Instance.AddStatistic("pictogram_add", text);
    });
  }


  //-------------------------------
  // Deaktywacja
  //-------------------------------

  private void InvokeDisableMethod(){
    if(disableEvent != null){
      disableEvent();
    }
  }

  public void InvokeAndDisable(){
    // The caller's callback runs before the view is disabled.
    this.InvokeDisableMethod();
    this.Disable();
  }

  public override void Disable(){
    base.Disable();

    // Clears the back action that EnableFromContainer and Duplicate pointed at InvokeAndDisable.
    View_LeftMenu.Instance.SetReturnMethod(null);
  }
}
