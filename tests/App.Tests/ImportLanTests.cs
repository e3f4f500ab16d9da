/*
 * Runs the import-from-PC flow against a local sender that broadcasts its presence and serves the
 * given pictures. The app's discovery is set to a broadcast port of this test's own, so no other
 * machine is found. Helpers find free ports, open the "from PC" choice in the book's edit mode,
 * and poll the screen until an expected text appears. The tests check allowed and refused imports,
 * asking again after the panel is reopened, and the shown connection state after the sender is
 * disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

namespace App.Tests
{
    public class ImportLanTests
    {
        /// <summary>The PC sender (stubs/PcSender) on a free port, broadcasting on a port of this test's own, set on the app's
        /// discovery as its inspector would, so no other PC answers.</summary>
        static AacPc.Sender Pc(params (string name, byte[] image)[] pictures)
        {
            // The assignment inside the argument sets the app's broadcast port and hands the same
            // value to the sender.
            return new AacPc.Sender(FreePort(SocketType.Stream, ProtocolType.Tcp),
                ImportLAN.Instance.network.discovery.broadcastPort = FreePort(SocketType.Dgram, ProtocolType.Udp), pictures);
        }

        static int FreePort(SocketType type, ProtocolType protocol)
        {
            using (var s = new Socket(AddressFamily.InterNetwork, type, protocol))
            {
                // Binding to port 0 makes the OS pick a free port, which is read back before the
                // socket is disposed.
                s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)s.LocalEndPoint).Port;
            }
        }

        static byte[] Picture(int w, int h) { return new Texture2D(w, h).EncodeToPNG(); }

        /// <summary>From the pictogram book: edit mode, new pictogram, "from PC"; what the screen shows then.</summary>
        static string OpenFromBook()
        {
            AppFixture.Run("click Canvas/View_LeftMenu/editIcon", "wait 0.5", "click Canvas/View_Book/addNew", "wait 0.5", "click Canvas/View_NewPictogramType/AddFromPC");
            return Until(Question, "tree Canvas/ImportLAN", "tree Canvas/PopUpYesNo(Clone)");
        }

        const string Question = "title \"Czy pozwolić na import?\"";

        /// <summary>Waits (up to 10 s) until the commands show the text; what they showed last.</summary>
        static string Until(string text, params string[] commands)
        {
            string shown = "";
            // At most 20 rounds of 0.5 s, about 10 s. The loop stops early once the text appears.
            for (int i = 0; i < 20 && !shown.Contains(text); i++) shown = AppFixture.Run(new[] { "wait 0.5" }.Concat(commands).ToArray());
            return shown;
        }

        [Fact]
        public void AllowedImportMakesAPictogramPerPictureInTheBookThenFinishes()
        {
            AppFixture.EnterApp();
            // Random suffixes make the names unique, so Single below finds only this test's
            // pictograms.
            string cat = "kot" + Guid.NewGuid().ToString("N").Substring(0, 4), dog = "pies" + Guid.NewGuid().ToString("N").Substring(0, 4);
            try
            {
                using (var pc = Pc((cat, Picture(40, 30)), (dog, Picture(20, 20))))
                {
                    AppFixture.Run("click Canvas/View_Menu/ShowBook", "wait 0.5");
                    string asked = OpenFromBook();
                    // The place open in the book before import; each new pictogram must become its
                    // child.
                    int place = View_Book.Instance.container.GetCurrentID();
                    Assert.Contains("connectionTxt \"Connected\"", asked);
                    Assert.Contains(Question, asked);

                    AppFixture.Run("click Canvas/PopUpYesNo(Clone)/Yes");
                    Assert.Contains("message \"Import został zakończony!\"", Until("Import został zakończony!", "tree Canvas/Information(Clone)"));
                    Assert.Equal("yes", pc.Answer);
                    string book = AppFixture.Run("click Canvas/Information(Clone)/Accept", "wait 1", "tree Canvas/View_Book/container");
                    foreach (string name in new[] { cat, dog })
                    {
                        var made = Data.pictograms.Values.Single(p => p.name == name);
                        Assert.Contains(made.id, Data.pictograms[place].Children);
                        Assert.True(File.Exists(ImageUtility.GetCustomImagePath(made.image, ImageUtility.ImageSize._50)));
                        Assert.Contains("text \"" + name + "\"", book);
                    }
                }
            }
            finally   // the own pictograms go again: their number is limited for all tests
            {
                AppFixture.Run("wait 0.5");
                // The list is taken first because removing pictograms while enumerating Values
                // would change the collection during the loop.
                foreach (var made in Data.pictograms.Values.Where(p => p.name == cat || p.name == dog).ToList()) Data.RemovePictogram(made.id);
                Data.customData.SaveNow();
            }
        }

        [Fact]
        public void RefusedImportAnswersNo_AReopenedPanelIsAskedAgain_ALostConnectionShowsDisconnected()
        {
            AppFixture.EnterApp();
            string name = "obraz" + Guid.NewGuid().ToString("N").Substring(0, 4);
            using (var pc = Pc((name, Picture(10, 10))))
            {
                AppFixture.Run("click Canvas/View_Menu/ShowBook", "wait 0.5");
                Assert.Contains(Question, OpenFromBook());
                AppFixture.Run("click Canvas/PopUpYesNo(Clone)/No", "wait 1");
                Assert.Equal("no", pc.Answer);

                // Closed, the panel stops listening; opened again, it finds the PC anew and is asked again.
                AppFixture.Run("call Canvas/ImportLAN Close", "wait 2");
                // Cleared, so the next "no" can only come from the question asked after reopening.
                pc.Answer = null;
                string again = OpenFromBook();
                Assert.Contains("connectionTxt \"Connected\"", again);
                Assert.Contains(Question, again);
                AppFixture.Run("click Canvas/PopUpYesNo(Clone)/No", "wait 1");
                Assert.Equal("no", pc.Answer);
            }
            // Leaving the using block disposes the sender, so the panel must report the lost
            // connection.
            Assert.Contains("connectionTxt \"Disconnected\"", Until("Disconnected", "tree Canvas/ImportLAN"));
            AppFixture.Run("call Canvas/ImportLAN Close", "wait 0.5");
            // After two refusals, no pictogram with the picture's name may exist.
            Assert.DoesNotContain(Data.pictograms.Values, p => p.name == name);
        }
    }
}
