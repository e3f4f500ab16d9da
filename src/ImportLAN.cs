/*
 * Receives pictures sent over the local network into a container of pictograms, once the user
 * agrees. Opening the panel starts the network client and closing it stops the client. An "Ask"
 * message carrying a picture count brings up a yes/no dialog, and each later "data" message
 * becomes a new pictogram. When as many pictures as announced have been processed, a final dialog
 * appears whose acceptance runs Close and the caller's callback.
 */
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

public class ImportLAN : MonoBehaviour {
    public Network network;
    public Text connectionTxt;
    bool permission;
    int containerID;
    int picsNumber, counter;
    VoidMethod Callback;
    static ImportLAN instance;
    public static ImportLAN Instance {
        get {
            // FindObjectsOfTypeAll also returns inactive objects, so the panel is found while
            // hidden; indexing [0] throws if none exists.
            if (instance == null)
                instance = Resources.FindObjectsOfTypeAll(typeof(ImportLAN))[0] as ImportLAN;
            return instance;
        }
    }

    public void Open(int containerID, VoidMethod Callback) {
        this.Callback = Callback;
        this.containerID = containerID;
        gameObject.SetActive(true);
    }
    public void Close() {
        gameObject.SetActive(false);
        if (Callback != null)
            Callback();
    }
    void OnEnable() {
        network.ConnectEvent.AddListener(Connetced);
        network.DisconnectEvent.AddListener(Disconnected);
        network.MsgHandler = DataCatch;
        network.StartClient();
    }
    void OnDisable() {
        network.StopClient();
    }
    void Connetced() {
        connectionTxt.text = "Connected";
        connectionTxt.color = Color.green;
    }
    void Disconnected() {
        connectionTxt.text= "Disconnected";
        connectionTxt.color = Color.red;
        LoadBar.Stop();
    }
    void DataCatch(Network.DataObject data) {
        Debug.Log(permission + " " + (data.args.Length > 0 ? data.args[0] : string.Empty));
        // args[1] carries the announced count; int.Parse throws if it is not a number.
        if (data.args.Length > 1 && data.args[0] == "Ask") {
            PopUpYesNo.Create("Czy pozwolić na import?", () => {
                permission = false;
                network.Send(null, "no");
            }, () => {
                permission = true;
                counter = 0;
                picsNumber = int.Parse(data.args[1]);
                network.Send(null, "yes");
            });
        }else if (permission && data.args.Length > 0 && data.args[0] == "data") {
            LoadBar.Run(MyExtensions.LangGet("loading"));
            string name = data.args.Length > 1 ? data.args[1] : "unnamed";
            GeneratePictogram(containerID ,name, data.bytes);
        }
    }
    void GeneratePictogram(int parentID ,string name, byte[] bytes) {
        Debug.Log(name + " " + bytes.Length);
        int id = Data.AddPictogram(parentID);
        Data.pictograms[id].name = name;
        ImageEditor.SetImageFromBytes(Data.pictograms[id], Generated, bytes);
    }
    void Generated(bool success) {
        Debug.Log(success);
        // Every finished picture counts, failed ones too, so the import ends after picsNumber
        // results.
        counter++;
        if (picsNumber == counter) {
            LoadBar.Stop();
            Information.Create(MyExtensions.LangGet("information"), "Import został zakończony!", Close, Information.InfoType.Info);
        }
    }
}
