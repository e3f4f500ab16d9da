/*
 * ModuleSwitch loads the scene at build index sceneID on click; ModulesSharedScript has empty
 * handlers.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModulesSharedScript : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
public class ModuleSwitch : MonoBehaviour
{
    public int sceneID;
    public void OnClick()
    {
        Application.LoadLevel(sceneID);
    }
}
