/*
 * Maps numeric pictogram types to a palette index, color and plural English name. It uses either
 * the six-entry simple palette or the eleven-entry extended palette, depending on the colorCode
 * setting. OnAppStart sets the static Instance and subscribes to changes of that setting, so
 * colorCode stays 0, the simple scheme, until a change event supplies a value.
 */
using UnityEngine;
using PELVIREX;

public class ColorsController : MonoBehaviourPELVIREX
{
    [Header("Pictogram types")]
    public Color picotgramColor;
    public Color catalogColor;

    public Color selectedButton;
    public Color unselectedButton;

    public Color sendedMessage;
    public Color receivedMessage;

    public Color outstanding;
    public Color subMenuTutorial;

    [Header("Word types - simple")]
    public Color[] simpleColors;
    /// <summary>
    /// The name arrays share their indices with the color arrays, so simpleColors needs at least 6
    /// entries and extendedColors at least 11, or a lookup throws.
    /// </summary>
    public string[] simpleNames = new string[] { "people", "verbs", "descriptions", "nouns", "social", "miscellaneous" };

    [Header("Word types - extended")]
    public Color[] extendedColors;
    public string[] extendedNames = new string[] { "adjectives", "verbs", "pronouns", "nouns", "conjunctions", "social", "questions", "adverbs", "informations", "determiners", "miscellaneous" };

    private int colorCode;
    private static ColorsController instance;
    public int ColorCode
    {
        get
        {
            return this.colorCode;
        }
    }
    public static ColorsController Instance
    {
        get
        {
            return instance;
        }
    }


    public override void OnAppStart()
    {
        instance = this;
        // Only later changes of "colorCode" update the field; the value at start is not read here.
        Settings.AddChangedEventListener(() =>
        {
            ChangeColorCode();
        }, "colorCode");
    }

    void ChangeColorCode()
    {
        var variant = Settings.GetVariantsObj("colorCode");
        // A missing variants object leaves the previous code unchanged.
        if (variant != null)
            colorCode = variant.current;
    }
    
    public Color GetMyColor(Pictogram pictogram)
    {
        return GetMyColor(pictogram.type);
    }
    public Color GetMyColor(int type)
    {
        int id = GetMyTypeColorID(type);

        // Code 0 selects the simple palette; every other value selects the extended one.
        switch (colorCode)
        {
            case 0: return simpleColors[id];
            default: return extendedColors[id];
        }
    }
    /// <summary>
    /// Zwraca numer na podstawie typu.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public int GetMyTypeColorID(int type)
    {
        switch (colorCode)
        {
            // In the simple scheme types 3, 8 and 10 share index 2, and unknown types fall to 5,
            // the last entry; type 8 therefore names simpleNames[2], "descriptions".
            case 0:
                switch (type)
                {
                    case 1: return 3;
                    case 2: return 1;
                    case 3: return 2;
                    case 6: return 4;
                    case 8: return 2;
                    case 10: return 2;
                    case 11: return 0;
                    default: return 5;
                }
            default:
                switch (type)
                {
                    // In the extended scheme types 1 and 11 both map to 3, and unknown types map
                    // to 10; type 8 gives 7, which is "adverbs" in extendedNames.
                    case 1: return 3;
                    case 2: return 1;
                    case 3: return 0;
                    case 4: return 2;
                    case 5: return 4;
                    case 6: return 5;
                    case 7: return 6;
                    case 8: return 7;
                    case 9: return 8;
                    case 10: return 9;
                    case 11: return 3;
                    default: return 10;
                }
        }
    }

    /// <summary>
    /// Zwraca type pluralem w j. angielskim.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public string GetMyTypeNamePlural(int type)
    {
        // Uses the same index as the color lookup, so a type's name and color always come from
        // matching positions.
        int id = GetMyTypeColorID(type);
        switch(colorCode)
        {
            case 0: return simpleNames[id];
            default:return extendedNames[id];
        }
    }
}
