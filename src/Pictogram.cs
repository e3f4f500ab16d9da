 /*
  * Models pictograms as nodes of a graph held by id in the shared Data.pictograms, with parent and
  * child links kept on both sides, and adds the Verb, Noun and Adjective grammar holders that
  * convert to and from JSON. Edits go through Data.customData: pictograms for which Data.IsCustom
  * is true are changed in place, while for others added parents and synonyms are also recorded in
  * customData.changes. Grammar forms live in customData's Verbs, Nouns and Adjectives maps, keyed
  * by pictogram id. Most mutators end with Data.Save. Image, threshold and size lookups fall back
  * through altImagePic to a descendant's image when the pictogram has no usable image of its own.
  */
 using System.Collections;
 using System.Collections.Generic;
 using UnityEngine;
 using System;
 using System.IO;
using System.Linq;

 [Serializable]
 public class Pictogram: IPictogramElement,PELVIREX.IInitData{
     public int id;
     public string name;
     public string englishName;
     public string description;
     public string adnotations;
     public string image;
     /// <summary>
     /// Only returned by GetTreshold while this pictogram's own small image file exists; otherwise
     /// the alternate or default threshold is used.
     /// </summary>
     public float image_treshold;
     public int type;
     /// <summary>
     /// Byte lengths of the image files; GetSmllstImgSize reads the first entry and GetBgstImgSize
     /// the last, both returning 0 when the list is null or empty.
     /// </summary>
     public List<int> imagesizes;

     public int oryginalID;
     public string author;
     public string version;
     /// <summary>
     /// Private but marked SerializeField, so JsonUtility still writes and reads it in GetJson and
     /// the JSON constructor; callers get copies through GetSynonyms.
     /// </summary>
     [SerializeField] private List<string> Synonyms = new List<string>();
     public Dictionary<int,int> Suggestions = new Dictionary<int, int>();

     /// <summary>
     /// Ids of parent pictograms, looked up in Data.pictograms; AddParentApply and
     /// RemoveParentApply keep this list matched with each parent's Children.
     /// </summary>
     public List<int> Parents = new List<int>();

     /// <summary>
     /// Ordered ids of child pictograms; the order is what ChangeOrder swaps and saves into
     /// customData.order.
     /// </summary>
     public List<int> Children = new List<int>();
      
     /// <summary>
     /// GetChildren and GetChildrenInits skip children with this false when asked for visible ones
     /// only; Copy always sets it back to true.
     /// </summary>
     public bool visible = true;

    public Pictogram()
     {}

     public Pictogram(JSONObject json)
     {
         // JsonUtility overwrites only fields it can serialize. Dictionary fields such as
         // Suggestions are not handled by it, and the private altImagePic is not serialized, so
         // those keep their initial values here.
         JsonUtility.FromJsonOverwrite(json.ToString(), this);
     }

    #region alt image
    /// <summary>
    /// Id of a descendant whose image stands in when this pictogram has none; set by
    /// FindImageInChildren and followed by GetImage, GetTreshold and GetImagesizes.
    /// </summary>
    private int? altImagePic = null;
    public int? AltImagePic
    {
        get { return altImagePic; }
        set { altImagePic = value; }
    }
    #endregion

    #region JSON, Controll, reference

    /// <summary>
    /// Set identyfikator of origin
    /// </summary>
    /// <param name="id">Id</param>
    public void SetOryginalID(int id)
     {
         // Sets both the working id and oryginalID, then stamps the author from the USER_ID
         // preference and a fresh version string, so a copy or new child starts as a new authored
         // item.
         this.id = id; 
         oryginalID = id;
         author = PlayerPrefs.GetString("USER_ID");
         version = PELVIREX.CommonManager.GetUniqueString();
    }

    /// <summary>
    /// Get JSON
    /// </summary>
    /// <param name="noChildren">Exclude children</param>
    /// <param name="noParents">Exclude parents</param>
    /// <returns></returns>
    public JSONObject GetJson(bool noChildren = false, bool noParents = false)
     {
         // JsonUtility serializes public and [SerializeField] fields only, so this export carries
         // no alt image link. The flags strip the tree links so the result can be attached somewhere
         // else.
         JSONObject json = new JSONObject(JsonUtility.ToJson(this));
         // Removing the link fields lets the JSON be attached under another parent without
         // bringing the old tree links.
         if (noChildren) json.RemoveField("Children");
         if (noParents) json.RemoveField("Parents");
         
         return json;
     }


     /// <summary>
     /// Get list of children
     /// </summary>
     /// <param name="onlyVisibles">If true, return only visible pictograms</param>
     /// <returns></returns>
     public List<Pictogram> GetChildren(bool onlyVisibles = false)
     {
         List <Pictogram>  list = new List<Pictogram>();
         for (int i = 0; i < Children.Count; i++)
         {
             // Each child id must be a key of Data.pictograms; the list keeps the order of
             // Children.
             Pictogram child = Data.pictograms[Children[i]];
             if (onlyVisibles == false || child.visible)
             {
                 list.Add(child);
             }
         }
         return list;
     }

    /// <summary>
    /// Get identyfikator
    /// </summary>
    /// <returns></returns>
    public int GetID()
    {
        return id;
    }

    /// <summary>
    /// Get list of children
    /// </summary>
    /// <param name="onlyVisibles">If true, return only visible pictograms</param>
    /// <returns></returns>
    public List<object> GetChildrenInits(bool onlyVisibles = false)
    {
        // Same filter as GetChildren, returned as objects.
        List<object> list = new List<object>();
        for (int i = 0; i < Children.Count; i++)
        {
            Pictogram child = Data.pictograms[Children[i]];
            if (onlyVisibles == false || child.visible)
            {
                list.Add(child);
            }
        }
        return list;
    }


    /// <summary>
    /// Get pictograms from children
    /// </summary>
    /// <returns>List</returns>
    public List<Pictogram> GetPictograms()
     {
         
         // Unlike GetChildren there is no visibility filter here; every child is returned in
         // Children order.
         List<Pictogram> tempList = new List<Pictogram>();
         for (int i = 0; i < Children.Count; i++)
         {
             tempList.Add(Data.pictograms[Children[i]]);
         }
         return tempList;
     }

     #endregion

     #region CreateController
     /// <summary>
     /// Creates a new child
     /// </summary>
     /// <returns>New child identificator</returns>
     public int AddNewChild()
     {
         // The id comes from the custom counter, then the new pictogram is registered in both the
         // global and the custom maps before AddParent links it, because AddParent checks that the
         // parent exists in Data.pictograms.
         int newID = Data.customData.GetCounter();
         Pictogram pic = new Pictogram();
         pic.SetOryginalID(newID);
         Data.pictograms.Add(newID, pic);
         Data.customData.customPictograms.Add(pic.id, pic);
         pic.AddParent(id);
         return pic.id;
     }

     /// <summary>
     /// Creates a new child
     /// </summary>
     /// <returns>New child identificator</returns>
     public int AddNewChild(JSONObject json, Texture2D texture=null, bool newAuthor = true)
     {
         // The tree links from the source JSON are dropped so the new child starts with no parents
         // or children except the one AddParent adds below.
         json.RemoveField("Children");
         json.RemoveField("Parents");

         int newID = Data.customData.GetCounter();
         Pictogram pic = new Pictogram(json);
        // With newAuthor the author, version and oryginalID are reset; otherwise the ones read
        // from the JSON stay and only the working id changes.
        if (newAuthor)
        {
            pic.SetOryginalID(newID);
        }
        else
        {
            pic.id = newID;
        }
         
         Data.pictograms.Add(newID, pic);
         Data.customData.customPictograms.Add(pic.id, pic);
         pic.AddParent(id);
         // The texture is applied after registration so ImageEditor works on a pictogram that
         // already has its final id.
         if (texture != null)
         {
             ImageEditor.SetImage(pic, texture);
         }
         return pic.id;
     }

    public long GetResourceSize()
    {
        // Sums the smallest image file, the best available image up to the largest size, and the
        // JSON without tree links; the second file is only counted when the first one exists.
        long resultSize = 0;
        string img = GetImage();
        string path = ImageUtility.GetImagePath(img, ImageUtility.ImageSize._50);
        if (path != null)
        {
            FileInfo fi = new FileInfo(path);
            resultSize += fi.Length;
            path = ImageUtility.GetBestImagePath(img, ImageUtility.ImageSize._1000);
            if (path != null)
            {
                fi = new FileInfo(path);
                resultSize += fi.Length;
            }
        }
        // Added even when there is no image, so a pictogram without files still reports its JSON
        // size.
        resultSize += GetJson(true, true).ToString().GetSizeOf();

        return resultSize;
    }

    #endregion

    #region EditController
    public void ConnectPictogram()
     {
         Data.ConnectPictogram(this);
     }


     #endregion

     #region RemoveController
     public void AddParent(int newParent)
     {
        // A missing parent or one already linked makes this a no-op without saving.
        if (Data.pictograms.ContainsKey(newParent) && !Parents.Contains(newParent))
        {
            if (Data.IsCustom(id)) // Własność użytkownika
            {
                AddParentApply(newParent);
            }
            else
            {
                // For non-custom pictograms the link is also recorded in the local changes entry,
                // created on first use, so RemoveParent and IsParentRemovable can later tell added
                // parents apart.
                if (!Data.customData.changes.ContainsKey(id))         // Brak danych o zmianach lokalnych
                {
                    Data.customData.changes.Add(id, new CustomChanges(id));              // Dodanie wpisu      
                    Data.customData.changes[id].newParents.Add(newParent);
                }
                else if (!Data.customData.changes[id].newParents.Contains(newParent))
                {
                    Data.customData.changes[id].newParents.Add(newParent);
                }
                AddParentApply(newParent);
            }
            Data.Save();
        }
    }
    private void AddParentApply(int newParent)
    {
        // Updates both sides of the link: the parent gets this id once, and this pictogram records
        // the parent.
        Pictogram pic = Data.pictograms[newParent];
        if (!pic.Children.Contains(id))
        {
            pic.Children.Add(id);
        }
        Parents.Add(newParent);
    }
    /// <summary>
    /// Remove child pictogram
    /// </summary>
    /// <param name="child"></param>
    /// <returns></returns>
    public bool RemoveChild(int child, bool removeIfCustomAndNoParents=false)
     {
         // Delegates to the child's RemoveParent, so the same custom or recorded-change rules
         // apply and the child may be deleted when removeIfCustomAndNoParents is set.
         if (Children.Contains(child) && Data.pictograms.ContainsKey(child))
         {
             return Data.pictograms[child].RemoveParent(id, removeIfCustomAndNoParents);
         }

         return false;
     }

    /// <summary>
    /// Remove parent from pictogram
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="removeIfCustomAndNoParents">if true then removes target pictogram, if it is custom and has no parent</param>
    /// <returns></returns>
    public bool RemoveParent(int parent, bool removeIfCustomAndNoParents=false)
     {
         bool removed = false ;
        // Custom pictograms drop any parent; the whole pictogram is removed when asked and no
        // parents remain.
        if (Data.IsCustom(id))                                      // Własność użytkownika
        {
            removed = RemoveParentApply(parent);
            if (removeIfCustomAndNoParents && Parents.Count == 0)
            {
                RemovePictogram();
            }
            Data.Save();
        }
        else if (Data.customData.changes.ContainsKey(id))
        {
            Data.customData.changes[id].newParents.Remove(parent);
            // Drops the changes entry if removing this parent left it with nothing recorded.
            CheckChangesRemove();
            removed = RemoveParentApply(parent);
            Data.Save();
        }

        return removed;
    }
    private bool RemoveParentApply(int parent)
    {
        if (Data.pictograms.ContainsKey(parent) && Data.pictograms[parent].Children.Remove(id) &&
            string.IsNullOrEmpty(Data.pictograms[parent].image) && Data.pictograms[parent].AltImagePic == id)
        {
            Data.pictograms[parent].FindImageInChildren();
        }

        // The result is whether the parent was in this pictogram's own Parents list.
        return Parents.Remove(parent);
    }
    private void CheckChangesRemove()
    {
        CustomChanges changes = Data.customData.changes[id];
        // An entry with no added parents, no new image and no synonyms holds nothing, so it is
        // removed from customData.changes.
        if (changes.newParents.Count == 0 &&
            string.IsNullOrEmpty(changes.newImage) &&
            changes.Synonyms.Count == 0)
        {
            Data.customData.changes.Remove(id);
        }
    }
    public void RemovePictogram()
     {

        if (!string.IsNullOrEmpty(image))
        {
            ImageUtility.DeleteImageFile(image);
        }


        // The loop runs as many times as there were parents at the start, each time detaching the
        // current first parent; for a custom pictogram Parents shrinks by one each pass.
        for (int i = Parents.Count - 1; i >= 0; i--)
        {
            RemoveParent(Parents[0]);
        }

        // Walking from the end keeps indexes valid as children detach; a custom pictogram deletes
        // children whose only parent is itself and just detaches the rest.
        for (int i = Children.Count - 1; i >= 0; i--)
        {
            if (IsCustom() && Data.pictograms[Children[i]].Parents.Count == 1)
            { Data.pictograms[Children[i]].RemovePictogram(); }
            else
            { Data.pictograms[Children[i]].RemoveParent(id); }

         }
         // After the links are gone the pictogram is dropped from the global, custom and grammar
         // maps, and ClearMissingsInViews runs last so views see it already gone.
         Data.pictograms.Remove(id);

         Data.customData.customPictograms.Remove(id);
         Data.customData.Verbs.Remove(id);
         Data.customData.Nouns.Remove(id);
         Data.customData.Adjectives.Remove(id);
        Data.customData.ClearMissingsInViews();

     }

    public bool HasChildren()
    {
        return Children.Count > 0;
    }
    #endregion



    #region DuplicateController
    /// <summary>
    /// Duplicates, then links the copy under newParent; int.MaxValue is the failure result from the
    /// other overload and is passed on unchanged.
    /// </summary>
    public int DuplicatePictogram(int newParent, bool withChildren = true, bool copyImageFile = true)
     {
         int newID = DuplicatePictogram(withChildren: withChildren, copyImageFile: copyImageFile);

         if (newID != int.MaxValue)
         {
             Data.pictograms[newID].AddParent(newParent);
         }
         return newID;
    }

    /// <summary>
    /// Duplicates the pictogram, and creates a brand new pictogram instance with a new id
    /// </summary>
    /// <param name="withChildren"></param>
    /// <returns>id of the new pictogram</returns>
    public int DuplicatePictogram(bool withParents = false, bool withChildren = true, bool copyImageFile = true)
    {
        // Copies the data under a new counter id; int.MaxValue is returned when
        // Data.ConnectPictogram refuses the copy, and nothing is saved in that case.
        int newID = Data.customData.GetCounter();
        Pictogram newPic = Copy(newID, withChildren, withParents, copyImageFile);


        #region Link
        if (Data.ConnectPictogram(newPic))
        {
            #region image
            // Image files are only copied when asked and the copy carries an image name; the files
            // are stored under the new id as name, which becomes the copy's image afterwards.
            if (copyImageFile && !string.IsNullOrEmpty(newPic.image))
            {
                string newImagePath = newID.ToString();
                if (ImageUtility.ServerImagesReco(newPic.image))
                {
                    // When PictogramComposer holds a texture it is used instead of the server
                    // files.
                    if (PELVIREX.PictogramComposer.self.Texture != null)
                    {
                        ImageEditor.SetImage(newPic, PELVIREX.PictogramComposer.self.Texture);
                    }
                    else
                    {
                        // imagesizes is rebuilt from the byte length of each server file that
                        // exists, so sizes follow the order of ImageSize values; for example, if
                        // only sizes 0 and 2 exist the list has two entries.
                        int pathCount = ImageUtility.ImageSizesPaths.Length;
                        newPic.imagesizes = new List<int>(pathCount);
                        for (int i = 0; i < pathCount; i++)
                        {
                            string path = ImageUtility.GetServerImagePath(newPic.image, (ImageUtility.ImageSize)i);
                            if (File.Exists(path))
                            {
                                string newImageFilePath = ImageUtility.GetCustomImagePath(newImagePath, (ImageUtility.ImageSize)i);
                                PELVIREX.IO.CopyFile(path, newImageFilePath);
                                newPic.imagesizes.Add(PELVIREX.IO.BytesFromFile(path).Length);
                            }
                        }
                    }
                }
                else
                {
                    // Custom files are copied size by size; the imagesizes copied by Copy are
                    // kept.
                    int pathCount = ImageUtility.ImageSizesPaths.Length;
                    for (int i = 0; i < pathCount; i++)
                    {
                        string path = ImageUtility.GetCustomImagePath(newPic.image, (ImageUtility.ImageSize)i);
                        if (File.Exists(path))
                        {
                            
                            string newImageFilePath = ImageUtility.GetCustomImagePath(newImagePath, (ImageUtility.ImageSize)i);
                            PELVIREX.IO.CopyFile(path, newImageFilePath);
                        }
                    }
                }
                newPic.image = newImagePath;
            }
            #endregion
            Data.Save();
            return newID;
        }
        #endregion

        return int.MaxValue;


    }


    #endregion

    #region TypeController

    public bool IsCustom()
    {
        // Checks the id against a fixed bound, without going through Data.IsCustom.
        return id <= -616;
    }
    #endregion

    #region Customs
    public bool IsVerb()
    {
        return Data.customData.Verbs.ContainsKey(id);
    }
    public bool IsNoun()
    {
        return Data.customData.Nouns.ContainsKey(id);
    }
    public bool IsAdjective()
    {
        return Data.customData.Adjectives.ContainsKey(id);
    }
    public bool IsParentRemovable(int parent)
    {
        // True for custom pictograms, or when this parent was added locally and recorded in the
        // changes entry.
        return (Data.IsCustom(id) || (Data.customData.changes.ContainsKey(id) && Data.customData.changes[id].newParents.Contains(parent)));
    }
    #endregion


    public List<string> GetSynonyms()
    {
        List<string> listToReturn = new List<string>();
        // Returns a copy so callers cannot change the serialized list directly.
        listToReturn.AddRange(Synonyms);
        return listToReturn;
    }
    #region PictogramName
    public string GetConjugation(int conID)
    {
        // Falls back to the plain name when there is no verb entry or no form for this conjugation
        // id.
        if (Data.customData.Verbs.ContainsKey(id) && Data.customData.Verbs[id].Conjugations.ContainsKey(conID))
        {
            return Data.customData.Verbs[id].Conjugations[conID];
        }
        return GetName();
    }
    public Dictionary<int, string> GetConjugations()
    {
        // A copy of the stored forms, so SetName can loop over its keys while writing into the
        // real map.
        Dictionary<int, string> dictionary = new Dictionary<int, string>();
        if (Data.customData.Verbs.ContainsKey(id))
        {
            foreach (KeyValuePair<int, string> item in Data.customData.Verbs[id].Conjugations)
            {
                dictionary[item.Key] = item.Value;
            }
        }
        return dictionary;
    }

    public int GetNounIndex()
    {
        if (Data.customData.Nouns.ContainsKey(id))
        {
            return Data.customData.Nouns[id].NounID;
        }
        // Without a noun entry the index 1 is returned.
        return 1;
    }

    public string GetAdjectiveForm(int adjID)
    {
        if (Data.customData.Adjectives.ContainsKey(id) && Data.customData.Adjectives[id].Values.ContainsKey(adjID))
        {
            return Data.customData.Adjectives[id].Values[adjID];
        }

        return GetName();
    }

    public Dictionary<int, string> GetAdjectiveForms()
    {
        Dictionary<int, string> dictionary = new Dictionary<int, string>();
        if (Data.customData.Adjectives.ContainsKey(id))
        {
            foreach (KeyValuePair<int, string> item in Data.customData.Adjectives[id].Values)
            {
                dictionary[item.Key] = item.Value;
            }
        }
        return dictionary;

    }

    public void SetName(string newName)
    {
        // Assigning the same name does nothing and does not save.
        if (newName != name)
        {
            name = newName;
#pragma warning disable CS0618 // Typ lub składowa jest przestarzała

            // Unless PictogramComposer.formsChanged is set, every stored conjugation and adjective
            // form is overwritten with the new name; for example, a verb with forms for ids 1 and
            // 2 ends with both set to newName.
            if (!PELVIREX.PictogramComposer.formsChanged)
            {
                List<int> keys;
                if (IsVerb())
                {
                    Dictionary<int, string> conjugations = GetConjugations();
                    keys = new List<int>(conjugations.Keys);
                    for (int i = 0; i < keys.Count; ++i)
                    {
                        Data.customData.Verbs[id].Conjugations[keys[i]] = newName;
                    }
                }
                if (IsAdjective())
                {
                    Dictionary<int, string> adjectiveForms = GetAdjectiveForms();
                    keys = new List<int>(adjectiveForms.Keys);
                    for (int i = 0; i < keys.Count; ++i)
                    {
                        Data.customData.Adjectives[id].Values[keys[i]] = newName;
                    }
                }
            }
#pragma warning restore CS0618 // Typ lub składowa jest przestarzała
            Data.Save();
        }
    }

    public string GetName()
    {
        return name;
    }
    #endregion

    public bool AddSynonym(string synonym)
    { 
        // Custom pictograms keep synonyms in their own list, allowing duplicates, bump the version
        // and return true.
        if (Data.IsCustom(id))                                      // Własność użytkownika
        {
            version = PELVIREX.CommonManager.GetUniqueString();

            Synonyms.Add(synonym);
            Data.Save();
            return true;
        }
        //    Dokonanie zmian na danych lokalnych
        if (!Data.customData.changes.ContainsKey(id))         // Brak danych o zmianach lokalnych
        {
            Data.customData.changes.Add(id, new CustomChanges(id));              // Dodanie wpisu                     
        }
        else
        {
            if (Data.customData.changes[id].Synonyms.Contains(synonym))
            {
                return false;
            }
        }
        Data.customData.changes[id].Synonyms.Add(synonym);
        Data.Save();

        return false;
    }

    public bool RemoveSynonym(string synonym)
    {
        // As in AddSynonym: custom symbols hold the synonym themselves, built-in ones in local
        // changes.
        if (Data.IsCustom(id))
        {
            // The version is bumped whether or not the synonym was in the list.
            version = PELVIREX.CommonManager.GetUniqueString();
            Data.Save();
            bool removed = Synonyms.Remove(synonym);
            if (!removed)
            {
                Debug.Log("Wrong in list");
            }
            return removed;
        }

        Debug.Log("NULL!!");
        // Without a changes entry there is nothing to remove and false is returned; after removal
        // an emptied entry is pruned.
        if (Data.customData.changes.ContainsKey(id))                                // Gdy istnieją zmiany lokalne
        {
            Data.Save();
            bool removed = Data.customData.changes[id].Synonyms.Remove(synonym);
            
            CheckChangesRemove();
            return removed;
        }
        return false;
    }

    public void SetConjugation(int conjugationID, string conjugation)
    {
        // The verb entry is created on first use, and an existing form for the same id is
        // overwritten.
        if (!Data.customData.Verbs.ContainsKey(id))
        {
            Data.customData.Verbs.Add(id, new Verb());
        }
        Data.customData.Verbs[id].Conjugations[conjugationID] = conjugation;
        version = PELVIREX.CommonManager.GetUniqueString();
        Data.Save();
    }

    public bool RemoveConjugations(int conjugationID)
    {
        bool removed = false;
        // Nothing happens, not even a save, when there is no verb entry; an entry left empty is
        // removed.
        if (Data.customData.Verbs.ContainsKey(id))
        {
            version = PELVIREX.CommonManager.GetUniqueString();
            removed = Data.customData.Verbs[id].Conjugations.Remove(conjugationID);
            if (Data.customData.Verbs[id].IsEmpty())
            {
                Data.customData.Verbs.Remove(id);
            }
            Data.Save();
        }


        return removed;
    }
    public bool RemoveConjugations(string conjugation)
    {
        bool removed = false;
        if (Data.customData.Verbs.ContainsKey(id))
        {
            int conjugationID = 0;
            bool found = false;
            // Only the first entry with this exact text, in dictionary enumeration order, is
            // removed; other ids with the same text stay.
            foreach (var item in Data.customData.Verbs[id].Conjugations)
            {
                if (item.Value == conjugation)
                {
                    conjugationID = item.Key;
                    found = true;
                    break;
                }
            }
            if (found)
            {
                removed = Data.customData.Verbs[id].Conjugations.Remove(conjugationID);
                version = PELVIREX.CommonManager.GetUniqueString();
                Data.Save();
            }

            // Runs even when nothing was found, so an already empty verb entry is cleared too.
            if (Data.customData.Verbs[id].IsEmpty())
            {
                Data.customData.Verbs.Remove(id);
            }
        }



        return removed;
    }

    public void SetAdjectiveForm(int adjID, string form)
    {
        if (!Data.customData.Adjectives.ContainsKey(id))
        {
            Data.customData.Adjectives.Add(id, new Adjective());
        }
        Data.customData.Adjectives[id].Values[adjID] = form;
        version = PELVIREX.CommonManager.GetUniqueString();
        Data.Save();
    }

    public bool RemoveAdjectiveForm(int adjID)
    {
        bool removed = false;
        if (Data.customData.Adjectives.ContainsKey(id))
        {
            // The version is bumped and data saved even when there was no entry or form to remove.
            removed = Data.customData.Adjectives[id].Values.Remove(adjID);
            if (Data.customData.Adjectives[id].IsEmpty())
            {
                Data.customData.Adjectives.Remove(id);
            }
        }
        version = PELVIREX.CommonManager.GetUniqueString();
        Data.Save();
        return removed;
    }

    public void SetNoun(int nounID)
    {
        // Creates the noun entry or updates the index of the existing one.
        if (!Data.customData.Nouns.ContainsKey(id))
        {
            Data.customData.Nouns.Add(id, new Noun(nounID));
        }
        else
        {
            Data.customData.Nouns[id].SetNounID(nounID);
        }
        version = PELVIREX.CommonManager.GetUniqueString();
        Data.Save();
    }
    public bool RemoveNoun()
    {
        bool removed = false;
        if (Data.customData.Nouns.ContainsKey(id))
        {
            // Removal here drops the whole noun entry, since a noun holds a single index.
            removed = Data.customData.Nouns.Remove(id);
        }
        version = PELVIREX.CommonManager.GetUniqueString();
        Data.Save();

        return removed;
    }

    #region DuplicatePictogram
    /// <summary>
    /// Duplicates the pictogram into a new instance with a new id
    /// </summary>
    /// <param name="withChildren"></param>
    /// <returns>the duplicated pictogram</returns>
    private Pictogram Copy(bool withChildren = false, bool withParents = false)
    {

        // Takes its id from the custom counter, then copies without image-file control (images are
        // included).
        int newID = Data.customData.GetCounter();
        return Copy(newID, withChildren, withParents);

    }

    private Pictogram Copy(int withid, bool withChildren = false, bool withParents = false, bool copyImageFile = true)
    {
        // Builds a detached pictogram; the caller registers it, for example via
        // Data.ConnectPictogram in DuplicatePictogram.
        Pictogram npic = new Pictogram();
        npic.name = GetName();
        npic.description = description;
        npic.adnotations = adnotations;
        if (copyImageFile)
        {
            // GetImage and GetImagesizes may return the alternate image's values, so a copy of a
            // borrowing pictogram gets its own image name.
            npic.image = GetImage();
            npic.imagesizes = GetImagesizes();
        }
        // Gives the copy its id, the current author and a new version before the grammar data is
        // copied by id.
        npic.SetOryginalID(withid);
        npic.visible = true;
        npic.type = type;
        if (withParents)
        {
            // New lists, so later edits to the copy's links do not touch this pictogram's lists;
            // the other side of each link is not updated here.
            npic.Parents = new List<int>(Parents);
        }
        if (withChildren)
        {
            npic.Children = new List<int>(Children);
        }
        npic.Suggestions = new Dictionary<int, int>(Suggestions);
        npic.Synonyms = new List<string>(GetSynonyms());
        // Grammar forms live in customData keyed by id, so they are copied from this id to the
        // copy's id.
        CopyAdjective(id, npic.id);
        CopyVerb(id, npic.id);
        CopyNoun(id, npic.id);
        return npic;
    }
    #endregion
    #region image
    /// <summary>
    /// Get the size of the biggest image resource
    /// </summary>
    /// <returns>image size</returns>
    public int GetBgstImgSize()
    {
        if (imagesizes == null || imagesizes.Count == 0)
        {
            return 0;
        }
        return imagesizes.Last();
    }
    public int GetSmllstImgSize()
    {
        if (imagesizes == null || imagesizes.Count == 0)
        {
            return 0;
        }
        return imagesizes.First();
    }

    public void CopyAdjective(int fromPicID, int toPicID)
    {
        if (Data.customData.Adjectives.ContainsKey(fromPicID))
        {
            if (Data.customData.Adjectives.ContainsKey(toPicID))
            {
                // When the target already has forms they are merged, with source values replacing
                // ones under the same key; otherwise a new Adjective is built from the source.
                Data.customData.Adjectives[toPicID].AddRange(Data.customData.Adjectives[fromPicID]);
            }
            else
            {
                Data.customData.Adjectives[toPicID] = new Adjective(Data.customData.Adjectives[fromPicID]);
            }
        }
    }
    public void CopyVerb(int fromPicID, int toPicID)
    {
        if (Data.customData.Verbs.ContainsKey(fromPicID))
        {
            if (Data.customData.Verbs.ContainsKey(toPicID))
            {
                // Same merge rule as CopyAdjective, for conjugations.
                Data.customData.Verbs[toPicID].AddRange(Data.customData.Verbs[fromPicID]);
            }
            else
            {
                Data.customData.Verbs[toPicID] = new Verb(Data.customData.Verbs[fromPicID]);
            }
        }
    }
    public void CopyNoun(int fromPicID, int toPicID)
    {
        if (Data.customData.Nouns.ContainsKey(fromPicID))
        {
            // A noun holds one index, so the target entry is replaced rather than merged.
            Data.customData.Nouns[toPicID] = new Noun(Data.customData.Nouns[fromPicID]);
        }
    }

    /// <summary>
    /// Get current pictogram threshold
    /// </summary>
    /// <returns></returns>
    public float GetTreshold()
    {
        // Own threshold only when the image name is set and its small file exists; otherwise the
        // alternate pictogram's threshold, recursively, or a fixed default.
        if (!string.IsNullOrEmpty(image) && File.Exists(ImageUtility.GetImagePath(image, ImageUtility.ImageSize._50)))
        {
            return image_treshold;
        }

        if (altImagePic != null && Data.pictograms.ContainsKey((int)altImagePic))
        {
            return Data.pictograms[(int)altImagePic].GetTreshold();
        }

        return 0.4f;
    }

    /// <summary>
    /// Get current pictogram image name (image alt search included)
    /// </summary>
    /// <returns></returns>
    public string GetImage()
    {
        // Same fallback order as GetTreshold, returning null when neither an own nor an alternate
        // image is found.
        if (!string.IsNullOrEmpty(image) && File.Exists(ImageUtility.GetImagePath(image, ImageUtility.ImageSize._50)))
        {
            return image;
        }

        if (altImagePic != null && Data.pictograms.ContainsKey((int)altImagePic))
        {
            return Data.pictograms[(int)altImagePic].GetImage();
        }

        return null;
    }

    /// <summary>
    /// Get current pictogram available image resources (image alt search included)
    /// </summary>
    /// <returns></returns>
    public List<int> GetImagesizes()
    {
        List<int> sizes = null;
        // An own list is copied, even an empty one; only a null list falls back to the alternate
        // pictogram, which may still return null.
        if (imagesizes != null)
        {
            sizes = new List<int>(imagesizes.Count);
            foreach (int i in imagesizes)
            {
                sizes.Add(i);
            }
        }
        else if (altImagePic != null && Data.pictograms.ContainsKey((int)altImagePic))
        {
            sizes = Data.pictograms[(int)altImagePic].GetImagesizes();
        }

        return sizes;
    }

    public void FindImageInChildren()
    {

        // Breadth-first search over all descendants, nearest levels first; the non-generic Queue
        // holds boxed ints, hence the cast on Dequeue.
        Queue q = new Queue(Children);
        while (q.Count > 0)
        {
            int picID = (int)q.Dequeue();
            // The first non-custom descendant with a resolvable image wins; if none is found
            // altImagePic keeps its old value.
            if (!string.IsNullOrEmpty(Data.pictograms[picID].GetImage())
                && !Data.pictograms[picID].IsCustom())
            {
                altImagePic = picID;
                return;
            }

            foreach (var item in Data.pictograms[picID].Children)
            {
                q.Enqueue(item);
            }
        }
    }

    #endregion
    #region Hierarchy
    public List<int> GetParentsPath()
    {
        List<int> path = new List<int>();
        // Climbs by the first parent of each node until a node has no parents; for example, 5 with
        // parent 3 whose parent is 1 gives [3, 1], returned as [1, 3] without this pictogram
        // itself.
        int currentID = id;
        while (true)
        {
            if (Data.pictograms[currentID].Parents.Count > 0)
            {
                currentID = Data.pictograms[currentID].Parents[0];
                path.Add(currentID);
            }
            else
            {
                break;
            }
        }
        path.Reverse();
        return path;
    }
    /// <summary>
    /// Change order of children pictograms
    /// </summary>
    /// <param name="id1"></param>
    /// <param name="id2"></param>
    public void ChangeOrder(int id1, int id2)
    {
        // Both ids must be distinct children: the swap relies on valid, different indexes.
        // Example: Children [10, 20, 30], id1 10, id2 30 gives indexes 0 and 2; removing at 2 then
        // 0 leaves [20], and inserting 30 at 0 and 10 at 2 gives [30, 20, 10].
        int index1 = Children.FindIndex(o => o == id1);
        int index2 = Children.FindIndex(o => o == id2);
        if (index1 < index2)
        {
            // The higher index is removed first so the lower index still points at the right item.
            Children.RemoveAt(index2);
            Children.RemoveAt(index1);
            Children.Insert(index1, id2);
            Children.Insert(index2, id1);

        }
        else
        {
            Children.RemoveAt(index1);
            Children.RemoveAt(index2);
            Children.Insert(index2, id1);
            Children.Insert(index1, id2);
        }
        if (!Data.customData.order.ContainsKey(id))
        {
            Data.customData.order.Add(id, new CustomOrder(id));
        }
        // The order entry keeps the same list instance as Children, so later changes to Children
        // also show through it.
        Data.customData.order[id].children = Children;
        Data.Save();
    }
    #endregion

    #region IPictogramElement implementation
    public int CountPictograms()
    {
        // Counts this pictogram plus all descendants recursively; a child reachable by two paths
        // is counted once per path.
        int sum = 1;
        for (int i = 0; i < Children.Count; i++)
        {
            sum += Data.pictograms[Children[i]].CountPictograms();
        }
        return sum;
    }

    public int GetPictogramID()
    {
        return id;
    }

    public int GetReferenceID()
    {
        // Pictograms report -1 here and true from IsPictogram.
        return -1;
    }

    public bool IsPictogram()
    {
        return true;
    }
    #endregion
}
 
 /// <summary>
 /// Groups per-id synonyms, names and grammar entries in one holder; it has no behavior of its own.
 /// </summary>
 public class PicLanguage
 {
     public Dictionary<int, List<string>> Synonyms = new Dictionary<int, List<string>>();
     public Dictionary<int, string> Names = new Dictionary<int, string>();
     public Dictionary<int, Verb> Verbs = new Dictionary<int, Verb>();
     public Dictionary<int, Adjective> Adjectives = new Dictionary<int, Adjective>();
     public Dictionary<int, Noun> Nouns = new Dictionary<int, Noun>();
 }

