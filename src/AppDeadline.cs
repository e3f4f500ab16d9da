/*
 * Enforces a trial deadline by checking the date reported by a remote time service.
 * StartVerification must run first: it parses deadlineString into deadline and then starts the
 * getTime coroutine. The coroutine polls the service once every 60 seconds for as long as this
 * component runs. A failed or empty reply raises OnConnectionProblem. A reply later than the
 * deadline opens a dialog whose accept action is CommonManager.TurnOff.
 */
using System;
using UnityEngine;
using UE = UnityEngine.Events;
using System.Collections;
using System.Globalization;

using PELVIREX;
using PELVIREX.UI.Dialogs;

public class AppDeadline : MonoBehaviour
{
    public string url= "https://time-service.example/time.php";
    public string deadlineString;
    public string dateFormat = "dd/MM/yyyy";

    public UE.UnityEvent<string> OnConnectionProblem;

    protected DateTime deadline;

    public void StartVerification ()
    {
        // The deadline and the server's reply are both parsed with the same dateFormat and the
        // invariant culture, so the service must answer in that exact format.
        deadline = DateTime.ParseExact (deadlineString, dateFormat, System.Globalization.CultureInfo.InvariantCulture);
        StartCoroutine (getTime ());
    }

    IEnumerator getTime ()
    {
        // The loop has no exit, so OutOfTime is called again on every poll that stays past the
        // deadline.
        while (true)
        {
            WWW request = new WWW (url);

            yield return request;
            if (!string.IsNullOrEmpty (request.error))
            {
                OnConnectionProblem.Invoke (request.error);
            }
            else if (!string.IsNullOrEmpty (request.text))
            {
                // Spaces are removed before ParseExact because any extra character breaks an
                // exact-format parse.
                string t = request.text.Replace (" ", string.Empty);
                DateTime actual = DateTime.ParseExact (t, dateFormat, CultureInfo.InvariantCulture);
                // With a date-only format both values fall at midnight, so r > 0 only from the day
                // after the deadline; the deadline day itself still passes.
                int r = actual.CompareTo (deadline);
                if (r > 0)
                {
                    OutOfTime ( );
                }
            }
            else
            {
                OnConnectionProblem.Invoke (MyExtensions.LangGet ("connectionProblem"));
            }
            yield return new WaitForSeconds (60);
        }
    }

    protected void OutOfTime ()
    {
        string title = "Uwaga!";
        string description = "Twój czas testowania aplikacji dobiegł końca.";
        // The delegate is static and built once, then reused by every dialog this class creates.
        if (si == null) si = new Information.AcceptFunction (CommonManager.TurnOff);
        Information.Create (title, description, si, Information.InfoType.Info);

    }

    static Information.AcceptFunction si;
}
