/*
 * A resource row with separate accept and decline actions. Initialize stores both and sets up the
 * row through the string Init with no click method, so clicking the row itself does nothing.
 * Accept and Decline each run their action only when it is set.
 */
using System;
using UnityEngine;

using Random = UnityEngine.Random;
using UnityEngine.UI;
using PELVIREX;
using UnityEngine.Networking;

public class UniversalYesNo : UniversalResource
{
    VoidMethod acceptMethod;
    VoidMethod declineMethod;

    public void Initialize(string title, string size, VoidMethod acceptMethod, VoidMethod declineMethod, Sprite s = null)
    {
        this.acceptMethod = acceptMethod;
        this.declineMethod = declineMethod;

        Init(title, size, null, s);
    }

    public void Accept()
    {
        if (acceptMethod != null)
            acceptMethod.Invoke();
    }

    public void Decline()
    {
        if (declineMethod != null)
            declineMethod.Invoke();
    }
}