#region Modifiers
[Serializable]
public class Verb
{
    /// <summary>
    /// Maps a conjugation index to the word form for it.
    /// </summary>
    public Dictionary<int, string> Conjugations = new Dictionary<int, string>();
    public Verb()
    {

    }
    public Verb(Verb verb)
    {
        AddRange(verb);
    }

    public Verb(JSONObject json)
    {
        // Expects an array of objects; entries without conjugation_index are skipped, and a
        // repeated index keeps the last name.
        if (json != null && json.list != null)
        {
            Conjugations = new Dictionary<int, string>(json.list.Count);
            for (int i = 0; i < json.list.Count; i++)
            {
                
                if (json.list[i].HasField("conjugation_index"))
                {
                    // The index is stored as a string and parsed here, matching GetJson; a
                    // non-numeric value makes int.Parse throw.
                    int key = int.Parse(json.list[i]["conjugation_index"].str);
                    string value = json.list[i]["name"].str;
                    Conjugations[key] = value;
                }
            }
        }
    }

    public JSONObject GetJson()
    {
        JSONObject json = new JSONObject();
        foreach (var item in Conjugations)
        {
            JSONObject tempJson = new JSONObject();
            // Writes the key as a string so the JSON constructor can read it back with int.Parse.
            tempJson.AddField("conjugation_index", item.Key.ToString());
            tempJson.AddField("name", item.Value);
            json.Add(tempJson);
        }
        return json;
    }

