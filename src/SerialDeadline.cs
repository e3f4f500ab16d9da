/*
 * Starts the inherited deadline verification only for serial numbers listed in deadlineSerials.
 * Connection problems are answered with a dialog whose acceptance calls CommonManager.TurnOff.
 */
using System.Collections;
using System.Collections.Generic;
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;

public class SerialDeadline : AppDeadline{
    public List<string> deadlineSerials = new List<string>();
    static PELVIREX.UI.Dialogs.Information.AcceptFunction bab;
    // Start is called before the first frame update
    IEnumerator Start(){
        OnConnectionProblem.AddListener(ServerProblem);
        while(Settings.GetInputFieldObj("serial") == null) yield return null;
        // The settings field may appear only after some frames, hence the per-frame wait before
        // reading it.
        string serial = Settings.GetInputFieldObj("serial").GetValue();
        if (deadlineSerials.Contains(serial)){
            Extensions.Log("Serial with deadline", string.Empty);
            StartVerification();
        }
    }

    void ServerProblem(string msg){
        string title = "Uwaga!";
        string text = msg;
        if(bab == null){
            bab = CommonManager.TurnOff;
        }
        PELVIREX.UI.Dialogs.Information.Create(title, text, bab, PELVIREX.UI.Dialogs.Information.InfoType.Info);
    }
}
