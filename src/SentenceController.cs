/*
 * Keeps the sentence bar: an ordered list of pictogram elements in container, the text built from
 * them, and the suggestions for the last one. AddToBar appends an element; Remove, ClearLast,
 * RemoveLast and Clear take elements out, then refresh the placeholder, suggestions and text. The
 * content list sets the order: Replace copies it onto the sibling order, and ProcessSentence
 * rebuilds the text from it, inflecting words by the last noun seen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

public class SentenceController : MonoBehaviour
{
    public Transform container;
    public Text currentSentence;
    public GameObject displayMessageButton;
    public GameObject placeholderText;
    public GameObject suggestionsContainer;
    public ScrollRect scrollRect;
    public GridLayoutGroup gLayoutGroup;

    public List<GameObject> content = new List<GameObject>();

    /// <summary>
    /// Person index taken from the latest noun, used for conjugations and adjective forms.
    /// </summary>
    int lastPerson = 1;
    /// <summary>
    /// int.MinValue stands for no remembered id, so the duplicate check in AddToBar does not block.
    /// </summary>
    public int lastAddedPictogram = int.MinValue;

    public void AddToBar(Pictogram pictogram)
    {
        VariantsBool multiAdd = Settings.GetVariantsObj("block_multiadding");

        // With the setting at 1, tapping the same pictogram twice in a row adds it once.
        if(multiAdd.current == 1 && pictogram.GetID() == lastAddedPictogram)
            return;

        if(gameObject.activeSelf)
        {
            lastAddedPictogram = pictogram.GetID();

            GameObject go = Instantiate(PictogramTypes.Instance.imageText, container);
            go.transform.localScale = Vector3.one;
            go.name = pictogram.GetName();

            go.GetComponent<ContainerElement>().respectHierarchy = false;
            go.GetComponent<ContainerElement>().Init(pictogram, null, OnClickMethod);
            // Width equals the scroll view's height, so each element is as wide as the bar is
            // tall.
            go.AddComponent<LayoutElement>().preferredWidth = scrollRect.GetComponent<RectTransform>().rect.height;
            go.AddComponent<ElementReplacement>().Initialize(container.gameObject, go, 3, true);
            go.AddComponent<TopBarReplace>();
            // An Animator with the pulse controller is added only when the prefab lacks one.
            if(go.GetComponent<Animator>() == null)
            {
                go.AddComponent<Animator>().runtimeAnimatorController = PictogramTypes.Instance.pulseEnable;
            }
            content.Add(go);

            CheckPlaceholder();
            StartCoroutine(PreparePosition());
            ProcessSentence();

            suggestionsContainer.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Does nothing with fewer than two elements; otherwise go is placed at the last element's
    /// index through Replace.
    /// </summary>
    public void MoveToEnd(GameObject go)
    {
        if(content.Count > 1)
        {
            Replace(content[content.Count - 1], go);
        }
    }

    public void Replace(GameObject g1, GameObject g2)
    {
        content.InsertOnPlace(g2, content.IndexOf(g1));

        // Each element's sibling index is set to its list index, so the bar shows the list order.
        foreach (GameObject g in content)
        {
            g.transform.SetSiblingIndex(content.IndexOf(g));
        }

        ProcessSentence();
    }

    void OnClickMethod(object o)
    {
        // o is the ContainerElement handed back by Init; tapping an element speaks only its
        // pictogram's name.
        ContainerElement element = o as ContainerElement;
        SpeakerController.Read(element.pictogram.GetName(), false);
    }

    public void CheckPlaceholder()
    {
        // The placeholder shows only while both the bar and the suggestions are empty.
        placeholderText.SetActive(content.Count == 0 && SuggestionsController.Instance.content.Count == 0);
    }

    IEnumerator PreparePosition()
    {
        // Cells are set to half the parent's height, then one frame is waited so the layout
        // applies them before widths are read.
        Rect r = container.parent.GetComponent<RectTransform>().rect;
        float sizeBy = r.height;
        gLayoutGroup.cellSize = new Vector2(sizeBy/2, sizeBy/2);
        yield return null;

        RectTransform containerRt = container.GetComponent<RectTransform>();

        scrollRect.velocity = Vector2.zero;

        Rect rc = containerRt.rect;
        // Content 900 wide in a 600 viewport gives 300, so offsetMin.x becomes -300 and the
        // container grows leftwards; otherwise it is reset to 0.
        float delta = (rc.width - container.parent.GetComponent<RectTransform>().rect.width) ;

        if(delta > 0)
        {
            containerRt.offsetMin = new Vector2(-delta, containerRt.offsetMin.y);
        }
        else
        {
            containerRt.offsetMin = new Vector2(0, containerRt.offsetMin.y);
        }

        foreach(GameObject g in content)
        {
            Rect rect = g.GetComponent<RectTransform>().rect;
            g.GetComponent<RectTransform>().sizeDelta = new Vector2(rect.width, rect.height);
        }

        container.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, 0, 0);
    }

    public void Remove(GameObject g)
    {
        if(content.Count > 0)
        {
            if (content.Contains(g))
            {
                // Removing the tail forgets the remembered id, so the same pictogram can be added
                // again right away.
                if (content.IndexOf(g) == content.Count - 1)
                {
                    lastAddedPictogram = int.MinValue;
                }

                if (g.GetComponent<IClear>() != null)
                    g.GetComponent<IClear>().Clear();

                content.Remove(g);
                Destroy(g);
                // Suggestions are cleared, then reloaded from the new last element's pictogram, or
                // left empty when the bar is now empty.
                SuggestionsController.Instance.Clear();

                CheckPlaceholder();
                ProcessSentence();

                if (content.Count > 0)
                {
                    SuggestionsController.Instance.Reload(content[content.Count - 1].GetComponent<ContainerElement>().pictogram.Suggestions);
                }
                else
                {
                    SuggestionsController.Instance.Clear();
                }
            }
        }

        // Runs even when g was not in content, so an empty bar always resets the duplicate guard.
        if(content.Count == 0)
        {
            lastAddedPictogram = int.MinValue;
        }
    }

    /// <summary>
    /// Does nothing on an empty bar; otherwise removes the tail, reloads suggestions from the new
    /// tail and resets the remembered id.
    /// </summary>
    public void ClearLast()
    {
        if (content.Count > 0)
        {
            if (content[content.Count - 1].GetComponent<IClear>() != null)
                content[content.Count - 1].GetComponent<IClear>().Clear();
            Destroy(content[content.Count - 1]);
            content.RemoveAt(content.Count - 1);

            if (content.Count > 0)
            {
                SuggestionsController.Instance.Reload(content[content.Count - 1].GetComponent<ContainerElement>().pictogram.Suggestions);
            }
            else
            {
                SuggestionsController.Instance.Clear();
            }

            CheckPlaceholder();
            ProcessSentence();

            lastAddedPictogram = int.MinValue;
        }
    }

    public void Clear()
    {
        SuggestionsController.Instance.Clear();
        content.CompleteClear(true);
        CheckPlaceholder();
        ProcessSentence();
        lastAddedPictogram = int.MinValue;
    }

    /// <summary>
    /// Needs at least one element: on an empty bar the index Count - 1 is -1 and the lookup throws.
    /// </summary>
    public void RemoveLast()
    {
        GameObject go = content[content.Count - 1];
        IClear c = go.GetComponent<IClear>();
        if(c != null)
        {
            c.Clear();
        }
        Destroy(go);
        content.RemoveAt(content.Count - 1);

        if (content.Count > 0)
        {
            SuggestionsController.Instance.Reload(content[content.Count - 1].GetComponent<ContainerElement>().pictogram.Suggestions);
        }
        else
        {
            SuggestionsController.Instance.Clear();
        }

        CheckPlaceholder();
        ProcessSentence();

        lastAddedPictogram = int.MinValue;
    }

    public void AddToFavourites()
    {
        // Collects the bar's pictogram ids in order; an empty bar only shows a warning.
        List<int> pictogramIDs = new List<int>();

        foreach(GameObject go in content)
        {
            ContainerElement ce = go.GetComponent<ContainerElement>();
            pictogramIDs.Add(ce.pictogram.id);
        }

        if(pictogramIDs.Count > 0)
        {
            bool contains = false;

            foreach(List<int> favourite in UserConfig.favourites)
            {
                // A stored list counts as a duplicate when GetContent gives equal results; the
                // search then stops.
                if(favourite.GetContent() == pictogramIDs.GetContent())
                {
                    contains = true;
                    break;
                }
            }

            // Only a new sequence is added to UserConfig.favourites and saved; either way a
            // message is shown.
            if(!contains)
            {
                UserConfig.favourites.Add(pictogramIDs);
                UserConfig.SaveFavourites();
                Information.Create(Lang.Get("information"), "Dodano do ulubionych!");
            }
            else
            {
                Information.Create(Lang.Get("information"), "Podane wyrażenie już istnieje w bazie ulubionych.");
            }
        }
        else
        {
            Information.Create(Lang.Get("alert_warning"), Lang.Get("no_data_favourites"));
        }
    }

    public void Read()
    {
        if(content.Count > 0)
        {
            SpeakerController.Read(GetSentence(), false);
        }
    }

    /// <summary>
    /// Rebuilds the words through ProcessSentence, which also refreshes the shown text, and puts a
    /// space before each: a and b give " a b".
    /// </summary>
    public string GetSentence()
    {
        string sentence = string.Empty;
        List<string> words = ProcessSentence();

        foreach (string s in words)
        {
            sentence += " " + s;
        }

        return sentence;
    }



    /// <summary>
    /// Builds one word per element. Adjective elements are set aside with their indexes, the rest
    /// are processed as overlapping pairs by ProcessPair, and the adjectives' plain names are put
    /// back. Example: noun A, adjective J, verb B: pair (A, B) gives A and B conjugated for A, then
    /// J goes in at index 1, giving A J B'. A single remaining element gives its name; an empty bar
    /// gives an empty list.
    /// </summary>
    List<string> ProcessSentence()
    {
        lastPerson = 1; //reset przypisania podmiotu domyślnego, gdy wypowiedź jest modyfikowana
        List<string> suSentence = new List<string>();
        List<GameObject> goSentence = new List<GameObject>(content);

        //szukanie przymiotników
        List<int> suAdjectiveIndexes = new List<int>();
        List<GameObject> goAdjectives = new List<GameObject>();

        int counter = 0;
        foreach(GameObject go in goSentence)
        {
            if(go.GetComponent<ContainerElement>().pictogram.type == PictogramType.adjective)
            {
                suAdjectiveIndexes.Add(counter);
                goAdjectives.Add(go);
            }
            counter++;
        }

        foreach(GameObject go in goAdjectives)
        {
            goSentence.Remove(go);
        }


        bool hasPrevious = false;
        for (int i = 0; i < goSentence.Count; i++)
        {
            if(i < goSentence.Count - 1)
            {
                ProcessPair(goSentence[i].GetComponent<ContainerElement>().pictogram, goSentence[i + 1].GetComponent<ContainerElement>().pictogram, ref suSentence, hasPrevious);
                hasPrevious = true;
            }
            else
            {
                if(goSentence.Count == 1)
                {
                    suSentence.Add(goSentence[i].GetComponent<ContainerElement>().pictogram.GetName());
                }
            }
        }

        //insert adjectives bias indexes
        for (int i = 0; i < suAdjectiveIndexes.Count; i++)
        {
            // Indexes are inserted in ascending order, so each lands at its original position
            // among the other words.
            suSentence.Insert(suAdjectiveIndexes[i], goAdjectives[i].GetComponent<ContainerElement>().pictogram.GetName());
        }


        string final = string.Empty;
        foreach (string s in suSentence)
        {
            final += " " + s;
        }
        currentSentence.text = final;

        return suSentence;
    }

    string PrintType(Pictogram p)
    {
        string typeName = string.Empty;
        if (p.IsNoun())
        {
            typeName = "Noun";
        }
        else if (p.IsVerb())
        {
            typeName = "verb";
        }
        else if (p.IsAdjective())
        {
            typeName = "adjective";
        }
        else
        {
            typeName = "none";
        }
        return typeName;
    }

    /// <summary>
    /// Appends words for one pair. With hasPrevious, p1's word is already in sentence:
    /// adjective–noun and noun–verb replace it with a fresh form, the other cases keep it and add
    /// only p2's, so each later call adds one net word. lastPerson is set from p1 then p2, so p2
    /// wins when both are nouns.
    /// </summary>
    void ProcessPair(Pictogram p1, Pictogram p2, ref List<string> sentence, bool hasPrevious = false)
    {
        //set noun id
        if (p1.IsNoun())
        {
            lastPerson = p1.GetNounIndex();
        }

        if (p2.IsNoun())
        {
            lastPerson = p2.GetNounIndex();
        }

        if (p1.IsAdjective() && p2.IsNoun())
        {
            if(hasPrevious && sentence.Count > 0)
            {
                sentence.RemoveAt(sentence.Count - 1);
            }

            // GetAdjectiveIndex gives 0, 1 or 2, so forms 1 to 3 are requested.
            sentence.Add(p1.GetAdjectiveForm(GetAdjectiveIndex(lastPerson) + 1));
            sentence.Add(p2.GetName());
        }

        else if (p1.IsNoun() && p2.IsVerb())
        {
            if (hasPrevious && sentence.Count > 0)
            {
                sentence.RemoveAt(sentence.Count - 1);
            }

            sentence.Add(p1.GetName());
            sentence.Add(p2.GetConjugation(lastPerson));
        }

        //others
        else if (p1.IsVerb() && p2.IsVerb())
        {
            if(!hasPrevious)
                sentence.Add(GetProperFormOfOne(p1, lastPerson));
            sentence.Add(GetProperFormOfOne(p2, lastPerson));
        }
        //unrecognized
        else
        {
            if(!hasPrevious)
                sentence.Add(GetProperFormOfOne(p1, lastPerson));
            sentence.Add(GetProperFormOfOne(p2, lastPerson));
        }
    }

    /// <summary>
    /// A verb is conjugated for person, an adjective gets form GetAdjectiveIndex(person) + 1,
    /// anything else keeps its name.
    /// </summary>
    string GetProperFormOfOne(Pictogram p, int person)
    {
        if(p.IsVerb())
            return p.GetConjugation(person);
        else if(p.IsAdjective())
            return p.GetAdjectiveForm(GetAdjectiveIndex(person) + 1);
        else
            return p.GetName();
    }

    /// <summary>
    /// Maps 5 to 9 to 2, 1 to 3 to 0, and any other value to 1: 7 gives 2, 4 gives 1.
    /// </summary>
    int GetAdjectiveIndex(int nounID)
    {
        int[] manId = new[] {5,6,7,8,9};
        int[] woManId = new[] {1,2,3};

        int returnID = 0;

        if(manId.Contains(nounID))
        {
            returnID = 2;
        }
        else if(woManId.Contains(nounID))
        {
            returnID = 0;
        }
        else
        {
            returnID = 1;
        }

        return returnID;
    }
}
