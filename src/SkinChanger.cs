/*
 * Unity component whose Start coroutine only waits one frame, then ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SkinChanger : MonoBehaviour
{
    IEnumerator Start()
    {
        yield return null;
    }
}
