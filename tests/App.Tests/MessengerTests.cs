/*
 * Exercises the messenger against the test server. Tests cover loading a conversation, sending
 * text, deleting a message, addressing push notifications, the composer's checks and attachments,
 * first contact, and delivered notifications and polling. Each test seeds server state with Send
 * or a direct API post, then opens the mailer through AppFixture.Run and asserts on the scene tree
 * or on printed output. Send is internal, so other test classes can seed conversations the same
 * way the messenger stores them. Every test presses Escape at the end, because the running scene
 * is shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace App.Tests
{
    public class MessengerTests
    {
        /// <summary>
        /// Scene path of the mailer panel; the chat and composer paths are built on it.
        /// </summary>
        const string Mailer = "Canvas/View_Resources/mailer";

        static AacServer.CloudServer Server => CloudServerFixture.Server;

        /// <summary>A message put on the server as the messenger sends it (AddMessage).</summary>
        internal static void Send(AacServer.User from, AacServer.User to, string content)
        {
            // The title is left empty and a single to_user[] entry names one recipient.
            // EnsureSuccessStatusCode makes a rejected post throw, so the test fails at setup
            // rather than at a later assertion.
            using (var http = new HttpClient())
                http.PostAsync(Server.Url + "/wim/api/get?method=AddMessage", new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("title", ""), new KeyValuePair<string, string>("content", content),
                    new KeyValuePair<string, string>("from_user", from.Id.ToString()), new KeyValuePair<string, string>("to_user[]", to.Id.ToString()) }))
                    .Result.EnsureSuccessStatusCode();
        }

        [Fact]
        public void Conversation_ShowsMessages_SendsAText_AndDeletesOwnMessage()
        {
            // A fresh login per run keeps earlier runs' messages out of this conversation.
            var friend = Server.AddUser("kuba" + Guid.NewGuid().ToString("N").Substring(0, 6), "Kuba");
            var user = CloudServerFixture.Enter("Ola");
            // One message each way, so the conversation holds exactly the two counted in the
            // contact row as [2].
            Send(friend, user, "Cześć Ola");
            Send(user, friend, "Cześć Kuba");

            string opened = AppFixture.Run("click Canvas/View_Menu/GoToResources", "wait 1", "call Canvas/View_Resources EnableMailer", "wait 2", "tree " + Mailer);
            Assert.Contains("txt \"Kuba [2]\"", opened);
            Assert.Contains("titleBar \"Rozmowa z: Kuba\"", opened);
            Assert.True(opened.IndexOf("Cześć Ola") < opened.IndexOf("Cześć Kuba"), opened);   // newest at the bottom

            // The text is typed into the fast-response field before SendText, because SendText
            // sends what that field holds.
            string sent = AppFixture.Run("type " + Mailer + "/chat/fastResponseIF Dzień dobry", "call " + Mailer + "/chat SendText", "wait 2", "tree " + Mailer + "/chat");
            Assert.Contains("contentUI \"Dzień dobry\"", sent);
            Assert.Contains("messagesRange \"0-2\"", sent);

            // Deletes the user's own message through the unit's Delete. The tree read after the
            // wait must lose that message but keep the newly sent one.
            CloudTests.Active<ChatUnitExpendable>().First(u => u.contentUI.text == "Cześć Kuba").Delete();
            string deleted = AppFixture.Run("wait 2", "tree " + Mailer + "/chat");
            Assert.DoesNotContain("Cześć Kuba", deleted);
            Assert.Contains("Dzień dobry", deleted);
            AppFixture.Run("key Escape", "wait 0.5");
        }

        [Fact]
        public void ChatMessage_PushGoesToItsAddressee_WhenAnotherConversationIsOpenedBeforeTheAnswer()
        {
            string id = Guid.NewGuid().ToString("N").Substring(0, 6);
            // The third argument gives each friend a distinct push id. The printed output then
            // shows which friend a push was sent to.
            var first = Server.AddUser("tola" + id, "Tola", "push-tola-" + id);
            var other = Server.AddUser("olek" + id, "Olek", "push-olek-" + id);
            var user = CloudServerFixture.Enter("Ola");
            Send(first, user, "Od Toli");
            Send(other, user, "Od Olka");
            AppFixture.Run("click Canvas/View_Menu/GoToResources", "wait 1", "call Canvas/View_Resources EnableMailer", "wait 2");
            // Contact rows carry the friend's id as a string in data, which is how the row for a
            // given user is picked.
            CloudTests.Active<MessangerClient_Prefab>().First(r => (string)r.data == first.Id.ToString()).OnClick();
            AppFixture.Run("wait 2");
            var chat = CloudTests.Active<ChatController>().Single();
            chat.fastResponseIF.text = "Do Toli";
            // Printed captures everything written during the block. SendText and the tap on the
            // other row happen with no wait between them, so the server's answer arrives after the
            // open conversation has changed.
            string printed = AppFixture.Printed(() =>
            {
                chat.SendText();   // the other conversation is tapped before the server answers
                CloudTests.Active<MessangerClient_Prefab>().First(r => (string)r.data == other.Id.ToString()).OnClick();
                AppFixture.Run("wait 2");
            });
            // The push must follow the conversation the message was sent in, not the one open when
            // the answer came back.
            Assert.Contains("push-tola-" + id, printed);
            Assert.DoesNotContain("push-olek-" + id, printed);
            AppFixture.Run("key Escape", "wait 0.5");
        }

        [Fact]
        public void Composer_RefusesNoContactAndEmptyMessage_SendsTextWithACloudResource()
        {
            var friend = Server.AddUser("ewa" + Guid.NewGuid().ToString("N").Substring(0, 6), "Ewa");
            var user = CloudServerFixture.Enter("Ola");
            // Uploads a cloud resource named Plan lekcji, so AddResource has an entry to list.
            CloudServerFixture.Upload(user, "Plan lekcji", "1", new byte[] { 1, 2 });
            Send(friend, user, "Hej");
            AppFixture.Run("click Canvas/View_Menu/GoToResources", "wait 1", "call Canvas/View_Resources EnableMailer", "wait 2");
            var composer = CloudTests.Active<ChatController>().Single().composer;

            // EnableWrite opens the composer with no contact chosen, so Accept is refused with the
            // contact message.
            composer.EnableWrite();
            Assert.Contains("Wybierz przynajmniej jeden kontakt", AppFixture.Run("call " + CloudTests.PathOf(composer.transform) + " Accept", "wait 0.2", "tree Canvas"));
            // After the popup is dismissed, Decline closes the composer and OpenComposer reopens
            // it from the chat. The next refusal is about the empty message, so the reopened
            // composer has a contact.
            AppFixture.Run("click Canvas/Information(Clone)/Accept", "call " + CloudTests.PathOf(composer.transform) + " Decline", "call " + Mailer + "/chat OpenComposer", "wait 0.2");
            // The path is read again after reopening, so later commands reach the current
            // composer.
            string path = CloudTests.PathOf(composer.transform);
            Assert.Contains("Wiadomość jest pusta.", AppFixture.Run("call " + path + " Accept", "wait 0.2", "tree Canvas"));

            // The text goes in before AddResource, whose list is then answered by tapping the
            // uploaded resource's row.
            AppFixture.Run("click Canvas/Information(Clone)/Accept", "type " + CloudTests.PathOf(composer.contentIF.transform) + " Zobacz plan", "call " + path + " AddResource", "wait 1");
            CloudTests.Active<ListVerticalTextElement>().First(e => e.title.text == "Plan lekcji").OnClick();
            string sent = AppFixture.Run("wait 0.2", "call " + path + " Accept", "wait 2", "tree " + Mailer + "/chat");
            Assert.Contains("contentUI \"Zobacz plan\"", sent);
            // Reads ten messages of the friend–user conversation and requires the attached
            // resource's name in the stored JSON.
            using (var http = new HttpClient())
                Assert.Contains("\"name\":\"Plan lekcji\"", http.PostAsync(Server.Url + "/wim/api/get?method=GetMessagesFromConversation", new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("from", friend.Id.ToString()), new KeyValuePair<string, string>("to", user.Id.ToString()),
                    new KeyValuePair<string, string>("range", "10"), new KeyValuePair<string, string>("counter", "0") })).Result.Content.ReadAsStringAsync().Result);
            AppFixture.Run("key Escape", "wait 0.5");
        }

        [Fact]
        public void FirstMessage_ToANewContact_ClosesTheComposer()
        {
            var friend = Server.AddUser("iga" + Guid.NewGuid().ToString("N").Substring(0, 6), "Iga");
            var user = CloudServerFixture.Enter("Ola");
            // AddFriend with the friend's key and the user's id makes the friend a contact with no
            // conversation yet, so the message below is the first one.
            using (var http = new HttpClient())
                http.PostAsync(Server.Url + "/wim/api/get?method=AddFriend", new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("client_key", friend.FriendKey), new KeyValuePair<string, string>("cid", user.Id.ToString()) }))
                    .Result.EnsureSuccessStatusCode();
            const string Composer = Mailer + "/mailComposer";
            // Opens a fresh composer, adds the only contact offered by the list, and types the
            // text.
            AppFixture.Run("click Canvas/View_Menu/GoToResources", "wait 1", "call Canvas/View_Resources EnableMailer", "wait 2",
                "call " + Composer + " EnableWrite", "call " + Composer + " AddContact", "wait 1",
                "click Canvas/ListController(Clone)/scroll/content/ListVerticalTextElement(Clone)", "type " + Composer + "/contentIF Pierwsza wiadomość");
            // No printed error and no mailComposer left in the mailer's tree mean the first
            // message closed the composer.
            string sent = AppFixture.Printed("call " + Composer + " Accept", "wait 2");
            Assert.DoesNotContain("[error]", sent);
            Assert.DoesNotContain("mailComposer", AppFixture.Run("tree " + Mailer));
            AppFixture.Run("key Escape", "wait 0.5");
        }

        [Fact]
        public void DeliveredPush_OfAMessage_GivesItsToast_AndTappedOpensThatConversation()
        {
            var friend = Server.AddUser("ala" + Guid.NewGuid().ToString("N").Substring(0, 6), "Ala");
            var user = CloudServerFixture.Enter("Ola");
            Send(friend, user, "Otwórz mnie");
            // sent as the friend's device sends it (ChatController.SendPush), to this device's player id
            PELVIREX.OneSignalManager.SendNotification(new Dictionary<string, string> { { "pl", "Nowa wiadomość od Ala" } }, Config_CYRORIX.NotifyType.Message,
                new List<string> { PELVIREX.OneSignalManager.UserID }, new Dictionary<string, object> { { "from", friend.Id } });
            // Polls the tree every 0.2 s, at most twenty times, until the toast naming the
            // friend's id appears, because delivery is asynchronous.
            string toast = "";
            for (int i = 0; i < 20 && !toast.Contains("Nowa wiadomość od: " + friend.Id); i++) toast = AppFixture.Run("wait 0.2", "tree Canvas");
            Assert.Contains("Nowa wiadomość od: " + friend.Id, toast);
            // notification open taps the delivered notification, which must open the sender's
            // conversation with its message.
            string opened = AppFixture.Run("notification open", "wait 3", "tree " + Mailer);
            Assert.Contains("titleBar \"Rozmowa z: Ala\"", opened);
            Assert.Contains("contentUI \"Otwórz mnie\"", opened);
            AppFixture.Run("key Escape", "wait 0.5");
        }

        [Fact]
        public void NewMessage_PollShowsTheButton_ThatOpensTheMailer_AndTheLastReadIdIsKept()
        {
            var friend = Server.AddUser("ania" + Guid.NewGuid().ToString("N").Substring(0, 6), "Ania");
            var user = CloudServerFixture.Enter("Ola");
            Send(friend, user, "Nowa wiadomość");

            string polled = "";   // the service asks every 10 s from the scene's start, then the answer comes over the network
            // Thirty polls of 0.5 s give up to 15 s, which covers one full 10 s polling interval
            // plus the network answer.
            for (int i = 0; i < 30 && !polled.Contains("newMessageButton"); i++) polled = AppFixture.Run("wait 0.5", "tree MessangerService");
            Assert.Contains("newMessageButton", polled);
            string opened = AppFixture.Run("click MessangerService/newMessageButton", "wait 2", "tree " + Mailer);
            Assert.Contains("contentUI \"Nowa wiadomość\"", opened);
            // The received-messages file must record the friend's id as the client, so the last
            // message read is remembered.
            Assert.Contains("\"client\":\"" + friend.Id + "\"", System.IO.File.ReadAllText(UserConfig.receivedMessagesPath));
            AppFixture.Run("key Escape", "wait 0.5");
        }
    }
}
