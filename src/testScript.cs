using UnityEngine;
using UnityEngine.UI;

public class testScript : MonoBehaviour {

    public Text fps;
    private float deltaTime = 0.0f;

    // Use this for initialization
    void Start () {
        // With vSync off, the readout is not capped at the display refresh rate.
        QualitySettings.vSyncCount = 0;
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Moving average: each frame moves 10% toward the latest frame time.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        fps.text = (1/deltaTime).ToString();
    }
}
