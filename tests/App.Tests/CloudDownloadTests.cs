/*
 * Tests the My Resources screen against the cloud server that CloudServerFixture runs: uploading a
 * local board, downloading a board and a pictogram, search, the layout switch and the refusal in
 * the demo variant. Download walks a cloud row's menu and keeps confirming until the app shows its
 * added-element message. Active comes from CloudTests through the static import. Tests that add
 * boards or pictograms restore the stored boards and remove new custom pictograms in finally
 * blocks, so counts seen by other tests stay unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using PELVIREX;
using Xunit;
using static App.Tests.CloudTests;

namespace App.Tests
{
    public class CloudDownloadTests
    {
        const string Mine = "Canvas/View_Resources/localResources";

        static AacServer.CloudServer Server => CloudServerFixture.Server;

        /// <summary>Picks "Pobierz" on the named cloud row, confirms both questions and returns the screen.</summary>
        static string Download(string name)
        {
            // Cloud rows sit two levels under an object named cloud and local rows under one named
            // local; the row is matched by its text.
            Active<UniversalResource>().First(r => r.transform.parent.parent.name == "cloud" && r.txt.text == name).OnClick();
            AppFixture.Run("wait 0.5");
            Active<ListVerticalTextElement>().First(e => e.title.text == "Pobierz").OnClick();
            AppFixture.Run("wait 0.3", "click Canvas/PopUpYesNo(Clone)/Yes", "wait 0.3");
            string shown = "";
            // Yes is clicked again up to 10 times, 0.5 s apart, until the tree shows the success
            // message; the last tree is returned either way.
            for (int i = 0; i < 10 && !shown.Contains("Dodano nowy element."); i++)
                shown = AppFixture.Run("click Canvas/PopUpYesNo(Clone)/Yes", "wait 0.5", "tree Canvas");
            // Closes the success popup so the next download starts on a clear screen.
            AppFixture.Run("click Canvas/Information(Clone)/Accept", "wait 0.5");
            return shown;
        }

        [Fact]
        public void MyResources_DownloadABoardAndAPictogram_BothStayAfterRestart()
        {
            var user = CloudServerFixture.Enter("Ola");
            // The boards stored before the test are saved back in finally.
            var before = UserConfig.GetCommunicationTables();
            string board = "Tablica " + Guid.NewGuid().ToString("N").Substring(0, 4), picto = "Piktogram " + Guid.NewGuid().ToString("N").Substring(0, 4);
            // Any pictogram with a positive id serves as the source for the board's command and
            // for the uploaded pictogram's JSON.
            int source = Data.pictograms.Keys.First(k => k > 0);
            UserConfig.SaveCommunicationTables(before.Concat(new[] { new CommandView { name = board, commands = { new CommandPictogram(source, "pić") } } }).ToList());
            // a pictogram on the server as the app uploads one: its JSON (serialized), the thumbnail and the full image
            JSONObject json = Data.pictograms[source].GetJson(true, true);
            // The name field is replaced so the uploaded pictogram has its own unique name.
            json.RemoveField("name");
            json.AddField("name", picto);
            byte[] png = new UnityEngine.Texture2D(8, 8).EncodeToPNG();
            byte[][] files = { json.ToString().ToBytesSerialize(), png, png };
            // The form carries the user's id, name, description, type and size alongside the three
            // files.
            var form = new MultipartFormDataContent { { new StringContent(user.Id.ToString()), "id" }, { new StringContent(picto), "name" },
                { new StringContent("opis"), "description" }, { new StringContent("4"), "type" }, { new StringContent("100"), "resourceSize" } };
            for (int i = 0; i < 3; i++)
            {
                form.Add(new ByteArrayContent(files[i]), "files[" + i + "][resource]", "f.dat");
                form.Add(new StringContent("Plik"), "files[" + i + "][fileName]");
                // Each file gets an indexed resource part, file name and type; the types go 2, 3,
                // 1 in file order.
                form.Add(new StringContent(new[] { "2", "3", "1" }[i]), "files[" + i + "][fileType]");
            }
            using (var http = new HttpClient())
                http.PostAsync(Server.Url + "/wim/api/get?method=AddComplexResource", form).Result.EnsureSuccessStatusCode();
            // The custom pictogram keys before the downloads, used to find the one that gets
            // added.
            var custom = Data.customData.customPictograms.Keys.ToList();
            try
            {
                AppFixture.Run("click Canvas/View_Menu/GoToResources", "wait 1");
                // Clicking the local board row and confirming uploads the board; the server then
                // lists it with type "1".
                Active<UniversalResource>().First(r => r.transform.parent.parent.name == "local" && r.txt.text == board).OnClick();
                AppFixture.Run("wait 0.5", "click Canvas/PopUpYesNo(Clone)/Yes", "wait 2");
                Assert.Contains(Server.ResourcesOf(user.Id), r => r.Name == board && r.Type == "1");

                Assert.Contains("Dodano nowy element.", Download(board));
                Assert.Contains("Dodano nowy element.", Download(picto));
                // A scene reload checks that both downloads survive a restart.
                Config_CYRORIX.ReloadScene();
                AppFixture.Run("wait 3");
                var boards = UserConfig.GetCommunicationTables();
                // Two boards carry the name, the original and the downloaded copy, and the copy
                // keeps its command.
                Assert.Equal(2, boards.Count(b => b.name == board));
                Assert.Contains(boards.Last(b => b.name == board).commands, c => c.command == "pić");
                // Assert.Single returns the only new custom key and fails when the downloads added
                // none or several.
                var added = Data.pictograms[Assert.Single(Data.customData.customPictograms.Keys.Except(custom))];
                Assert.Equal(picto, added.GetName());
                // The image file at the _700 size exists for the new pictogram.
                Assert.True(File.Exists(ImageUtility.GetBestImagePath(added.GetImage(), ImageUtility.ImageSize._700)));
            }
            finally   // the downloads go again: other tests count the boards and pictograms
            {
                UserConfig.SaveCommunicationTables(before);
                foreach (int id in Data.customData.customPictograms.Keys.Except(custom).ToList()) Data.RemovePictogram(id);
                // Escape leaves the resources screen.
                AppFixture.Run("key Escape", "wait 0.5");
            }
        }

        [Fact]
        public void MyResources_SearchFiltersRows_GridSwitch_AndTheDemoIsRefused()
        {
            var user = CloudServerFixture.Enter("Ola");
            CloudServerFixture.Upload(user, "Chmurowa alfa", "1", new byte[] { 1 });
            CloudServerFixture.Upload(user, "Chmurowa beta", "1", new byte[] { 2 });
            AppFixture.Run("click Canvas/View_Menu/GoToResources", "wait 1");
            // Polls the local list up to 10 times, 0.5 s apart, until the second upload is listed.
            for (int i = 0; i < 10 && !AppFixture.Run("tree " + Mine).Contains("Chmurowa beta"); i++) AppFixture.Run("wait 0.5");
            // Search filters rows by name; typing nothing clears the filter and brings every row
            // back.
            string found = AppFixture.Run("type " + Mine + "/searchIF alfa", "wait 0.2", "tree " + Mine);
            Assert.Contains("txt \"Chmurowa alfa\"", found);
            Assert.DoesNotContain("Chmurowa beta", found);
            Assert.Contains("Chmurowa beta", AppFixture.Run("type " + Mine + "/searchIF", "wait 0.2", "tree " + Mine));

            // The display button toggles the column count of the cloud rows' GridLayoutGroup
            // between 4 and 1.
            var grid = Active<UnityEngine.UI.GridLayoutGroup>().First(g => g.transform.parent.name == "cloud");
            AppFixture.Run("click " + Mine + "/displayTypeButton", "wait 0.2");
            Assert.Equal(4, grid.constraintCount);
            AppFixture.Run("click " + Mine + "/displayTypeButton", "wait 0.2");
            Assert.Equal(1, grid.constraintCount);
            AppFixture.Run("key Escape", "wait 0.5");

            CyrorixDemo.Instance.demo = true;   // the demo variant's scene flag
            try
            {
                // In the demo, the menu entry shows only the information text and does not open
                // the resources view.
                string refused = AppFixture.Run("click Canvas/View_Menu/GoToResources", "wait 0.5", "tree Canvas");
                Assert.Contains("Funkcja społeczności dostępna jest w pełnej wersji aplikacji.", refused);
                Assert.DoesNotContain("localResources", refused);
            }
            finally { CyrorixDemo.Instance.demo = false; AppFixture.Run("click Canvas/Information(Clone)/Accept", "wait 0.3"); }
        }
    }
}
