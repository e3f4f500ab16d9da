/*
 * Tests the passport screen. It shows the avatar, a greeting with the user's name, a description,
 * and two bars of liked and disliked pictograms. Tests seed the passport and avatar files
 * directly, open the screen from the menu, drive it through console commands, and then check both
 * the scene tree and the files it writes on leaving or changing. The name and avatar tests log in
 * through the cloud fixture, so the server's copy of the user can be compared with the local
 * state.
 */
using System;
using System.IO;
using System.Linq;
using PELVIREX;
using UnityEngine;
using Xunit;

namespace App.Tests
{
    /// <summary>Issue 12: the passport (menu → View_Passport).</summary>
    public class PassportTests
    {
        /// <summary>
        /// Scene path of the passport view. Child paths such as containerLike are appended to it.
        /// </summary>
        const string Screen = "Canvas/View_Passport";
        /// <summary>
        /// Input field of the text popup that ChangeName opens.
        /// </summary>
        const string NameInput = "Canvas/PopUpText(Clone)/iField";

        static string Open()
        {
            // Opens the passport from the menu and returns its tree. The half-second wait lets the
            // screen fill before it is read.
            return AppFixture.Run("click Canvas/View_Menu/GoToPassport", "wait 0.5", "tree " + Screen);
        }

        /// <summary>The bundled pictograms in the picker's order (the main catalogue left out).</summary>
        static Pictogram[] Pictograms()
        {
            // Drops the pictogram with id 0. Index 0 of the result is then the first element the
            // picker offers.
            return Data.pictograms.Values.Where(p => p.GetID() != 0).ToArray();
        }

        [Fact]
        public void OpeningShowsTheAvatarTheGreetingAndTheStoredBarsAndLeavingSavesThem()
        {
            // Enters with user id 1201, so the avatar file must be named 1201.png.
            AppFixture.EnterApp("Ola", 1201);
            Directory.CreateDirectory(UserConfig.avatarPath);
            // A 120×90 image, so the tree must report exactly those dimensions.
            File.WriteAllBytes(UserConfig.avatarPath + "1201.png", new Texture2D(120, 90).EncodeToPNG());
            var p = Pictograms();
            // The liked list includes id 999999, which matches no bundled pictogram. It must
            // neither be shown nor survive the save below.
            File.WriteAllText(UserConfig.passportPath, "{\"description\":\"Lubię koty\",\"pictogramsLike\":[" + p[0].GetID()
                + ",999999],\"pictogramsNotLike\":[" + p[1].GetID() + "]}");

            string tree = Open();
            Assert.Contains("avatar [image 120x90]", tree);
            Assert.Contains("title \"Witaj, nazywam się <b>Ola</b>\"", tree);
            Assert.Contains("description [input \"Lubię koty\"]", tree);
            Assert.Contains(p[0].GetName(), AppFixture.Run("tree " + Screen + "/containerLike"));   // the unknown id is left out
            Assert.Contains(p[1].GetName(), AppFixture.Run("tree " + Screen + "/containerNotLike"));

            AppFixture.Run("type " + Screen + "/description Lubię psy", "click Canvas/View_LeftMenu/GoHome");
            // Leaving through GoHome saves the passport. The description typed above replaces the
            // old one, and the unknown id is dropped.
            Assert.Equal("{\"description\":\"Lubię psy\",\"pictogramsLike\":[" + p[0].GetID() + "],\"pictogramsNotLike\":[" + p[1].GetID() + "]}",
                File.ReadAllText(UserConfig.passportPath));
        }

        [Fact]
        public void PickedSymbolsFillTheBarAreReadAloudAndATappedOneIsRemovedAfterTheQuestion()
        {
            AppFixture.EnterApp("Ola", 1202);
            // Deletes any stored passport, so both bars start empty.
            File.Delete(UserConfig.passportPath);
            Open();
            string first = Pictograms()[0].GetName();
            AppFixture.Run("call " + Screen + " AddLikeElement", "click Canvas/View_PickElements/container/Scroll/content/PickElement(Clone)",
                "click Canvas/View_PickElements/Complete");
            Assert.Contains(first, AppFixture.Run("tree " + Screen + "/containerLike"));
            // ReadTopBar speaks the liked bar as "Lubię" followed by the pictogram's name.
            Assert.Contains("[speech] Lubię " + first, AppFixture.Printed("call " + Screen + " ReadTopBar"));
            Assert.Contains("[speech] Witaj, nazywam się Ola", AppFixture.Printed("call " + Screen + " ReadTitle"));
            // The disliked bar is empty, so reading it shows the no-text message instead of
            // speaking.
            Assert.Contains("Brak tekstu do przeczytania.", AppFixture.Run("call " + Screen + " ReadBottomBar", "tree Canvas"));

            // A tap on a bar element asks for confirmation before removing it.
            AppFixture.Run("click " + Screen + "/containerLike/" + first);
            Assert.Contains("Usunąć piktogram z listy?", AppFixture.Run("tree Canvas/PopUpYesNo(Clone)"));
            AppFixture.Run("click Canvas/PopUpYesNo(Clone)/Yes");
            Assert.DoesNotContain(first, AppFixture.Run("tree " + Screen + "/containerLike"));
            // After the only liked pictogram is removed, the list is saved as null rather than as
            // an empty array.
            Assert.Contains("\"pictogramsLike\":null", File.ReadAllText(UserConfig.passportPath));
        }

