using UnityEngine;

/// <summary>
/// The detail panel of a cloud resource: opening it fills Resources_Global's title, size and
/// description for that resource; its "take" button is wired to Resources_Global.ActualDownload.
/// </summary>
public class ResourceDetail : SubView
{
    private static ResourceDetail instance;
    public static ResourceDetail Instance
    {
        get
        {
            if (instance == null) instance = Resources.FindObjectsOfTypeAll(typeof(ResourceDetail))[0] as ResourceDetail;
            return instance;
        }
    }

    public void Enable(ServerResource resource)
    {
        base.Enable();
        Resources_Global.Instance.InitializeActual(resource);
    }
}
