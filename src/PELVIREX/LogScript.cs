/*
 * Copies the attached Text's content after its first space into the console through
 * ConsoleManager, for example "cmd reset level" inserts "reset level".
 */
using PELVIREX.UI.Dialogs;
using UnityEngine;


namespace PELVIREX
{
    public class LogScript : MonoBehaviour
    {
               
        public void Click()
        {
            string text = this.GetComponent<UnityEngine.UI.Text>().text;
            string afterSpace = string.Empty;

            // With no space, the loop finds nothing and an empty string is inserted.
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == ' ')
                {
                    for (int j = i + 1; j < text.Length; j++)
                    {
                        afterSpace += text[j];
                    }
                    break;
                }
            }
            ConsoleManager.InsertTextToConsole(afterSpace);
        }

    }
}