        [Fact]
        public void ACancelledPickKeepsTheBarAndAnEmptiedPickLeavesNothingToRead()
        {
            AppFixture.EnterApp("Ola", 1203);
            File.Delete(UserConfig.passportPath);
            Open();
            string first = Pictograms()[0].GetName();
            // Picks one pictogram, then starts a second pick and declines it. The declined pick
            // must leave the first one in place.
            AppFixture.Run("call " + Screen + " AddLikeElement", "click Canvas/View_PickElements/container/Scroll/content/PickElement(Clone)",
                "click Canvas/View_PickElements/Complete", "call " + Screen + " AddLikeElement", "click Canvas/View_PickElements/Decline");
            Assert.Contains(first, AppFixture.Run("tree " + Screen + "/containerLike"));
            AppFixture.Run("call " + Screen + " AddLikeElement");
            // Clicking the chosen element in the picker's chosen area deselects it, so the pick is
            // completed with nothing chosen.
            Start.CommandConsole.Click(View_PickElements.Instance.choosenContainer.GetChild(0).gameObject);
            AppFixture.Run("click Canvas/View_PickElements/Complete");
            // Completing an emptied pick clears the bar, which leaves nothing to read.
            Assert.Contains("Brak tekstu do przeczytania.", AppFixture.Run("call " + Screen + " ReadTopBar", "tree Canvas"));
        }

        [Fact]
        public void ANewNameIsCutTo40CharactersKeptAndInTheFullVersionSentToTheServer()
        {
            var user = CloudServerFixture.Enter("Ola");
            Open();
            // While demo is set, the new name is kept locally but not sent, so the server copy
            // stays Ola. The finally turns demo off for the rest of the test.
            CyrorixDemo.Instance.demo = true;
            try
            {
                AppFixture.Run("call " + Screen + " ChangeName", "type " + NameInput + " Zosia", "click Canvas/PopUpText(Clone)/Accept", "wait 1");
                Assert.Equal("Zosia", UserConfig.USER_NAME);
                Assert.Equal("Ola", user.Name);   // the demo sends nothing
            }
            finally { CyrorixDemo.Instance.demo = false; }

            // A name longer than 40 characters, so the cut to Substring(0, 40) is visible in the
            // greeting, on the server and in the settings file.
            string name = "Aleksandra Maria Konstantynopolitańczykówna";
            AppFixture.Run("call " + Screen + " ChangeName", "type " + NameInput + " " + name, "click Canvas/PopUpText(Clone)/Accept", "wait 1");
            string cut = name.Substring(0, 40);
            Assert.Contains("title \"Witaj, nazywam się " + cut + "\"", AppFixture.Run("tree " + Screen));
            Assert.Equal(cut, user.Name);
            Assert.Contains("\"value\":\"" + cut + "\"", File.ReadAllText(Path.Combine(AppFixture.DataDir, "Config", "settings")));
        }

        [Fact]
        public void AnAvatarFromTheCameraIsScaledToWidth200ShownWrittenAndSent()
        {
            var user = CloudServerFixture.Enter("Ola");
            // A uniquely named 800×600 picture in the device's camera folder is what the camera
            // option picks up. The finally deletes it so it is never offered to another test.
            string camera = Path.Combine(AppFixture.DeviceDir, "camera", "passport-" + Guid.NewGuid().ToString("N") + ".png");
            Directory.CreateDirectory(Path.GetDirectoryName(camera));
            File.WriteAllBytes(camera, new Texture2D(800, 600).EncodeToPNG());
            try
            {
                Open();
                AppFixture.Run("call " + Screen + " AddAvatar");
                // AddAvatar opens a list of sources that includes a gallery entry.
                Assert.Contains("\"Galeria\"", AppFixture.Run("tree Canvas/ListController(Clone)"));
                AppFixture.Run("click Canvas/ListController(Clone)/scroll/content/ListVerticalTextElement(Clone)", "wait 1");   // "Aparat"
            }
            finally { File.Delete(camera); }

            // Scaling 800×600 to width 200 divides both sides by 4, which gives 200×150 with the
            // ratio kept.
            Assert.Contains("avatar [image 200x150]", AppFixture.Run("tree " + Screen));
            var written = new Texture2D(1, 1);
            // The written file is decoded again to confirm its width, and the server's avatar
            // field must name the same file.
            written.LoadImage(File.ReadAllBytes(UserConfig.avatarPath + user.Id + ".png"));
            Assert.Equal(200, written.width);
            Assert.Equal(user.Id + ".png", user.Avatar);
        }
    }
}
