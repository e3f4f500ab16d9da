/*
 * Holds prefab, sprite and animator references on one scene object. Other code reaches them
 * through a lazily cached static Instance that searches all loaded objects, including inactive
 * ones.
 */
using UnityEngine;

public class PictogramTypes : MonoBehaviour
{
    public GameObject onlyImage;
    public GameObject imageText;
    public GameObject containerElement;
    public GameObject checkLabel;
    public GameObject listVerticalElement;

    public Sprite borderedSprite;
    public Sprite emptySprite;
    public Sprite catalogBorder;

    public RuntimeAnimatorController pulseEnable;

    private static PictogramTypes instance;

    public static PictogramTypes Instance
    {
        get {
            if (instance == null)
            {
                instance = Resources.FindObjectsOfTypeAll(typeof(PictogramTypes))[0] as PictogramTypes;
            }

            return instance;
        }
    }
}
