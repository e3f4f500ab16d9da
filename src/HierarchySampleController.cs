/*
 * Builds a sample hierarchy when the scene starts. Awake publishes this component through the
 * static instance, and Start then hands the HierarchyContainer a list of CustomHI items, the first
 * of which carries a nested list of nine more. Clear empties the container and then destroys this
 * object.
 */
using System.Collections.Generic;
using UnityEngine;
using PELVIREX;

public class HierarchySampleController : MonoBehaviour
{
    //INSPECTOR FIELDS
    public HierarchyContainer hierarchy;
    public GameObject cp; //Control panel

    //VARIABLES
    public static HierarchySampleController instance;

    //LIFE CYCLE
    void Awake()
    {
        // Each Awake overwrites the static reference, so with several of these components the last
        // one to wake is kept.
        instance = this;
    }

    // Use this for initialization
    void Start ()
    {
        // The nested "ab" and "ac" entries pass null instead of cp. Repeated first arguments, such
        // as the three "b" items, stay separate entries.
        hierarchy.Init(
            new List<object>()
            {
                new CustomHI("a", cp, new List<object>()
                {
                    new CustomHI("b", null, null, "ab"),
                    new CustomHI("b", cp, null, "b"),
                    new CustomHI("c", cp, null, "c"),
                    new CustomHI("d", cp, null, "d"),
                    new CustomHI("e", cp, null, "e"),
                    new CustomHI("f", cp, null, "f"),
                    new CustomHI("g", cp, null, "g"),
                    new CustomHI("h", cp, null, "h"),
                    new CustomHI("b", null, null, "ac")
                }, "a"),
                new CustomHI("b", cp, null, "b"),
                new CustomHI("c", cp, null, "c"),
                new CustomHI("d", cp, null, "d"),
                new CustomHI("e", cp, null, "e"),
                new CustomHI("f", cp, null, "f"),
                new CustomHI("g", cp, null, "g"),
                new CustomHI("h", cp, null, "h")
        });
    }

    //OTHERS

    public void Clear()
    {
        hierarchy.Clear();
        Destroy(gameObject);
    }
}
