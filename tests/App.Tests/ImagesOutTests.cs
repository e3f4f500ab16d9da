/*
 * Checks the paths by which pictures leave the app: sharing the sentence, saving its image to the
 * gallery, and exporting the board to PDF, plus a one-page PDF component. The helpers open the
 * sentence maker with or without a word, capture the process's standard output alongside the
 * command output, and list the gallery folder. Each test checks both what appears on screen and
 * the files written, down to JPEG marker bytes, file names and PDF structure.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace App.Tests
{
    /// <summary>Pictures out of the app: sharing the sentence, saving to the gallery, PDF export.</summary>
    public class ImagesOutTests
    {
        /// <summary>
        /// The board's first cell. Clicking it adds its pictogram to the sentence.
        /// </summary>
        const string FirstCell = "Canvas/View_Main/container/Scroll/content/View_MainElement(Clone)";

        /// <summary>The sentence maker open with an empty sentence, or with the board's first pictogram in it.</summary>
        static void OpenSentenceMaker(bool withWord)
        {
            AppFixture.EnterApp();
            // The sentence is cleared first, so with withWord set it holds exactly that one
            // pictogram.
            AppFixture.Run("click Canvas/View_Menu/SentenceMaker", "wait 1", "click Canvas/View_Main/sentenceBar/Clear");
            if (withWord) AppFixture.Run("click " + FirstCell, "wait 0.5");
        }

        /// <summary>Runs the commands with the process's stdout (where the stand-ins print) captured too.</summary>
        static string RunSeeingStdout(params string[] lines)
        {
            var previous = Console.Out;
            var seen = new StringWriter();
            Console.SetOut(seen);
            // The command output comes first, then the captured stdout. The previous writer is
            // restored even if Run throws.
            try { return AppFixture.Run(lines) + seen; }
            finally { Console.SetOut(previous); }
        }

        static string[] GalleryFiles()
        {
            string dir = Path.Combine(AppFixture.DeviceDir, "gallery");
            // A missing gallery folder counts as no files, so a later difference still shows what
            // was added.
            return Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
        }

        [Fact]
        public void SharingTheSentenceWritesThePictureAndHandsItOnWithTheText()
        {
            OpenSentenceMaker(true);
            string shot = Path.Combine(AppFixture.DataDir, "screenshot.png");
            File.Delete(shot);
            string word = View_Main.Instance.sentenceBar.GetSentence().Trim();
            string seen = RunSeeingStdout("click Canvas/View_Main/sentencePanel/share", "wait 1");
            Assert.Contains("[share] ", seen);
            // The share line carries the sentence text followed by the screenshot's path.
            Assert.Contains(word + " " + shot, seen);
            byte[] jpeg = File.ReadAllBytes(shot);
            // FF D8 is the JPEG start-of-image marker, even though the file name ends in .png.
            Assert.Equal(0xFF, jpeg[0]);   // JPEG data, as the intent's image/jpg says
            Assert.Equal(0xD8, jpeg[1]);
        }

        [Fact]
        public void AnEmptySentenceIsNeitherSharedNorSaved()
        {
            OpenSentenceMaker(false);
            int before = GalleryFiles().Length;
            string seen = RunSeeingStdout("click Canvas/View_Main/sentencePanel/share", "wait 0.5", "tree Canvas");
            // Sharing an empty sentence shows a message and prints no [share] line. Saving shows
            // another message and never asks the save question.
            Assert.Contains("Wyrażenie jest puste.", seen);
            Assert.DoesNotContain("[share]", seen);
            string tree = AppFixture.Run("click Canvas/View_Main/sentencePanel/saveSentenceImage", "wait 0.5", "tree Canvas");
            Assert.Contains("Brak symboli w wyrażeniu.", tree);
            Assert.DoesNotContain("YesNoImage", tree);
            Assert.Equal(before, GalleryFiles().Length);
        }

        [Fact]
        public void SavingThePictureOfTheSentenceAsksThenWritesItToTheGallery()
        {
            OpenSentenceMaker(true);
            var before = GalleryFiles();
            string question = AppFixture.Run("click Canvas/View_Main/sentencePanel/saveSentenceImage", "wait 0.5", "tree Canvas/YesNoImage(Clone)");
            Assert.Contains("Zapisać obraz?", question);
            string tree = AppFixture.Run("click Canvas/YesNoImage(Clone)/Yes", "wait 0.5", "tree Canvas");
            Assert.Contains("Zapisano obraz w galerii", tree);
            // Exactly one new gallery file must appear, named with a timestamp that ends in AM or
            // PM.
            string saved = Assert.Single(GalleryFiles().Except(before));
            Assert.Matches(@"CYRORIX-\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d-(AM|PM)\.png$", saved);
            var tex = new Texture2D(2, 2);
            Assert.True(tex.LoadImage(File.ReadAllBytes(saved)));
            // The saved picture must be 1000 pixels high, whatever the sentence length.
            Assert.Equal(1000, tex.height);
        }

        [Fact]
        public void TheBoardExportsToAPdfWithOnePortraitPagePerGridPage()
        {
            OpenSentenceMaker(false);
            string pdfPath = Path.Combine(AppFixture.DeviceDir, "external", "CYRORIX_PDF", "cyrorixPDF.pdf");
            File.Delete(pdfPath);
            string panel = AppFixture.Run("call Canvas/View_Main/container ExportPDF", "wait 0.5",
                "call Canvas/GridToPDF/rowsSlider set_value 2", "call Canvas/GridToPDF/colsSlider set_value 2",
                "click Canvas/GridToPDF/verBtnImg", "tree Canvas/GridToPDF");
            int elements = int.Parse(System.Text.RegularExpressions.Regex.Match(panel, "elementsTxt \"(\\d+)\"").Groups[1].Value);
            // Rounded-up division by 4: for example, 9 elements give (9 + 3) / 4 = 3 pages.
            int pages = (elements + 3) / 4;
            Assert.Contains("pagesTxt \"" + pages + "\"", panel);
            string done = AppFixture.Run("click Canvas/GridToPDF/generateBtn", "wait 2", "tree Canvas/GridToPDF");
            Assert.Contains("Plik zapisano: " + pdfPath, done);
            Assert.Contains("openBtn [button]", done);

            // Latin-1 maps every byte to one character, so binary PDF content can be searched as
            // text.
            string pdf = Encoding.Latin1.GetString(File.ReadAllBytes(pdfPath));
            Assert.StartsWith("%PDF-", pdf);
            // Each page object and each JPEG image stream is counted; there must be one of each
            // per page.
            Assert.Equal(pages, CountOf(pdf, "/Type /Page /Parent"));
            Assert.Equal(pages, CountOf(pdf, "/DCTDecode"));
            var box = System.Text.RegularExpressions.Regex.Match(pdf, @"/MediaBox \[0 0 (\d+) (\d+)\]");
            // The first MediaBox found must be narrower than it is tall.
            Assert.True(int.Parse(box.Groups[1].Value) < int.Parse(box.Groups[2].Value));   // the vertical page

            string seen = RunSeeingStdout("click Canvas/GridToPDF/openBtn", "wait 0.5");
            Assert.Contains("[open url] file://" + pdfPath, seen);
        }

        static int CountOf(string text, string part)
        {
            int n = 0;
            // Each search starts one character after the previous match, so overlapping matches
            // are counted too.
            for (int i = text.IndexOf(part, StringComparison.Ordinal); i >= 0; i = text.IndexOf(part, i + 1, StringComparison.Ordinal)) n++;
            return n;
        }

        [Fact]
        public void TheOnePagePdfComponentWritesItsImageAndShowsTheButton()
        {
            AppFixture.EnsureStarted();
            var image = new Texture2D(40, 30);
            // A 40x30 PNG is written to the working directory. The PDF must later report /Width
            // 40.
            File.WriteAllBytes("PIMG_2.png", image.EncodeToPNG());
            string pdfPath = Path.Combine(AppFixture.DataDir, "PDF", "SimplePDF.pdf");
            var go = new GameObject("SimplePDF");
            // The object stays inactive until button and t are assigned, so the component's
            // start-up code sees both set.
            go.SetActive(false);
            var component = go.AddComponent<SimplePDF>();
            component.button = new GameObject("button").AddComponent<Button>();
            component.button.gameObject.SetActive(false);
            component.t = new GameObject("t").AddComponent<Text>();
            go.SetActive(true);
            AppFixture.Run("wait 0.5");
            // On failure, the component's status text is shown as the assertion message.
            Assert.True(component.button.gameObject.activeSelf, component.t.text);
            string pdf = Encoding.Latin1.GetString(File.ReadAllBytes(pdfPath));
            Assert.Contains("/Width 40", pdf);
            Assert.Contains("(Test Driving)", pdf);
            UnityEngine.Object.Destroy(go);
        }
    }
}
