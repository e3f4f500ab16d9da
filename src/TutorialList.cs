/*
 * Holds a list of tutorial steps that a step can reference as its submenu.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialList : MonoBehaviour
{
    public List<TutorialStep> viewTutorial = new List<TutorialStep>();
}