    public void AddRange(Verb verb)
    {
        // An empty map is reallocated with the source size as capacity; after that, source entries
        // overwrite ones with the same key, e.g. {1: a} merged with {1: b, 2: c} gives {1: b, 2:
        // c}.
        if (Conjugations.Count == 0)
        {
            Conjugations = new Dictionary<int, string>(verb.Conjugations.Count);
        }
        foreach (var item in verb.Conjugations)
        {
            Conjugations[item.Key] = item.Value;
        }
    }

    public bool IsEmpty()
    {
        return Conjugations.Count == 0;
    }
    public bool IsNotEmpty()
    {
        return Conjugations.Count > 0;
    }
}


[Serializable]
public class Noun
{
    public int nounID;
    public Noun(Noun noun)
    {
        nounID = noun.NounID;
    }
    public Noun(int id)
    {
        nounID = id;
    }
    public Noun(JSONObject json)
    {
        // Reads the number field and casts it to int, dropping any fraction; a missing nounID
        // field is not handled here.
        nounID = (int)json["nounID"].f;
    }


    public int NounID
    {
        get { return nounID; }
    }

    public void SetNounID(int nounID)
    {
        this.nounID = nounID;
    }

    public JSONObject GetJson()
    {
        JSONObject json = new JSONObject();
        json.AddField("nounID", nounID);
        return json;
    }
}





