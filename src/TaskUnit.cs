/*
 * Shared base that holds the task, its pictogram container and the spawned pictogram objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class TaskUnit : MonoBehaviour {

    public Transform container;
    public Task myTask;
    public List<GameObject> pictograms = new List<GameObject>();
}
