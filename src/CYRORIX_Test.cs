/*
 * Test is a coroutine that runs the steps in list order: it waits waitBefore seconds, yields
 * whatever IsReady returns, invokes the step, and then waits waitAfter seconds. It logs once all
 * steps are done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CYRORIX_Test : MonoBehaviour
{
    public List<TestStep> steps = new List<TestStep>();
    
    public IEnumerator Test()
    {
        foreach(TestStep step in steps)
        {
            yield return new WaitForSeconds(step.waitBefore);
            yield return step.IsReady();
            step.Invoke();
            yield return new WaitForSeconds(step.waitAfter);
        }
        Debug.Log("After");
    }
}
