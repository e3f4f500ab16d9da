/*
 * Sets up OneSignal push notifications when the late-start hook runs. Incoming and opened
 * notifications are routed to inspector-configured UnityEvents by a "type" value in their data.
 * The class also records this device's OneSignal user ID and sends notifications to lists of
 * player IDs. OnLateAppStart registers the static handlers, tags the device, stores the instance
 * in self and asks for IDs. The handlers read receivers through the self field, so they depend on
 * OnLateAppStart having set it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PELVIREX
{
    public class OneSignalManager : MonoBehaviourPELVIREX
    {
        public enum Sound { NotSet, Alarm }
        public enum Picture { NotSet, Logo }

        public OneSignalManager.Sound defaultSound = Sound.NotSet;
        public OneSignalManager.Picture defaultPicture = global::PELVIREX.OneSignalManager.Picture.NotSet;

        public string appID = "YOUR_ONESIGNAL_APP_ID";
        /// <summary>
        /// Holds "1" until CatchUserID stores the ID OneSignal reports.
        /// </summary>
        private static string _USERID = "1";
        public List<OSNType> receivers = new List<OSNType>();

        [Serializable]
        public class OSNType
        {
            public string type;
            public OSNUnityEvent OnReceived;
            public OSNUnityEvent OnOpened;
        }

        [Serializable]
        public class OSNUnityEvent : UnityEvent<OSNotification> { }

        private static OneSignalManager self;
        public static OneSignalManager Self
        {
            get
            {
                // Falls back to the first OneSignalManager Unity's resources search returns,
                // inactive objects included, when none has been stored yet.
                if (self == null)
                    self = Resources.FindObjectsOfTypeAll(typeof(OneSignalManager))[0] as OneSignalManager;
                return self;
            }
        }

        public static string UserID
        {
            get
            {
                return _USERID;
            }
        }

        /** USTAWIENIA */
        public static bool active = true;

        public override void OnLateAppStart()
        {
            Debug.Log("Initializing Onesignal with appid: " + appID);

            OneSignal.UnityBuilder result = OneSignal.StartInit(appID, null);
            result = result.HandleNotificationReceived(HandleNotificationReceived);

            // Notifications arriving while the app is in focus are still shown as notifications.
            result.HandleNotificationOpened(HandleNotificationOpened)
                .InFocusDisplaying(OneSignal.OSInFocusDisplayOption.Notification)
                .EndInit();

            // Tags record the Android SDK level, the stored hash value or "none", and the app
            // version.
            Dictionary<string, string> tags = new Dictionary<string, string>();
            tags.Add("android_version", AndroidJavaUti.GetSDKInt().ToString());
            tags.Add("structure_version", PlayerPrefs.GetString("hash", "none"));
            tags.Add("app_version", Application.version);
            OneSignal.SendTags(tags);

            self = this;

            GetUserID(CatchUserID);
        }

        private void CatchUserID(string uid)
        {
            _USERID = uid;
        }

        static void HandleNotificationReceived(OSNotification notification)
        {
            if (notification.payload.additionalData != null &&
                notification.payload.additionalData.ContainsKey("type"))
            {
                // The data's type is compared through ToString, so a numeric type matches a
                // receiver type written as the same digits.
                List<OSNType> list = self.receivers.FindAll(x => x.type == notification.payload.additionalData["type"].ToString());

                foreach (var x in list)
                    x.OnReceived.Invoke(notification);
            }
        }

        public static void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
            if (result.notification.payload.additionalData != null &&
                result.notification.payload.additionalData.ContainsKey("type"))
            {
                List<OSNType> list = self.receivers.FindAll(x => x.type == result.notification.payload.additionalData["type"].ToString());

                foreach (var x in list)
                    x.OnOpened.Invoke(result.notification);
            }
        }

        /// <summary>
        /// Pobiera API key tego usera
        /// </summary>
        /// <param name="Callback"></param>
        static void GetUserID(StringMethod Callback)
        {
            Debug.Log("Onesignal call IdsAvailable");
            OneSignal.IdsAvailable((userId, pushToken) =>
            {
                Debug.Log("IdsAvailable returns userid " + userId + " and pushtoken " + pushToken);
                // IDs may arrive before a push token exists; the callback fires only once a token
                // is present.
                if (pushToken != null)
                {
                    Debug.Log("Got User ID: " + userId);
                    Callback(userId);
                }
                else
                    Debug.Log("Onesignal PushToken is null");
            });
        }

        public static void SendNotification(Dictionary<string, string> content, object type, List<string> toUsers,
            Dictionary<string, object> parameters, ResponseMethod Log = null, Picture smallIcon = Picture.NotSet,
             Picture largeIcon = Picture.NotSet, Picture bigPicture = Picture.NotSet, Sound sound = Sound.NotSet,
            string ledColor = "00FF00FF")
        {
            // Captured by the callback, so if IdsAvailable calls back more than once only the
            // first call builds and posts a message; later calls just log.
            bool sending = false;

            OneSignal.IdsAvailable((userId, pushToken) =>
            {
                if (!sending)
                {
                    sending = true;


                    // Without a push token nothing is posted, and Log, if given, receives false
                    // with a null response.
                    if (pushToken != null)
                    {
                        if (parameters == null)
                            parameters = new Dictionary<string, object>();
                        // Sets "type" in the caller's dictionary, replacing one that is already
                        // there.
                        parameters["type"] = type;

                        Dictionary<string, object> msg = new Dictionary<string, object>();
                        msg["contents"] = content;
                        msg["data"] = parameters;
                        // Recipients are OneSignal player IDs, such as the UserID other devices
                        // report.
                        msg["include_player_ids"] = toUsers;

                        // Optional images and sound are sent by lowercase enum name, e.g.
                        // Picture.Logo becomes "logo" and Sound.Alarm becomes "alarm"; NotSet
                        // leaves the field out.
                        if (smallIcon != Picture.NotSet)
                            msg["small_icon"] = smallIcon.ToString().ToLower();

                        if (largeIcon != Picture.NotSet)
                            msg["large_icon"] = largeIcon.ToString().ToLower();

                        if (bigPicture != Picture.NotSet)
                            msg["big_picture"] = bigPicture.ToString().ToLower();

                        if (sound != Sound.NotSet)
                            msg["android_sound"] = sound.ToString().ToLower();

                        // The LED colour is always sent, whether given or left at its default.
                        msg["android_led_color"] = ledColor;

                        // Log receives true with the success response or false with the failure
                        // response.
                        OneSignal.PostNotification(msg, (Dictionary<string, object> responseSuccess) => {
                            if (Log != null)
                                Log(true, responseSuccess);
                        }, (Dictionary<string, object> responseFailure) => {
                            if (Log != null)
                                Log(false, responseFailure);
                        });
                    }
                    else if (Log != null)
                        Log(false, null);
                }
                else
                    Debug.Log("Already sending!");
            });
        }
    }
}