[Serializable]
public class Adjective
{
    /// <summary>
    /// Maps an adjective form index to the word form, handled like Verb.Conjugations.
    /// </summary>
    public Dictionary<int, string> Values = new Dictionary<int, string>();

    public Adjective()
    {

    }
    public Adjective(Adjective adjective)
    {
        AddRange(adjective);
    }

    public Adjective(JSONObject json)
    {
        if (json != null && json.list != null)
        {
            Values = new Dictionary<int, string>(json.list.Count);
            for (int i = 0; i < json.list.Count; i++)
            {

                // Same layout as Verb's JSON but keyed by adjective_index; entries without it are
                // skipped.
                if (json.list[i].HasField("adjective_index"))
                {
                    int key = int.Parse(json.list[i]["adjective_index"].str);
                    string value = json.list[i]["name"].str;
                    Values[key] = value;
                }
            }
        }
    }

    public JSONObject GetJson()
    {
        JSONObject json = new JSONObject();
        foreach (var item in Values)
        {
            JSONObject tempJson = new JSONObject();
            tempJson.AddField("adjective_index", item.Key.ToString());
            tempJson.AddField("name", item.Value);
            json.Add(tempJson);
        }
        return json;
    }

    /// <summary>
    /// Same merge rule as Verb.AddRange: source values replace ones under the same key.
    /// </summary>
    public void AddRange(Adjective adjective)
    {
        if (Values.Count == 0)
        {
            Values = new Dictionary<int, string>(adjective.Values.Count);
        }
        foreach (var item in adjective.Values)
        {
            Values[item.Key] = item.Value;
        }
    }

    public bool IsEmpty()
    {
        return Values.Count == 0;
    }
    public bool IsNotEmpty()
    {
        return Values.Count > 0;
    }
}

#endregion
