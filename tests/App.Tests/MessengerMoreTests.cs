/*
 * Drives the messenger through the app's command console and checks both the scene tree and what
 * the test server stored. The shared CloudServerFixture supplies the server and its accounts. Each
 * test creates a friend with a unique login, logs in as Ola, and sends UI commands through
 * AppFixture.Run. It then reads the stored messages back with Conversation, which posts straight
 * to the server API instead of going through the app. Each test ends by pressing Escape or
 * dismissing the information popup, because the next test reuses the same running scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace App.Tests
{
    public class MessengerMoreTests
    {
        /// <summary>
        /// Scene path of the mailer panel under the resources view. The chat and composer paths
        /// below are built by appending to it.
        /// </summary>
        const string Mailer = "Canvas/View_Resources/mailer";

        static AacServer.CloudServer Server => CloudServerFixture.Server;

        /// <summary>The stored conversation of two users as the server gives it (newest first).</summary>
        static string Conversation(AacServer.User a, AacServer.User b)
        {
            // Posts the same form fields the messenger uses, with range 1 and counter 0, and
            // blocks on Result so the stored state is read before any assertion runs. The raw JSON
            // is returned unparsed, so callers match substrings such as from_user_id or .jpg.
            using (var http = new HttpClient())
                return http.PostAsync(Server.Url + "/wim/api/get?method=GetMessagesFromConversation", new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("from", a.Id.ToString()), new KeyValuePair<string, string>("to", b.Id.ToString()),
                    new KeyValuePair<string, string>("range", "1"), new KeyValuePair<string, string>("counter", "0") })).Result.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void Conversation_PagesByTen_TapReadsAloud_ReplyComposerAndChatSendPictogramSentences()
        {
            // The six characters from a fresh GUID keep the friend's login unique on a server
            // shared by all tests.
            var friend = Server.AddUser("piotr" + Guid.NewGuid().ToString("N").Substring(0, 6), "Piotr");
            var user = CloudServerFixture.Enter("Ola");
            // Twelve messages lettered by index: i = 1 gives 'A' and i = 12 gives 'L', so A is the
            // oldest and L the newest.
            for (int i = 1; i <= 12; i++) MessengerTests.Send(friend, user, "Wiadomość nr " + (char)('A' + i - 1));
            // The try/finally makes Escape run even when an assertion fails, so the mailer is not
            // left open for the next test.
            try
            {
                // With twelve messages listed newest first and ten per page, range 0-10 holds L
                // down to C. A is therefore left for the next page.
                string first = AppFixture.Run("click Canvas/View_Menu/GoToResources", "wait 1", "call Canvas/View_Resources EnableMailer", "wait 2", "tree " + Mailer + "/chat");
                Assert.Contains("messagesRange \"0-10\"", first);
                Assert.Contains("Wiadomość nr L", first);
                Assert.DoesNotContain("Wiadomość nr A", first);
                // ShowNext moves to range 10-12, which holds only the two oldest messages (B and
                // A). ShowBack returns to the first page.
                string next = AppFixture.Run("call " + Mailer + "/chat ShowNext", "wait 2", "tree " + Mailer + "/chat");
                Assert.Contains("messagesRange \"10-12\"", next);
                Assert.Contains("Wiadomość nr A", next);
                Assert.DoesNotContain("Wiadomość nr L", next);
                string back = AppFixture.Run("call " + Mailer + "/chat ShowBack", "wait 2", "tree " + Mailer + "/chat");
                Assert.Contains("messagesRange \"0-10\"", back);

                // The unit is found among the active components by its text rather than by a scene
                // path. Its OnClick must print the text, because reading aloud goes to the printed
                // output.
                var unit = CloudTests.Active<ChatUnitExpendable>().First(u => u.contentUI.text == "Wiadomość nr L");
                Assert.Contains("Wiadomość nr L", AppFixture.Printed(() => unit.OnClick()));
                unit.Response();
                var composer = CloudTests.Active<ChatController>().Single().composer;
                Assert.True(composer.gameObject.activeInHierarchy);
                // The composer's path is taken from the live transform, so the console commands
                // reach this exact instance.
                string path = CloudTests.PathOf(composer.transform);
                // EditSentence opens the pictogram picker. Picking the first element, completing,
                // and then Accept sends the sentence as a picture, so the stored conversation must
                // hold a message from the user that names a .jpg.
                AppFixture.Run("call " + path + " EditSentence", "wait 0.5",   // the composer's pictogram sentence
                    "click Canvas/View_PickElements/container/Scroll/content/PickElement(Clone)", "click Canvas/View_PickElements/Complete", "wait 1",
                    "call " + path + " Accept", "wait 2");
                string composed = Conversation(user, friend);
                Assert.Contains("\"from_user_id\":\"" + user.Id + "\"", composed);
                Assert.Contains(".jpg", composed);
                // A successful send closes the reply composer.
                Assert.False(composer.gameObject.activeInHierarchy);

                // SendPecsSentence on the chat itself sends a second picture sentence. The
                // conversation text must change from the one read after the composer's send.
                AppFixture.Run("call " + Mailer + "/chat SendPecsSentence", "wait 0.5",
                    "click Canvas/View_PickElements/container/Scroll/content/PickElement(Clone)", "click Canvas/View_PickElements/Complete", "wait 2");
                string sent = Conversation(user, friend);
                Assert.NotEqual(composed, sent);
                Assert.Contains(".jpg", sent);   // the rendered sentence picture was stored
            }
            finally { AppFixture.Run("key Escape", "wait 0.5"); }
        }

        [Fact]
        public void SendMessageView_ChoosesAClient_SendsAndShowsTheAnswer()
        {
            string id = Guid.NewGuid().ToString("N").Substring(0, 6);
            // Keeps the friend's row distinguishable from every other user in the list.
            var friend = Server.AddUser("zosia" + id, "Zosia " + id);   // a name of its own: the list shows every user
            var user = CloudServerFixture.Enter("Ola");
            var view = View_SendMessage.Instance;
            view.Enable();
            view.title.text = "Temat";
            view.message.text = "Treść do Zosi";
            // Accept on the view opens a contact list. The friend's row is then tapped by its
            // unique name.
            AppFixture.Run("call " + CloudTests.PathOf(view.transform) + " Accept", "wait 1");
            CloudTests.Active<ListVerticalTextElement>().First(e => e.title.text == friend.Name).OnClick();
            // The information popup's text is captured before it is dismissed, because dismissing
            // removes it from the tree.
            string shown = AppFixture.Run("wait 1", "tree Canvas/Information(Clone)");
            AppFixture.Run("click Canvas/Information(Clone)/Accept", "wait 0.2");
            Assert.Contains("Wiadomość wysłana", shown);
            Assert.Contains("Treść do Zosi", System.Text.RegularExpressions.Regex.Unescape(Conversation(user, friend)));
        }

        [Fact]
        public void SendMessageView_WithoutServer_ShowsTheError()
        {
            CloudServerFixture.Enter("Ola");
            var view = View_SendMessage.Instance;
            view.Enable();
            // The server address is saved and cleared only around the Accept call. The finally
            // restores it so that later tests reach the server again.
            string url = Environment.GetEnvironmentVariable("AAC_SERVER");
            Environment.SetEnvironmentVariable("AAC_SERVER", null);
            string shown;
            try { shown = AppFixture.Run("call " + CloudTests.PathOf(view.transform) + " Accept", "wait 1", "tree Canvas/Information(Clone)"); }
            finally { Environment.SetEnvironmentVariable("AAC_SERVER", url); }
            // Dismisses the error and leaves the view with Back. This runs after the address has
            // been restored.
            AppFixture.Run("click Canvas/Information(Clone)/Accept", "call " + CloudTests.PathOf(view.transform) + " Back", "wait 0.2");
            Assert.Contains("title \"Błąd\"", shown);
        }
    }
}
