// Stand-in for the Android Native plug-in's runtime permissions (AN_Permission, PermissionsManager):
// every permission is granted. Only the members the app's code calls are written.

public enum AN_Permission
{
	CAMERA,
	RECORD_AUDIO,
	ACCESS_COARSE_LOCATION,
	ACCESS_FINE_LOCATION,
	READ_SMS,
	MY_PERMISSIONS_REQUEST_READ_SMS,
	PROCESS_OUTGOING_CALLS,
	READ_PHONE_STATE,
	WRITE_EXTERNAL_STORAGE,
	READ_EXTERNAL_STORAGE
}

public class PermissionsManager
{
	static PermissionsManager instance;

	public static PermissionsManager Instance
	{
		get
		{
			if (instance == null)
				instance = new PermissionsManager();
			return instance;
		}
	}

	public static bool IsPermissionGranted(AN_Permission permission)
	{
		return true;
	}

	// Nothing to ask: every permission is already granted.
	public void RequestPermissions(params AN_Permission[] permissions)
	{
	}
}
