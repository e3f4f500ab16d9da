/*
 * Runs a dialog that records a clip from the first microphone, shows progress, saves it as a WAV
 * file and returns its path. Record starts capture and turns on Update, which counts time and
 * calls Stop once recordingTime is reached. Stop ends capture and saves through End, after which
 * Play replays the clip. Disable, also registered as the left menu's return handler, passes the
 * saved path to acceptCallback and destroys the clip and the dialog.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX.UI.Dialogs
{
    public class PopUpMicrophone : MonoBehaviour
    {
        public AudioClip myClip;
        public AudioSource audioSource;
        private string actualDevice;
        private AudioClip recordedClip;
        public string fileName;
        public GameObject playGO, recordGO, stopGO;
        public Image timePan;
        public Text titleText;
        public Text timerText;
        private string tempName;
        public int recordingTime = 10;
        public int audioFrequence = 10000;
        private float timer;

        public StringMethod acceptCallback;

        public static void Create(string _title, StringMethod _acceptCallback, int siblingIndex = 0)
        {
            _title = TextTranslationModule.GetWord(_title);
            GameObject go = Instantiate(UniversalElements.Instance.popUpRecord);
            UniversalElements.ResetElementInCanvas(go.GetComponent<RectTransform>());
            go.GetComponent<PopUpMicrophone>().Enable(_title, _acceptCallback, siblingIndex);
        }

        public void Enable(string title, StringMethod _acceptCallback, int siblingIndex = 0)
        {
            titleText.text = title;
            acceptCallback = _acceptCallback;

            View_LeftMenu.Instance.SetReturnMethod(Disable);
        }

        public void Record()
        {
            recordGO.SetActive(false);
            stopGO.SetActive(true);

            Enable();

            timerText.text = "00:00";
            timer = 0;
            // Enabling the component is what makes Update tick, and Stop and Update switch it off
            // again.
            enabled = true;
        }

        void Update()
        {
            timer += Time.deltaTime;
            // The bar fills in proportion to the recording, so 5 s into a 10 s recording it is at
            // 0.5.
            timePan.fillAmount = timer / recordingTime;
            timerText.text = "00:" + (timer).ToString("F0");
            // The clip is started non-looping and recordingTime seconds long, so stopping at that
            // time matches its end.
            if (timer >= recordingTime)
            {
                Stop();
                enabled = false;
            }
        }

        public void Stop()
        {
            enabled = false;
            End();

            stopGO.SetActive(false);
            playGO.SetActive(true);
        }

        public void Play()
        {
            audioSource.clip = recordedClip;
            audioSource.Play();
        }

        public void Enable()
        {
            FindDevices();
        }

        void FindDevices()
        {
            string[] devices = Microphone.devices;

            // With no device, or with the first device already recording, nothing starts and recordedClip
            // stays unset.
            if (devices.Length > 0)
            {
                if (!Microphone.IsRecording(devices[0]))
                {
                    actualDevice = devices[0];
                    recordedClip = Microphone.Start(actualDevice, false, recordingTime, audioFrequence);
                }
            }
        }

        public void End()
        {
            Microphone.End(actualDevice);
            StopCoroutine("EndOfRecording");
            // Each save gets a unique name under the Audios folder of persistentDataPath.
            tempName = Path.Combine(Path.Combine(Application.persistentDataPath, "Audios"), CommonManager.GetUniqueString() + ".wav");
            AudioRecorder.Save(tempName, recordedClip);
        }

        public void Disable()
        {
            AudioController.Instance.ClickSound();
            if (Microphone.IsRecording(actualDevice))
            {
                Microphone.End(actualDevice);
            }
            // If Stop never ran, tempName is still null when it reaches the callback.
            acceptCallback(tempName);
            // The recorded clip is destroyed with the dialog, so callers receive only the file
            // path.
            Destroy(recordedClip);
            Destroy(gameObject);
            View_LeftMenu.Instance.SetReturnMethod(null);
        }
    }
}
