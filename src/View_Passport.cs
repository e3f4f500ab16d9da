/*
 * Shows the user's passport: a title with the user name, a free-text description, an avatar, and
 * two bars of liked and disliked pictograms. The description and both bars are kept in a JSON file
 * at passportPath, which Enable loads and which Disable and every bar change overwrite. Each bar
 * keeps its element GameObjects in one list and their pictogram IDs in another; ActualizeIntList
 * rebuilds the IDs from the objects, and the picker receives them as preselection. The avatar is a
 * PNG named after the user ID: it is loaded asynchronously, replaced from the camera or gallery,
 * and uploaded to the server when not in demo mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.IO;

using PELVIREX;
using static PELVIREX.Native;
using PELVIREX.UI;
using PELVIREX.UI.Dialogs;

public class View_Passport : View {
  public Image avatar;
  public InputField description;
  public Text title;

  public Transform containerLike, containerNotLike; //prawy i lewy panel, gdzie dodaje się obrazki

  /// <summary>
  /// The bar elements created by AddToLikeBar and AddToNotLikeBar, in display order; SaveContent
  /// and ActualizeIntList read them.
  /// </summary>
  public List<GameObject> contentLike = new List<GameObject>(),
                          contentNotLike = new List<GameObject>();

  /// <summary>
  /// Mirrors of the content lists' pictogram IDs. They must be rebuilt with ActualizeIntList after
  /// each change, or the picker preselection and the read-aloud text go stale.
  /// </summary>
  private List<int> actualListLike = new List<int>(),
                    actualListNotLike = new List<int>();


  private static View_Passport instance;
	public static View_Passport Instance{
		get{
			if (instance == null){
				instance = Resources.FindObjectsOfTypeAll(typeof(View_Passport))[0] as View_Passport;
			}
			return instance;
		}
	}

  //------------------------------------------------------------------------
  // Metody widoku
  //------------------------------------------------------------------------

  public override void Enable(){
    base.Enable();

    LoadAvatar();

    // Cleared first, so that without a passport file the text from an earlier visit is not shown.
    description.text = "";

    title.text = string.Format(TextTranslationModule.GetWord("Witaj, nazywam się") + " <b>{0}</b>", UserConfig.USER_NAME);

    LoadContent(); //umieszcza obrazki z pliku (jeśli istnieje).
    // Runs after LoadContent, so the ID lists match the elements just loaded.
    ActualizeIntList(actualListLike, contentLike);
    ActualizeIntList(actualListNotLike, contentNotLike);
  }

  public override void Disable(){
    base.Disable();

    // SaveContent reads the element objects, not these ID lists, so clearing them first does not
    // affect the saved file.
    actualListLike.Clear();
    actualListNotLike.Clear();

    // Must run before the CompleteClear calls below; otherwise the bars would be saved empty.
    SaveContent();
    ClearAvatar();

    Extensions.CompleteClear(contentLike, true);
    Extensions.CompleteClear(contentNotLike, true);

    SpeakerController.Silencio();
  }


  //------------------------------------------------------------------------
  // Czytanie
  //------------------------------------------------------------------------

  public void ReadTitle(){
    SpeakerController.Read(TextTranslationModule.GetWord("Witaj, nazywam się") + " " + UserConfig.USER_NAME);
  }

  public void ReadTopBar(){
    string textToRead = "";
    // Builds a space-separated list of names: for pictograms named apple and ball, the spoken text
    // is the translated word for "Lubię" followed by " apple ball".
    foreach(int p in actualListLike){
      textToRead += " " + Data.pictograms[p].GetName();
    }
    if(actualListLike.Count > 0){
      SpeakerController.Read(TextTranslationModule.GetWord("Lubię") + textToRead);
    }else{
      // An empty bar shows a toast instead of speaking.
      Toast.Create("Brak tekstu do przeczytania.");
    }
  }
  public void ReadBottomBar(){
    string textToRead = "";
    foreach(int p in actualListNotLike){
      textToRead += " " + Data.pictograms[p].GetName();
    }
    if(actualListNotLike.Count > 0){
      SpeakerController.Read(TextTranslationModule.GetWord("Nie lubię") + textToRead);
    }else{
      Toast.Create("Brak tekstu do przeczytania.");
    }
  }

  public void ReadInputField(){
    SpeakerController.Read(description.text);
  }



  //------------------------------------------------------------------------
  // Przygotowanie widoku
  //------------------------------------------------------------------------

  private void LoadContent(){


    if(System.IO.File.Exists(UserConfig.passportPath)){
      JSONObject details = new JSONObject(File.ReadAllText(UserConfig.passportPath), -2, false, false);

      if(!details.IsNull){

        description.text = details["description"].str; //wczytanie treści

        //likes
        if(details.HasField("pictogramsLike") && !details["pictogramsLike"].IsNull && details["pictogramsLike"].list.Count > 0 ){
          foreach(JSONObject obj in details["pictogramsLike"].list){ //lista id obrazków, które strona lubi
            // IDs are stored as JSON numbers and cast back to int. Any ID no longer in
            // Data.pictograms is skipped, so it is also left out of the next save.
            if(Data.pictograms.ContainsKey((int)obj.f)){
              this.AddToLikeBar(Data.pictograms[(int)obj.f]);
            }
          }
        }
        //not likes
        if(details.HasField("pictogramsNotLike") && !details["pictogramsNotLike"].IsNull && details["pictogramsNotLike"].list.Count > 0 ){
          foreach(JSONObject obj in details["pictogramsNotLike"].list){ //lista id obrazków, których strona nie lubi
            if(Data.pictograms.ContainsKey((int)obj.f)){
              this.AddToNotLikeBar(Data.pictograms[(int)obj.f]);
            }
          }
        }
      }
    }
  }

  //--------------------------------------------------------------------------
  // ZMIANA NAZWY
  //--------------------------------------------------------------------------

  public void ChangeName(){
    InputFieldObj nameObj = Settings.GetInputFieldObj("name");

    // When no "name" setting exists, an empty hidden one is created first, so nameObj is not null
    // below.
    if(nameObj == null){
      Settings.AddInputFieldObj(new InputFieldObj("name", "", InputFieldObj.InputFieldType.Name), "hidden");
      nameObj = Settings.GetInputFieldObj("name");
    }

    PopUpText.Create("Zmień swoją nazwę:", nameObj.value, null, delegate(string s){
      // Nothing is changed or sent unless the entered name differs from the stored one.
      if(s != nameObj.value){
        UserConfig.USER_NAME = nameObj.value = s;
        this.title.text = TextTranslationModule.GetWord("Witaj, nazywam się") + " " + UserConfig.USER_NAME;
        Settings.AddInputFieldObj(nameObj, "hidden");
        Settings.Save();

        if(!CyrorixDemo.IsDemo()){
          WWWForm form = new WWWForm();
          form.AddField("id", UserConfig.USER_ID);
          form.AddField("name", s);

          // The server reply is ignored, so a failed rename is not reported.
          ServerManager.SendForm(form, ServerManager.mainPath+"ChangeName", false, delegate(bool success, object data){
          });
        }

        Config_CYRORIX.MarkChanges();
      }
    }, nameObj.value, 0, 40);
  }


  //--------------------------------------------------------------------------
  // LIKES
  //--------------------------------------------------------------------------

  public void AddLikeElement(){
    // The current IDs are passed as preselection. The view is only hidden, so its bars stay intact
    // until PickLikeCallback shows it again.
    View_PickElements.Instance.Enable(new List<PickerCategory>(){new PickerCategory(Data.pictograms.Values.ToList<Pictogram>(), "Piktogramy", ColorsController.Instance.picotgramColor)}, actualListLike, PickLikeCallback, true, false, true, "Wybierz piktogramy");
    Hide();
  }

  public void AddNotLikeElement(){
    View_PickElements.Instance.Enable(new List<PickerCategory>(){new PickerCategory(Data.pictograms.Values.ToList<Pictogram>(), "Piktogramy", ColorsController.Instance.picotgramColor)}, actualListNotLike, PickNotLikeCallback, true, false, true, "Wybierz piktogramy");
    Hide();
  }

  private void PickLikeCallback(object o){
    this.Show();
    // The picker result replaces the whole list, and an empty result leaves it empty; a null
    // result (the picker cancelled) keeps it.
    if(o != null){
      // The bar is rebuilt from scratch: with 3 and 7 shown and a result of 7 and 9, all elements
      // are destroyed, 7 and 9 are created, and actualListLike becomes [7, 9].
      Extensions.CompleteClear(contentLike, true);
      List<int> choosenIDs = o as List<int>;

      if(choosenIDs != null && choosenIDs.Count > 0){
        foreach(int id in choosenIDs){
          AddToLikeBar(Data.pictograms[id]);
        }
      }
      ActualizeIntList(actualListLike, contentLike);
      Config_CYRORIX.MarkChanges();
    }
    // The left menu is pointed back at this view and the file is rewritten even after a cancel.
    View_LeftMenu.Instance.SetActiveMenu(this);
    SaveContent();
  }
  private void PickNotLikeCallback(object o){
    this.Show();
    if(o != null){
      Extensions.CompleteClear(contentNotLike, true);
      List<int> choosenIDs = o as List<int>;

      if(choosenIDs != null && choosenIDs.Count > 0){
        foreach(int id in choosenIDs){
          AddToNotLikeBar(Data.pictograms[id]);
        }
      }
      ActualizeIntList(actualListNotLike, contentNotLike);
      Config_CYRORIX.MarkChanges();
    }
    View_LeftMenu.Instance.SetActiveMenu(this);
    SaveContent();
  }

//zmiana ID do zapisania
  private void ActualizeIntList(List<int> likeList, List<GameObject> contentList){
    // Rebuilt from scratch in bar order; every element's myObject is read as an IPictogramElement.
    likeList.Clear();
    foreach(GameObject o in contentList){
      likeList.Add((o.GetComponent<ContainerElement>().myObject as IPictogramElement).GetPictogramID());
    }
  }

  private void SaveContent(){
    // The whole file is replaced on every call. IDs come from the live elements rather than the ID
    // lists, so the result is correct even after Disable has cleared those lists.
    JSONObject details = new JSONObject();

    details.AddField("description", description.text);

      JSONObject likes = new JSONObject();
      foreach(GameObject o in contentLike){
        likes.Add((o.GetComponent<ContainerElement>().myObject as IPictogramElement).GetPictogramID());
      }
      details.AddField("pictogramsLike", likes);

      JSONObject notLikes = new JSONObject();
      foreach(GameObject o in contentNotLike){
        notLikes.Add((o.GetComponent<ContainerElement>().myObject as IPictogramElement).GetPictogramID());
      }
      details.AddField("pictogramsNotLike", notLikes);

    IO.SaveToFile(UserConfig.passportPath, details.ToString());
  }


  public void AddToLikeBar(Pictogram su){
    // Elements come from the image-only prefab, with the text hidden and clicks going to
    // OnClickLikeMethod.
    GameObject o = GameObject.Instantiate(PictogramTypes.Instance.onlyImage, containerLike);
    o.transform.localScale = Vector3.one;

    o.name = su.GetName();

    o.GetComponent<ContainerElement>().textIsHidden = true;

    o.GetComponent<ContainerElement>().respectHierarchy = false;
    o.GetComponent<ContainerElement>().Init(su, null, OnClickLikeMethod);

    // The preferred width is set to the bar's current height, making each element square: in a bar
    // 120 units tall, each element is 120 wide.
    o.AddComponent<LayoutElement>().preferredWidth = containerLike.GetComponent<RectTransform>().rect.height;
    contentLike.Add(o);
  }

  public void AddToNotLikeBar(Pictogram su){
    GameObject o = GameObject.Instantiate(PictogramTypes.Instance.onlyImage, containerNotLike);
    o.transform.localScale = Vector3.one;

    o.name = su.GetName();

    o.GetComponent<ContainerElement>().textIsHidden = true;

    o.GetComponent<ContainerElement>().respectHierarchy = false;
    o.GetComponent<ContainerElement>().Init(su, null, OnClickNotLikeMethod);

    o.AddComponent<LayoutElement>().preferredWidth = containerNotLike.GetComponent<RectTransform>().rect.height;
    contentNotLike.Add(o);
  }

  private void OnClickLikeMethod(object o){
    // Removal runs only in the second callback of the dialog; the first is null.
    PopUpYesNo.Create("Usunąć piktogram z listy?", null, delegate{
      ContainerElement cl = o as ContainerElement;

      cl.Clear();
      // Unity destroys the object at the end of the frame, so the reference is still valid for the
      // Remove call below.
      GameObject.Destroy(cl.gameObject);
      contentLike.Remove(cl.gameObject);
      // The ID list is refreshed and the file saved, so the removal takes effect at once.
      ActualizeIntList(actualListLike, contentLike);
      SaveContent();
    });
  }

  private void OnClickNotLikeMethod(object o){
    PopUpYesNo.Create("Usunąć piktogram z listy?", null, delegate{
      ContainerElement cl = o as ContainerElement;

      cl.Clear();
      GameObject.Destroy(cl.gameObject);
      contentNotLike.Remove(cl.gameObject);
      ActualizeIntList(actualListNotLike, contentNotLike);
      SaveContent();
    });
  }


  //--------------------------------------------------------------------------
  // AVATAR
  //--------------------------------------------------------------------------

  private void LoadAvatar(){
    // The file is read only when it exists and no sprite is set yet.
    if(System.IO.File.Exists(UserConfig.avatarPath+UserConfig.USER_ID+".png")){
      if(this.avatar.sprite == null){
        this.avatar.enabled = true;

        IO.AddRequest(UserConfig.avatarPath+UserConfig.USER_ID+".png", delegate(byte[] bytes, object o){
          // Any previous sprite and texture are destroyed before the new ones are created.
          ClearAvatar();

          // The 1x1 size is a placeholder; LoadImage resizes the texture to the decoded image.
          Texture2D tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
          tex.LoadImage(bytes);
          this.avatar.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        });
      }
    }
  }

  public void AddAvatar(){
    List<object> list = new List<object>(); //tworzę panel, na którym są wszystkie przyciski
    GameObject o = GameObject.Instantiate(View_EditElement.Instance.listVerticalPrefab);
    o.GetComponent<ListVerticalTextElement>().Initialize("Aparat", delegate(object pass){
      AddAvatarFromCam();
    }, true);
    list.Add(o);
    o = GameObject.Instantiate(View_EditElement.Instance.listVerticalPrefab);
    o.GetComponent<ListVerticalTextElement>().Initialize("Galeria", delegate(object pass){
      AddAvatarFromFile();
    }, true);
    list.Add(o);

    // Offers two entries, camera and gallery, which both end in AddAvatarCallback.
    ListController.Create("Dodaj zdjęcie", list, null, false, true);
  }
  private void AddAvatarFromFile(){
    LoadImage.FromGallery(AddAvatarCallback);
  }
  private void AddAvatarFromCam(){
    LoadImage.FromCamera(AddAvatarCallback);
  }

  //tworzy i zapisuje
  private void AddAvatarCallback(Texture2D texture){
    // The old file is deleted before the texture is checked, so a null or empty texture leaves no
    // avatar file and nothing new is saved.
    if(System.IO.File.Exists(UserConfig.avatarPath+UserConfig.USER_ID+".png")){ System.IO.File.Delete(UserConfig.avatarPath+UserConfig.USER_ID+".png"); }

    if(texture != null && texture.width > 0 && texture.height > 0){
      // The target size comes from UICalc.MatchAspectUpToWidth with 200 as the width argument, and
      // the texture is scaled in place to it.
      Vector2 size = UICalc.MatchAspectUpToWidth(texture.width, texture.height, 200);

      CommonManager.Coroutine(delegate{
        TextureScale.Scale(texture, (int)size.x, (int)size.y, FilterMode.Trilinear);

        // The sprite is built after scaling, so its rect uses the new dimensions.
        this.avatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

        // The same PNG bytes are saved locally and, outside demo mode, uploaded; the server reply
        // is ignored.
        byte[] pngBytes = texture.EncodeToPNG();
        IO.SaveToFile(UserConfig.avatarPath+UserConfig.USER_ID+".png", pngBytes);

        if(!CyrorixDemo.IsDemo()){
          WWWForm form = new WWWForm();
          form.AddField("id", UserConfig.USER_ID);
          form.AddBinaryData("photo", pngBytes);

          ServerManager.SendForm(form, ServerManager.mainPath+"AddAvatar", false, delegate(bool success, object data){
          });
        }
      });

    }
  }

  private void ClearAvatar(){
    if(avatar.sprite != null){
      if(avatar.sprite.texture != null){
        // The texture is destroyed first, while the sprite is still there to reach it through.
        GameObject.Destroy(avatar.sprite.texture);
      }
      GameObject.Destroy(avatar.sprite);
      // The image is hidden until LoadAvatar enables it again.
      this.avatar.enabled = false;
    }

  }
}
