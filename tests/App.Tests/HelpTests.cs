/*
 * Drives the running app through AppFixture's text commands ("click", "wait", "call", "tree") and
 * checks the printed scene tree or the captured log for the tutorial list, the help pop-up, the
 * battery indicator, the settings and web questions, several small views, and library components
 * built by hand under the Canvas. Each test enters the app first. In a finally block it undoes
 * what it changed, such as the battery level, the sentence bar, the saved player preferences or
 * the objects it created, so later tests start from the same screen. Tests that assemble
 * components set their fields before waiting, so the components' Start methods and coroutines see
 * a complete setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace App.Tests
{
    /// <summary>Help, tutorials, the battery indicator and the small components (issue 20).</summary>
    public class HelpTests
    {
        /// <summary>
        /// Opening Help from the menu lists the clips. Choosing one prints a [video] line naming
        /// its file. Close must return to the menu with the tutorial view hidden.
        /// </summary>
        [Fact]
        public void TutorialsListTheClipsPlayTheChosenOneAndCloseToTheMenu()
        {
            AppFixture.EnterApp();
            var list = AppFixture.Run("click Canvas/View_Menu/Help", "wait 0.5", "tree Canvas/ListController(Clone)");
            Assert.Contains("Wybierz poradnik", list);
            Assert.Contains("Książka symboli", list);
            // Printed gives what the commands logged rather than the tree, so the [video] line
            // from choosing the list element shows up here.
            Assert.Contains("[video] Tutorials/book.mp4", AppFixture.Printed("click Canvas/ListController(Clone)/scroll/content/ListVerticalTextElement(Clone)[1]", "wait 0.3"));
            AppFixture.Run("click Canvas/ListController(Clone)/Close", "wait 0.5");
            Assert.True(View_Menu.Instance.gameObject.activeSelf);
            Assert.False(Tutorial.Instance.gameObject.activeSelf);
        }

        [Fact]
        public void HelpPopUpShowsChaptersAndSubChaptersAndReadsTheText()
        {
            AppFixture.EnterApp();
            // A sub-chapter list with one step, attached to the chapter below, so the pop-up must
            // show it as an indented " -  " entry under the chapter.
            var sub = new GameObject("sub", typeof(TutorialList)).GetComponent<TutorialList>();
            sub.viewTutorial.Add(new TutorialStep { title = "Usuwanie", text = "Przytrzymaj symbol." });
            var steps = new List<TutorialStep> { new TutorialStep { title = "Zdania", text = "Dotknij symbolu, by dodać go do zdania.", subMenu = sub } };
            try
            {
                Tutorial_PopUp.Instance.Enable(steps);
                var shown = AppFixture.Run("wait 0.3", "tree Canvas/Tutorial_PopUp");
                Assert.Contains("Pomoc dla:", shown);
                Assert.Contains(" -  Usuwanie", shown);
                Assert.Contains("Dotknij symbolu, by dodać go do zdania.", shown);
                // Read speaks the chapter text, which appears in the log as a [speech] line.
                Assert.Contains("[speech] Dotknij symbolu", AppFixture.Printed("call Canvas/Tutorial_PopUp Read", "wait 0.3"));
            }
            finally { Tutorial_PopUp.Instance.Disable(); UnityEngine.Object.Destroy(sub.gameObject); }
        }

        [Fact]
        public void BatteryShowsTheLevelAndWarnsOnceWhenLow()
        {
            AppFixture.EnterApp();
            // The previous level is kept so the finally block can restore it; other tests read the
            // same battery value.
            var old = StandIn.BatteryLevel;
            try
            {
                // At 0.8 the indicator must read "80 %"; the wait of 1.2 s gives it time to
                // refresh after the change.
                StandIn.BatteryLevel = 0.8f;
                Assert.Contains("text \"80 %\"", AppFixture.Run("wait 1.2", "tree Canvas/View_LeftMenu/Battery"));
                // 0.05 is low, so the screen must show "5 %" plus the warning. The 2.2 s wait
                // covers more than one refresh, so a warning repeated on each refresh would show
                // up twice.
                StandIn.BatteryLevel = 0.05f;
                var low = AppFixture.Run("wait 2.2", "tree Canvas");
                Assert.Contains("text \"5 %\"", low);
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(low, "Niski poziom baterii"));   // once, not every second
            }
            finally { StandIn.BatteryLevel = old; AppFixture.Run("wait 1.2"); }
        }

        [Fact]
        public void AccessibilitySettingsOpenAfterTheQuestion()
        {
            AppFixture.EnterApp();
            // Settings, then the accessibility entry, raises a yes/no question before anything is
            // opened.
            AppFixture.Run("click Canvas/View_Menu/GoToSettings", "wait 0.5", "click Canvas/View_Settings/AccessibilitySettings", "wait 0.3");
            Assert.Contains("Otworzyć ustawienia dostępności Androida?", AppFixture.Run("tree Canvas/PopUpYesNo(Clone)"));
            // Yes hands the Android accessibility settings action on, which is logged as an [open
            // settings] line.
            Assert.Contains("[open settings] android.settings.ACCESSIBILITY_SETTINGS", AppFixture.Printed("click Canvas/PopUpYesNo(Clone)/Yes", "wait 0.3"));
            // Decline leaves the settings view so the app is back where other tests expect it.
            AppFixture.Run("click Canvas/View_Settings/Decline", "wait 0.5");
        }
    
        [Fact]
        public void ProductSiteOpensAfterTheQuestion()
        {
            AppFixture.EnterApp();
            // The method name is used as it stands. It must ask first, and only Yes leads to the
            // logged [open url].
            AppFixture.Run("call Config_CYRORIX EnterTIMWWW", "wait 0.3");
            Assert.Contains("Przejść na stronę WWW aplikacji CYRORIX?", AppFixture.Run("tree Canvas/PopUpYesNo(Clone)"));
            Assert.Contains("[open url] https://www.product-site.example", AppFixture.Printed("click Canvas/PopUpYesNo(Clone)/Yes", "wait 0.3"));
        }

        [Fact]
        public void SmallViewsShowTheirContentAndPutTheSentenceBack()
        {
            AppFixture.EnterApp();
            // The saved preferences file is read before anything changes, because ClearPlayerPrefs
            // below wipes them and the finally block rebuilds them from this text.
            string prefs = File.ReadAllText(Path.Combine(AppFixture.DataDir, "PlayerPrefs.json"));
            try
            {
                // Each view hides the menu while enabled. Going home after Disable brings the menu
                // back before the next view is tried.
                foreach (var view in new[] { "View_Presentation", "View_AACMAP" })   // both open over the menu
                {
                    AppFixture.Run("call Canvas/" + view + " Enable", "wait 0.2");
                    Assert.False(View_Menu.Instance.gameObject.activeSelf);
                    AppFixture.Run("call Canvas/" + view + " Disable", "click Canvas/View_LeftMenu/GoHome", "wait 0.3");
                }
                var picture = Start.CommandConsole.Find("Canvas/View_Presentation").GetComponent<View_Presentation>().img.rectTransform;   // fitted to the width, 400x300 kept
                // A 400x300 picture fitted to a width of 100 keeps its 4:3 ratio: 100 * 300 / 400
                // = 75.
                Assert.Equal(new Vector2(100f, 75f), picture.sizeDelta);

                AppFixture.Run("click Canvas/View_Menu/SentenceMaker", "wait 0.5", "call Canvas/View_Main/sentenceBar Clear");
                // The cell is found through its "ja" label and the click goes to the label's
                // parent, the clickable element. First throws if the board has no "ja".
                Start.CommandConsole.Click(View_Main.Instance.container.content.GetComponentsInChildren<Text>().First(t => t.text == "ja").transform.parent.gameObject);
                // Enabling the message display moves the sentence into it, so "ja" must appear
                // there and be gone from the sentence bar.
                string shown = AppFixture.Run("wait 0.3", "call Canvas/P_MessageDisplay Enable", "wait 0.2", "tree Canvas/P_MessageDisplay");
                Assert.Contains("text \"ja\"", shown);
                Assert.DoesNotContain("text \"ja\"", AppFixture.Run("tree Canvas/View_Main/sentenceBar"));
                // Disabling the display must put the word back into the sentence bar.
                Assert.Contains("text \"ja\"", AppFixture.Run("call Canvas/P_MessageDisplay Disable", "tree Canvas/View_Main/sentenceBar"));

                // Showing the book in the left bar copies its title and its icon sprite; the
                // sprite is checked by reference.
                View_LeftBar.Instance.Enable(View_Book.Instance);
                Assert.Equal("Książka symboli", View_LeftBar.Instance.titleText.text);
                Assert.Same(View_Book.Instance.viewIcon, View_LeftBar.Instance.iconImage.sprite);

                // After clearing, USER_ID is no longer a key; the saved copy is restored in the
                // finally block.
                AppFixture.Run("call Config_CYRORIX ClearPlayerPrefs");
                Assert.False(PlayerPrefs.HasKey("USER_ID"));
            }
            finally
            {
                AppFixture.Run("call Canvas/View_Main/sentenceBar Clear", "click Canvas/View_LeftMenu/GoHome");
                // The file stores preferences in three objects, "ints", "floats" and "strings",
                // and each is written back with the matching setter.
                var saved = System.Text.Json.JsonDocument.Parse(prefs).RootElement;   // the preferences as they were
                foreach (var p in saved.GetProperty("ints").EnumerateObject()) PlayerPrefs.SetInt(p.Name, p.Value.GetInt32());
                foreach (var p in saved.GetProperty("floats").EnumerateObject()) PlayerPrefs.SetFloat(p.Name, p.Value.GetSingle());
                foreach (var p in saved.GetProperty("strings").EnumerateObject()) PlayerPrefs.SetString(p.Name, p.Value.GetString());
            }
        }

        /// <summary>
        /// Makes a UI node with a RectTransform plus the given components. Passing false to
        /// SetParent keeps its local layout values instead of its world position.
        /// </summary>
        static GameObject Node(Transform parent, string name, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>The library samples as their scene holds them: each shows its content when it runs.</summary>
        [Fact]
        public void LibrarySamplesShowTheirContent()
        {
            AppFixture.EnterApp();
            // TextFinder sits on the root so it sees every text the samples create below it.
            var root = Node(GameObject.Find("Canvas").transform, "Samples", typeof(TextFinder));
            try
            {
                var tree = Node(root.transform, "Hierarchy");   // the tree with its control panel
                // The hierarchy comes from its own factory and is then placed under the tree node.
                // The controller needs both it and the control panel before its Start runs.
                var hierarchy = HierarchyContainer.Create();
                hierarchy.transform.SetParent(tree.transform, false);
                var cp = Node(tree.transform, "cp", typeof(HierarchySampleElement));
                cp.GetComponent<HierarchySampleElement>().t = Node(cp.transform, "t", typeof(Text)).GetComponent<Text>();
                var sample = tree.AddComponent<HierarchySampleController>();
                sample.hierarchy = hierarchy;
                sample.cp = cp;
                // The list gets a scroll view with a mask and an instances controller. content is
                // set on both the ScrollRect and the controller, and scrolling calls CheckHeight
                // as the scene's wiring does.
                var scroll = Node(root.transform, "List", typeof(ScrollRect), typeof(RectMask2D), typeof(InstancesCtrl)).GetComponent<ScrollRect>();
                var content = Node(scroll.transform, "content", typeof(VerticalLayoutGroup));
                var list = scroll.gameObject.AddComponent<SampleListDynamic>();
                list.insCtrl = scroll.GetComponent<InstancesCtrl>();
                scroll.content = (RectTransform)content.transform;
                list.insCtrl.content = content.transform;
                list.layout = content.GetComponent<VerticalLayoutGroup>();
                scroll.onValueChanged.AddListener(list.insCtrl.CheckHeight);
                Node(root.transform, "Fps", typeof(testScript)).GetComponent<testScript>().fps = Node(root.transform, "fps", typeof(Text)).GetComponent<Text>();
                var zip = Node(root.transform, "Zip", typeof(Assets.SimpleZip.Example)).GetComponent<Assets.SimpleZip.Example>();
                zip.Text = Node(zip.transform, "Text", typeof(Text)).GetComponent<Text>();

                // One second lets every sample's Start and first frames run before the tree is
                // read.
                string shown = AppFixture.Run("wait 1", "tree Canvas/Samples");
                Assert.Contains("title \"a\"", shown);   // the first rows of the tree
                Assert.Contains("t \"a\"", shown);   // the control panel shows the node's data
                Assert.Contains("New Game Object \"3\"", shown);   // the first rows of the 25
                // The counter must begin with 2 or 3, a frame rate in the twenties or thirties.
                Assert.Matches("fps \"[23][0-9]", shown);
                // The zip sample writes three blocks separated by blank lines. The first, plain
                // text, must equal the third, decompressed; the middle block is not compared.
                var parts = zip.Text.text.Split("\n\n");
                Assert.Equal(parts[0].Substring("Plain text: ".Length), parts[2].Substring("Decompressed: ".Length));

                // Clicking the first row's button must bring "ab" into the tree view or its panel;
                // the text finder is expected to list the same text later.
                Assert.Contains("text \"ab\"", AppFixture.Run("click Canvas/Samples/Hierarchy/HierarchyContainer(Clone)/Scroll/content/HierarchyContainerRow(Clone)/button", "wait 0.3", "tree Canvas/Samples/Hierarchy"));
                // At a normalized position of 0 the list is scrolled to its end, so the last of
                // the 25 items, "24", must be created.
                scroll.verticalNormalizedPosition = 0f;   // scrolled to the end
                Assert.Contains("New Game Object \"24\"", AppFixture.Run("wait 0.3", "tree Canvas/Samples/List"));
                // Together with the earlier waits of 1, 0.3 and 0.3 s, this brings the finder past
                // five seconds from its start, when it logs every distinct text once as JSON.
                var found = AppFixture.Printed("wait 3.5");   // the text finder, 5 s after its start: every text once, as JSON
                Assert.Contains("[log] Unique: ", found);
                Assert.Contains("\"ab\"", found);
            }
            finally { UnityEngine.Object.Destroy(root); }
        }

        /// <summary>The library's input and layout parts, a test run, the copy's loader and the module switch.</summary>
        [Fact]
        public void LibraryPartsAnswerTapsHoldsAndDrags()
        {
            // Each part is built under its own "Parts" node, so one Destroy in the finally block
            // removes them all.
            AppFixture.EnterApp();
            var canvas = GameObject.Find("Canvas");
            var root = Node(canvas.transform, "Parts");
            try
            {
                var holder = Node(root.transform, "Holder", typeof(Image), typeof(ButtonHolder));
                // Fill gives the holder the event wiring the scene would, before the tap and hold
                // listeners are added.
                Start.SceneWiring.Fill(holder);   // its events, as the scene gives them
                holder.GetComponent<ButtonHolder>().clickAction.AddListener(() => Debug.Log("tapped"));
                holder.GetComponent<ButtonHolder>().holdAction.AddListener(() => Debug.Log("held"));
                Assert.Contains("[log] tapped", AppFixture.Printed("click Canvas/Parts/Holder"));
                var press = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
                // A pointer down with no pointer up, followed by 0.7 s of waiting, must count as a
                // hold. The pointer up afterwards releases it.
                UnityEngine.EventSystems.ExecuteEvents.Execute(holder, press, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
                Assert.Contains("[log] held", AppFixture.Printed("wait 0.7"));
                UnityEngine.EventSystems.ExecuteEvents.Execute(holder, press, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);

                var group = Node(root.transform, "Group");   // three buttons, the second chosen at first
                // The group stays inactive while its buttons and BtnsGroup are added.
                // firstSelected is set before activation so the group's start-up code applies it.
                group.SetActive(false);
                // GetChild(i) is the node created on the same pass, because children are appended
                // in order.
                for (int i = 0; i < 3; i++) Node(group.transform, "b" + i, typeof(Image), typeof(Button)).GetComponent<Button>().image = group.transform.GetChild(i).GetComponent<Image>();
                group.AddComponent<BtnsGroup>().firstSelected = 1;
                group.SetActive(true);
                Func<Color[]> colors = () => group.GetComponentsInChildren<Image>().Select(im => im.color).ToArray();
                Color on = ColorsController.Instance.selectedButton, off = ColorsController.Instance.unselectedButton;
                // Only the button at index 1 has the selected colour at first. Clicking b2 must
                // move the selection to index 2.
                Assert.Equal(new[] { off, on, off }, colors());
                AppFixture.Run("wait 0.1", "click Canvas/Parts/Group/b2");
                Assert.Equal(new[] { off, off, on }, colors());

                var row = Node(root.transform, "Row", typeof(BootstrapElement)).GetComponent<BootstrapElement>();   // 3 + 6 of 12 columns
                row.margins = new BootstrapMargin { left = 0.1f, top = 0.1f };
                var cols = new[] { 3, 6 }.Select(n => { var c = Node(row.transform, "col", typeof(BootstrapElement)); c.GetComponent<BootstrapElement>().columnCount = n; return (RectTransform)c.transform; }).ToArray();
                // The trigger makes the row lay out its children again on the next update.
                row.refreshChildrenTrigger = true;
                AppFixture.Run("wait 0.1");
                // The first column's right edge is the 0.1 left margin plus 3/12 = 0.25, which is
                // 0.35. The second adds 6/12 = 0.5 for 0.85. The 0.1 top margin leaves 0.9 for the
                // top.
                Assert.Equal(new Vector2(0.35f, 0.9f), cols[0].anchorMax);
                Assert.Equal(new Vector2(0.85f, 0.9f), cols[1].anchorMax);

                var target = Node(root.transform, "target");
                ((RectTransform)target.transform).anchoredPosition = new Vector2(300, 200);
                var moved = Node(root.transform, "DragComponent", typeof(Image), typeof(DragComponent));
                var follower = Node(root.transform, "DragHandler", typeof(Image), typeof(DragHandler), typeof(UnityEngine.EventSystems.EventTrigger));
                var onDrag = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = UnityEngine.EventSystems.EventTriggerType.Drag };
                onDrag.callback.AddListener(e => follower.GetComponent<DragHandler>().OnDrag());
                follower.GetComponent<UnityEngine.EventSystems.EventTrigger>().triggers.Add(onDrag);
                // Both objects are dragged onto the target. DragComponent moves on its own;
                // DragHandler moves only through the Drag trigger added above.
                AppFixture.Run("drag Canvas/Parts/DragComponent Canvas/Parts/target", "drag Canvas/Parts/DragHandler Canvas/Parts/target");
                Assert.Equal(target.transform.position, moved.transform.position);
                Assert.Equal(target.transform.position, follower.transform.position);
                // Adjust must set its x scale to the camera's aspect ratio, compared to 3 decimal
                // places.
                Assert.Equal(Camera.main.aspect, Node(root.transform, "Adjust", typeof(Adjust)).transform.localScale.x, 3);

                // The test coroutine must not get past the second step while that step's button is
                // inactive.
                var test = Node(root.transform, "Test", typeof(CYRORIX_Test)).GetComponent<CYRORIX_Test>();   // the second step waits for its button
                var later = Node(test.transform, "later", typeof(Image), typeof(Button)).GetComponent<Button>();
                later.onClick.AddListener(() => Debug.Log("step done"));
                later.gameObject.SetActive(false);
                test.steps.Add(new TestStep { selectable = Node(test.transform, "first", typeof(Image), typeof(Button)).GetComponent<Button>() });
                test.steps.Add(new TestStep { selectable = later });
                test.StartCoroutine(test.Test());
                Assert.DoesNotContain("step done", AppFixture.Printed("wait 0.3"));
                later.gameObject.SetActive(true);
                // Once the button is active, its click log must be followed directly by "After".
                // Carriage returns are removed so the check does not depend on line endings.
                Assert.Contains("[log] step done\n[log] After", AppFixture.Printed("wait 0.3").Replace("\r", ""));

                // A unique folder name keeps runs apart. The file sits in a subfolder, so the copy
                // must go into subfolders too.
                var from = Path.Combine(AppFixture.DataDir, "copy-" + Guid.NewGuid().ToString("N"));   // the copy shows its loader
                Directory.CreateDirectory(Path.Combine(from, "sub"));
                File.WriteAllText(Path.Combine(from, "sub", "a.txt"), "a");
                bool copied = false;
                // The callback runs when the copy is done, and a loader showing the copied message
                // must appear.
                Config_CYRORIX.CopyDirectoryContentTo(from, from + "-to", () => copied = true);
                Assert.Contains("message \"Skopiowano\"", AppFixture.Run("wait 0.3", "tree SynchLoaderCtrl"));
                Assert.True(copied && File.Exists(Path.Combine(from + "-to", "sub", "a.txt")));

                var module = Node(root.transform, "Module", typeof(Image), typeof(Button), typeof(ModuleSwitch));
                // Loading scene 1 again replaces the whole Canvas. Afterwards root compares equal
                // to null through Unity's destroyed-object check.
                module.GetComponent<ModuleSwitch>().sceneID = 1;   // the build's second scene: Main, loaded anew
                module.GetComponent<Button>().onClick.AddListener(module.GetComponent<ModuleSwitch>().OnClick);
                AppFixture.Run("click Canvas/Parts/Module", "wait 3");
                Assert.True(root == null && GameObject.Find("Canvas") != canvas);
            }
            finally { if (root != null) UnityEngine.Object.Destroy(root); }
        }
    }
}
