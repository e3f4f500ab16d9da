/*
 * Integration tests for the app's cloud features, run against an in-process server that stands in
 * for the real backend. CloudServerFixture starts that server lazily once and exports its URL
 * through AAC_SERVER before the app is entered. It also creates users, enters the app as one of
 * them and uploads resources in the same multipart form the app sends. Each test seeds server
 * state directly and then drives the app's UI through AppFixture.Run command strings. It asserts
 * on the returned tree text, on live scene components found with Active, and on what the server
 * holds afterwards. Tests that lower the server quota or clear AAC_SERVER restore it in finally
 * blocks, because every test shares the same server and environment.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using PELVIREX;
using Xunit;

namespace App.Tests
{
    /// <summary>The server replacement, started once in-process on a free port; the app is pointed at it (AAC_SERVER).</summary>
    public static class CloudServerFixture
    {
        /// <summary>
        /// Created on first access to Server and then kept for the rest of the process, so users
        /// and resources from earlier tests stay on it.
        /// </summary>
        static AacServer.CloudServer server;

        public static AacServer.CloudServer Server
        {
            get
            {
                // The lock makes concurrent first accesses start only one server and set the
                // environment variable only once.
                lock (typeof(CloudServerFixture))
                {
                    if (server == null)
                    {
                        // Port 0 is passed for the port, and a fresh GUID-named folder under the
                        // temp path holds the server's data, so no earlier run's files are picked
                        // up.
                        server = AacServer.CloudServer.Start(0, Path.Combine(Path.GetTempPath(), "aac-server-" + Guid.NewGuid().ToString("N")));
                        // The app reads its server address from this variable, so it must be set
                        // before the app first contacts the cloud; accessing Server before
                        // entering the app guarantees that order.
                        Environment.SetEnvironmentVariable("AAC_SERVER", server.Url);
                    }
                    return server;
                }
            }
        }

        /// <summary>A new user on the server, and the app's session entered as that user (the menu open).</summary>
        public static AacServer.User Enter(string name)
        {
            // The login is the lowercased display name plus six hex digits of a new GUID, so
            // repeated calls with the same display name still create distinct server users.
            var user = Server.AddUser(name.ToLowerInvariant() + Guid.NewGuid().ToString("N").Substring(0, 6), name);
            AppFixture.EnsureStarted();
            // Polls at most 60 times with half-second waits, about 30 seconds, until the app's
            // Settings.self exists; entering the app before that point would not find it ready.
            for (int i = 0; i < 60 && PELVIREX.Settings.self == null; i++) AppFixture.Run("wait 0.5");
            // The user's friend key is stored in the app's preferences before entering, so the
            // session started by EnterApp belongs to this server user.
            UnityEngine.PlayerPrefs.SetString("USER_FK", user.FriendKey);
            AppFixture.EnterApp(name, user.Id);
            return user;
        }

        /// <summary>A resource of the user put on the server as the app's single-file upload sends it.</summary>
        public static int Upload(AacServer.User user, string name, string type, byte[] file)
        {
            // The form field names, the fixed description, file name and file type, and the
            // resourceSize taken from the byte count mirror the app's single-file upload.
            var form = new MultipartFormDataContent
            {
                { new StringContent(user.Id.ToString()), "id" }, { new StringContent(name), "name" }, { new StringContent("opis"), "description" },
                { new StringContent(type), "type" }, { new ByteArrayContent(file), "resource", "resource.dat" },
                { new StringContent("Plik"), "fileName" }, { new StringContent("4"), "fileType" }, { new StringContent(file.Length.ToString()), "resourceSize" }
            };
            // The post blocks on Result, and EnsureSuccessStatusCode throws on a non-success
            // status, so a failed upload fails the test here rather than later.
            using (var http = new HttpClient())
                http.PostAsync(Server.Url + "/wim/api/get?method=AddSingleResource", form).Result.EnsureSuccessStatusCode();
            // The id is read back as the last of the user's resources on the server, so it belongs
            // to this upload only if the server lists resources in the order they were added; Last
            // throws if the list is empty.
            return Server.ResourcesOf(user.Id).Last().Id;
        }
    }

    /// <summary>
    /// Each test ends by dismissing its information pop-up and leaving the resources view with
    /// Escape, so the next test starts from the menu.
    /// </summary>
    public class CloudTests
    {
        /// <summary>
        /// Object paths of the two resource lists, the user's own cloud and the global catalogue,
        /// used in call and tree commands.
        /// </summary>
        const string Mine = "Canvas/View_Resources/localResources";
        const string Global = "Canvas/View_Resources/globalResources";

        static AacServer.CloudServer Server => CloudServerFixture.Server;

        [Fact]
        public void GlobalCatalogue_TileOpensDetail_TakingItAddsItToMyCloud()
        {
            // The published name gets four hex digits of a GUID, so its tile can be told apart
            // from tiles published by earlier runs on the shared server.
            var publisher = Server.AddUser("publisher", "Wydawca");
            string name = "Plan dnia " + Guid.NewGuid().ToString("N").Substring(0, 4);
            Server.Publish("Tablice", CloudServerFixture.Upload(publisher, name, "1", new byte[] { 1, 2, 3 }));
            var user = CloudServerFixture.Enter("Ola");

            // The resources view is opened from the menu and the global catalogue is switched on
            // by a direct call; the tree of its category container is returned for the assertions.
            string shown = AppFixture.Run("click Canvas/View_Menu/GoToResources", "wait 1", "call Canvas/View_Resources EnableGlobal", "wait 1",
                "tree " + Global + "/categoryContainer");
            Assert.True(shown.Contains("title \"Tablice\""), shown);
            Assert.Contains("text \"" + name + "\"", shown);

            // The tile is found through its live component rather than a path, because the
            // catalogue's tiles share one clone name.
            var tile = Active<ResourceUnit>().First(u => u.myObject.name == name);
            tile.OnClick();
            // After the tile opens its detail, ActualDownload takes the resource; the whole canvas
            // tree is captured so the confirmation message can be checked.
            string taken = AppFixture.Run("wait 0.5", "tree " + Global, "call " + Global + " ActualDownload", "wait 1", "tree Canvas");
            // The detail title carries the size of the 3-byte upload, formatted as "[3 B]".
            Assert.Contains("actualTitle \"" + name + " [3 B]\"", taken);
            Assert.Contains("Dodano nowy element.", taken);
            // Taking the resource must also create a copy under the new user's account on the
            // server.
            Assert.Contains(Server.ResourcesOf(user.Id), r => r.Name == name);
            AppFixture.Run("click Canvas/Information(Clone)/Accept", "key Escape", "wait 0.5");
        }

        [Fact]
        public void GlobalCatalogue_TakingOverTheQuota_IsRefused_AndWithoutServerTheMenuComesBack()
        {
            var publisher = Server.AddUser("publisher", "Wydawca");
            string name = "Duży zasób " + Guid.NewGuid().ToString("N").Substring(0, 4);
            // The 2000-byte resource exceeds the 1000-byte quota set just below, so taking it has
            // to be refused.
            Server.Publish("Duże", CloudServerFixture.Upload(publisher, name, "1", new byte[2000]));
            var user = CloudServerFixture.Enter("Ola");
            AppFixture.Run("click Canvas/View_Menu/GoToResources", "wait 1", "call Canvas/View_Resources EnableGlobal", "wait 1");
            long max = Server.MaxSpace;
            // The quota is lowered only after the catalogue is open, and the old value is put back
            // in finally so later tests keep the normal limit.
            Server.MaxSpace = 1000;
            try
            {
                Active<ResourceUnit>().First(u => u.myObject.name == name).OnClick();
                string refused = AppFixture.Run("call " + Global + " ActualDownload", "wait 1", "tree Canvas");
                Assert.Contains("Brak wolnego miejsca w chmurze.", refused);
                // The refusal must leave the user's server account without the resource.
                Assert.DoesNotContain(Server.ResourcesOf(user.Id), r => r.Name == name);
            }
            finally { Server.MaxSpace = max; }
            AppFixture.Run("click Canvas/Information(Clone)/Accept", "key Escape", "wait 0.5");

            // Clearing AAC_SERVER makes the app act as if no server were reachable; the saved URL
            // is restored in finally even when an assertion fails.
            string url = Environment.GetEnvironmentVariable("AAC_SERVER");
            Environment.SetEnvironmentVariable("AAC_SERVER", null);
            try
            {
                string offline = AppFixture.Run("click Canvas/View_Menu/GoToResources", "wait 1", "call Canvas/View_Resources EnableGlobal", "wait 1", "tree Canvas");
                // With no server, the catalogue shows the no-connection message and the menu's
                // resources button is present again.
                Assert.Contains("Brak połączenia z internetem.", offline);
                Assert.Contains("GoToResources [button]", offline);
            }
            finally { Environment.SetEnvironmentVariable("AAC_SERVER", url); }
            AppFixture.Run("click Canvas/Information(Clone)/Accept", "wait 0.5");
        }

        [Fact]
        public void MyResources_UploadBook_ThenDownloadIt_AddsABookThatStaysAfterRestart()
        {
            var user = CloudServerFixture.Enter("Ola");
            // The view ids and the current view are saved first, so the finally block can remove
            // the downloaded book and restore the view.
            var viewsBefore = Data.GetViewsIDs();
            string current = Data.CurrentView;
            try
            {
                int books = Data.GetViewsIDs().Count;
                // Book names are the names of all views minus the communication tables, so only a
                // book row is clicked below and never a board.
                var bookNames = Data.GetViewsIDs().Select(id => Data.GetView(id).Name).Except(UserConfig.GetCommunicationTables().Select(cv => cv.name)).ToList();
                AppFixture.Run("click Canvas/View_Menu/GoToResources", "wait 1");
                // the local list shows the boards first, then the books: the row is picked by its title
                Active<UniversalResource>().First(r => r.transform.parent.parent.name == "local" && bookNames.Contains(r.txt.text)).OnClick();
                // Confirming the pop-up uploads the book; afterwards the fresh user owns exactly
                // one server resource, which Assert.Single checks.
                string upload = AppFixture.Run("wait 0.5", "click Canvas/PopUpYesNo(Clone)/Yes", "wait 2", "tree " + Mine);
                var uploaded = Assert.Single(Server.ResourcesOf(user.Id));
                // The uploaded resource's type is the string "2", unlike the boards that the other
                // tests upload with type "1".
                Assert.Equal("2", uploaded.Type);
                // The usage line shows the uploaded size formatted by GetMemoryFormat; the
                // percentage is expected to be 0 against the 100 MB quota.
                Assert.Contains("cloudText \"Wykorzystano 0% (" + ((float)uploaded.Size).GetMemoryFormat() + ") z 100 MB.", upload);

                // The one cloud row is opened by a direct OnClick call, which shows a list of row
                // actions.
                string download = AppFixture.Run("call " + Mine + "/cloud/content/UniversalResource(Clone) OnClick", "wait 0.5", "tree Canvas");
                Assert.Contains("Pobierz", download);
                var row = Active<ListVerticalTextElement>().First(e => e.title.text == "Pobierz");
                row.OnClick();   // the row's button (rows of a list share one name)
                string added = AppFixture.Run("wait 0.5", "click Canvas/PopUpYesNo(Clone)/Yes", "wait 3", "tree Canvas");
                Assert.Contains("Dodano nowy element.", added);
                // The downloaded book adds exactly one view to the data.
                Assert.Equal(books + 1, Data.GetViewsIDs().Count);

                // The scene is reloaded and given three seconds, so the second count shows the new
                // book was saved and read back.
                Config_CYRORIX.ReloadScene();
                AppFixture.Run("wait 3");
                Assert.Equal(books + 1, Data.GetViewsIDs().Count);
            }
            finally   // the downloaded book goes again: other tests count on the one book and show it
            {
                // Only views that were not there at the start are removed, and SaveNow writes that
                // state before the next test reads it.
                foreach (string id in Data.GetViewsIDs().Except(viewsBefore)) Data.RemoveView(id);
                Data.SetView(current);
                Data.customData.SaveNow();
            }
        }

        [Fact]
        public void Friends_AddByKey_ShareAResource_AndDeleteTheContact()
        {
            // The friend is created only on the server; the app reaches it through its friend key,
            // not its id.
            var friend = Server.AddUser("kuba" + Guid.NewGuid().ToString("N").Substring(0, 6), "Kuba");
            var user = CloudServerFixture.Enter("Ola");
            int resource = CloudServerFixture.Upload(user, "Moja tablica", "1", new byte[] { 1, 2, 3 });
            AppFixture.Run("click Canvas/View_Menu/GoToResources", "wait 1");

            // A key that matches no user must be refused with the not-found message.
            string wrong = AppFixture.Run("call " + Mine + " AddFriend", "wait 0.2", "type Canvas/PopUpText(Clone)/iField ZZZZ", "click Canvas/PopUpText(Clone)/Accept", "wait 1", "tree Canvas");
            Assert.Contains("Nie znaleziono użytkownika o podanym kluczu.", wrong);
            string added = AppFixture.Run("click Canvas/Information(Clone)/Accept", "call " + Mine + " AddFriend", "wait 0.2",
                "type Canvas/PopUpText(Clone)/iField " + friend.FriendKey, "click Canvas/PopUpText(Clone)/Accept", "wait 0.5", "tree Canvas");
            // Adding the friend may take longer than the first half-second wait, so the tree is
            // polled at most ten more times at half-second intervals.
            for (int i = 0; i < 10 && !added.Contains("Dodano przyjaciela Kuba"); i++) added = AppFixture.Run("wait 0.5", "tree Canvas");
            Assert.Contains("Dodano przyjaciela Kuba", added);
            // EnableFriends false switches the list to the contacts, where the new friend's title
            // must appear.
            Assert.Contains("title \"Kuba\"", AppFixture.Run("call " + Mine + " EnableFriends false", "wait 1", "tree " + Mine));

            // Back in the resource list, the one uploaded board is opened and its share action is
            // picked by row title, since rows share one object name.
            AppFixture.Run("call " + Mine + " DisableFriends", "call " + Mine + "/cloud/content/UniversalResource(Clone) OnClick", "wait 0.5");
            Active<ListVerticalTextElement>().First(e => e.title.text == "Udostępnij").OnClick();
            AppFixture.Run("wait 1");
            // Single checks that exactly one contact is listed; its path is built with PathOf
            // because the command console addresses objects by path.
            var contact = Active<ContactUnit>().Single();
            string shared = AppFixture.Run("call " + PathOf(contact.transform) + " OnClick", "call " + Mine + " ShareResourceWithFriends", "wait 1", "tree Canvas");
            Assert.Contains("Udostępniono element.", shared);
            // The share is checked on the server from the friend's side: the resource must be
            // among the friend's shares not yet accepted.
            using (var http = new HttpClient())
                Assert.Contains("Moja tablica", http.PostAsync(Server.Url + "/api/get?method=GetSharedWithMeNoAccepted",
                    new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("id", friend.Id.ToString()) })).Result.Content.ReadAsStringAsync().Result);

            AppFixture.Run("click Canvas/Information(Clone)/Accept", "call " + Mine + " DisableFriends", "call " + Mine + " EnableFriends false", "wait 1");
            // Deleting the contact asks for confirmation first, so the Yes button is clicked
            // before the result is read.
            string deleted = AppFixture.Run("call " + PathOf(Active<ContactUnit>().Single().transform) + " DeleteContact", "wait 0.2", "click Canvas/PopUpYesNo(Clone)/Yes", "wait 1", "tree Canvas");
            Assert.Contains("Usunięto przyjaciela", deleted);
            // The friend list is closed and reopened, so the check reads a rebuilt list rather
            // than the one shown before the deletion.
            Assert.DoesNotContain("title \"Kuba\"", AppFixture.Run("call " + Mine + " DisableFriends", "call " + Mine + " EnableFriends false", "wait 1", "tree " + Mine));
            AppFixture.Run("click Canvas/Information(Clone)/Accept", "key Escape", "wait 0.5");
        }

        [Fact]
        public void SharesOffered_AcceptedOneIsListed_DeclinedOneIsGone()
        {
            var owner = Server.AddUser("owner", "Ania");
            var user = CloudServerFixture.Enter("Ola");
            // Two resources of another user are shared with the new user directly over the API, so
            // both appear as offers still waiting for an answer.
            foreach (string name in new[] { "Do przyjęcia", "Do odrzucenia" })
                using (var http = new HttpClient())
                    http.PostAsync(Server.Url + "/api/get?method=ShareResource", new FormUrlEncodedContent(new[] {
                        new System.Collections.Generic.KeyValuePair<string, string>("rID", CloudServerFixture.Upload(owner, name, "1", new byte[] { 1 }).ToString()),
                        new System.Collections.Generic.KeyValuePair<string, string>("users[]", user.Id.ToString()) })).Result.EnsureSuccessStatusCode();
            AppFixture.Run("click Canvas/View_Menu/GoToResources", "wait 1.5");

            // Accepting asks for confirmation; afterwards the accepted resource must be listed
            // among the user's cloud rows.
            Active<UniversalYesNo>().First(r => r.txt.text == "Do przyjęcia").Accept();
            string accepted = AppFixture.Run("wait 0.2", "click Canvas/PopUpYesNo(Clone)/Yes", "wait 2", "tree " + Mine + "/cloud");
            Assert.Contains("UniversalResource(Clone)", accepted);
            Assert.Contains("txt \"Do przyjęcia\"", accepted);

            // Only the second offer remains, so Single both finds it and checks that the accepted
            // offer's row has gone.
            Active<UniversalYesNo>().Single().Decline();
            string declined = AppFixture.Run("wait 0.2", "click Canvas/PopUpYesNo(Clone)/Yes", "wait 2", "tree " + Mine + "/cloud");
            Assert.DoesNotContain("Do odrzucenia", declined);
            Assert.Contains("Do przyjęcia", declined);
            AppFixture.Run("key Escape", "wait 0.5");
        }

        [Fact]
        public void MyCloud_OverTheQuota_OnlyRowsPastTheLimitAreUnavailable()
        {
            // Two own uploads of 400 bytes are followed by two accepted shares of 100 and 400
            // bytes, which sets the order of the running sums below.
            var owner = Server.AddUser("owner", "Ania");
            var user = CloudServerFixture.Enter("Ola");
            CloudServerFixture.Upload(user, "Własny A", "1", new byte[400]);
            CloudServerFixture.Upload(user, "Własny B", "1", new byte[400]);
            foreach (var (name, size) in new[] { ("Przyjęty C", 100), ("Przyjęty D", 400) })
                using (var http = new HttpClient())
                {
                    // For each shared resource the offer is made and then accepted over the API,
                    // so the app sees it as already accepted.
                    string rid = CloudServerFixture.Upload(owner, name, "1", new byte[size]).ToString(), uid = user.Id.ToString();
                    http.PostAsync(Server.Url + "/api/get?method=ShareResource", new FormUrlEncodedContent(new[] {
                        new System.Collections.Generic.KeyValuePair<string, string>("rID", rid), new System.Collections.Generic.KeyValuePair<string, string>("users[]", uid) })).Result.EnsureSuccessStatusCode();
                    http.PostAsync(Server.Url + "/api/get?method=AcceptShared", new FormUrlEncodedContent(new[] {
                        new System.Collections.Generic.KeyValuePair<string, string>("resourceID", rid), new System.Collections.Generic.KeyValuePair<string, string>("userID", uid) })).Result.EnsureSuccessStatusCode();
                }
            long max = Server.MaxSpace;
            Server.MaxSpace = 1000;   // running sums 400, 800, 900, 1300: only the last row is past it
            try
            {
                string shown = AppFixture.Run("click Canvas/View_Menu/GoToResources", "wait 2", "tree " + Mine + "/cloud");
                foreach (string name in new[] { "Własny A", "Własny B", "Przyjęty C" })
                    Assert.Contains("txt \"" + name + "\"", shown);
                // Only the row that passes the limit is marked unavailable; the rows before it
                // keep their plain names.
                Assert.Contains("txt \"Przyjęty D (niedostępne)\"", shown);
            }
            finally { Server.MaxSpace = max; }
            AppFixture.Run("key Escape", "wait 0.5");
        }

        /// <summary>The active objects of a type in the scene.</summary>
        internal static System.Collections.Generic.IEnumerable<T> Active<T>() where T : UnityEngine.Component
        {
            // FindObjectsOfTypeAll also returns inactive objects, so the result is filtered to
            // objects active in the hierarchy whose root is the Canvas.
            return UnityEngine.Resources.FindObjectsOfTypeAll<T>().Where(c => c.gameObject.activeInHierarchy && c.transform.root.name == "Canvas");
        }

        internal static string PathOf(UnityEngine.Transform t)
        {
            // Builds the slash-separated path from the root down by recursion; for example an
            // object under View_Resources gives "Canvas/View_Resources/...".
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }
    }
}
