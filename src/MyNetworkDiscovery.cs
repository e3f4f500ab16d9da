/*
 * Extends Unity network discovery so each received broadcast goes to a replaceable callback, and
 * adds a stop that halts its coroutines before broadcasting ends.
 */
using UnityEngine;
using UnityEngine.Networking;

public class MyNetworkDiscovery : NetworkDiscovery {
    public delegate void NetworkDiscoveredMethod(string fromAddress, string data);
    public NetworkDiscoveredMethod OnReceived;

    public override void OnReceivedBroadcast(string fromAddress, string data) {
        if (OnReceived != null) {
            OnReceived(fromAddress, data);
        }
    }

    public void Stop() {
        StopAllCoroutines();
        StopBroadcast();
    }
}
