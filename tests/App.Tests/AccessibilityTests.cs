/*
 * Drives the running app through AppFixture's text commands (click, wait, tree, key, ble, call) to
 * check the on-screen keyboard and the three modes of the virtualMouse setting: touch, pointer and
 * switch scanning. Each test enters the app, changes shared objects taken from Settings, then
 * calls Settings.self.ValueChanged so the app picks up the new value. It then checks either the
 * tree text that Run returns or live objects, such as the OutlineObject that marks the element
 * being scanned. Because these settings and the selector are shared by all tests, every test that
 * changes them restores them in a finally block, so the next test starts in touch mode with
 * default values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELVIREX;
using UnityEngine;
using Xunit;

namespace App.Tests
{
    /// <summary>Control modes, switch scanning and the on-screen keyboard (issue 17).</summary>
    public class AccessibilityTests
    {
        /// <summary>
        /// Key's non-public instance field named key holds the name that Press compares against
        /// each string it is given.
        /// </summary>
        static readonly System.Reflection.FieldInfo KeyName = typeof(Key).GetField("key", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        /// <summary>Taps the on-screen keyboard's keys, one key name each (letters, "shift", "alt", "remove", " ").</summary>
        static void Press(params string[] keys)
        {
            foreach (var k in keys)
            {
                // First throws when no key of the open keyboard has that name, so a misspelt name
                // fails the test here instead of skipping the press.
                var key = MyKeyboard.currentKeyboard.GetComponentsInChildren<Key>().First(x => KeyName.GetValue(x) as string == k);
                Start.CommandConsole.Click(key.gameObject);
                // Each tap is followed by a 0.1 s wait, so the app runs between taps before the
                // next key is looked up.
                AppFixture.Run("wait 0.1");
            }
        }

        [Fact]
        public void KeyboardFromTheMenuTypesReadsAndLearnsWords()
        {
            AppFixture.EnterApp();
            AppFixture.Run("click Canvas/View_Menu/keyboardButton", "wait 0.5");
            // Typing "kotek", a space and the prefix "ko" makes the keyboard offer the finished
            // word for that prefix, as the next two asserts show.
            Press("k", "o", "t", "e", "k", " ", "k", "o");
            var shown = AppFixture.Run("tree Canvas/modulesParent/KeyboardT(Clone)");
            Assert.Contains("[input \"kotek ko\"]", shown);
            Assert.Contains("\"kotek\"", shown);   // the learned word offered
            // Trace: the suggestion turns "ko" into "kotek", with no space added. Shift then A
            // appends "A". Shift, alt and ą add one more letter, which remove deletes, leaving
            // "kotek kotekA".
            AppFixture.Run("click Canvas/modulesParent/KeyboardT(Clone)/suggestion0", "wait 0.2");
            Press("shift", "A", "shift", "alt", "ą", "remove");
            Assert.Contains("[input \"kotek kotekA\"]", AppFixture.Run("tree Canvas/modulesParent/KeyboardT(Clone)"));
            // Clicking Read prints the input under a [speech] tag, and that is the text Printed
            // returns for these commands.
            Assert.Contains("[speech] kotek kotekA", AppFixture.Printed("click Canvas/modulesParent/KeyboardT(Clone)/Read", "wait 0.3"));
            // Apply closes the keyboard and stores the learned words in Config/keyboard_ditionary
            // under the data directory. IO.LoadFromFile reads that file back as a List<string>.
            AppFixture.Run("click Canvas/modulesParent/KeyboardT(Clone)/Apply", "wait 0.3");
            Assert.DoesNotContain("KeyboardT", AppFixture.Run("tree Canvas/modulesParent"));
            var learned = (List<string>)IO.LoadFromFile(Path.Combine(AppFixture.DataDir, "Config", "keyboard_ditionary"));
            Assert.Contains("kotek", learned);
        }
    
        [Fact]
        public void TextDialogTakesTheOnScreenKeyboardWhenChosenAndEnterGivesTheText()
        {
            AppFixture.EnterApp();
            // Choice 0 of cyrorixKeyboard makes text fields use the on-screen keyboard. The
            // finally sets it back to 1, the value the other tests expect.
            var choice = Settings.GetVariantsObj("cyrorixKeyboard");
            string got = null;
            try
            {
                choice.current = 0;   // "yes"
                Settings.self.ValueChanged("cyrorixKeyboard");
                // The last argument "al" is the field's starting text, so one typed "a" gives
                // "ala". The callback stores what Accept hands over in got.
                PELVIREX.UI.Dialogs.PopUpText.Create("Nazwa", "", null, s => got = s, "al");
                AppFixture.Run("wait 0.3", "click Canvas/PopUpText(Clone)/iField", "wait 0.3");
                // Enter leaves the input as "ala" with no line break added, and Accept then passes
                // exactly that text to the callback.
                Press("a", "enter");
                Assert.Contains("[input \"ala\"]", AppFixture.Run("tree Canvas/PopUpText(Clone)"));
                AppFixture.Run("click Canvas/PopUpText(Clone)/Accept", "wait 0.3");
                Assert.Equal("ala", got);
            }
            finally { choice.current = 1; Settings.self.ValueChanged("cyrorixKeyboard"); }
        }
    
        /// <summary>Opens the keyboard in switch mode (setting virtualMouse: switchCtrl), runs the checks, then closes it and
        /// turns the mode off.</summary>
        static void WithSwitchKeyboard(Action checks)
        {
            AppFixture.EnterApp();
            var mode = Settings.GetVariantsObj("virtualMouse");
            try
            {
                mode.current = 2;   // switchCtrl
                Settings.self.ValueChanged("virtualMouse");
                AppFixture.Run("click Canvas/View_Menu/keyboardButton", "wait 0.2");
                checks();
                // Cancel closes the keyboard before the finally runs. If checks throws, the
                // keyboard stays open and only the mode and the selector are reset.
                AppFixture.Run("click Canvas/modulesParent/KeyboardT(Clone)/Cancel", "wait 0.2");
            }
            finally { mode.current = 0; Settings.self.ValueChanged("virtualMouse"); TimeButtonsSelector.Instance.Clear(); }
        }

        [Fact]
        public void SwitchModeScansTheKeyboardKeysInTurnAndTheSwitchTypesTheOutlinedOne()
        {
            WithSwitchKeyboard(() =>
            {
                // The scan marks one element with an OutlineObject. outlined reads the text of the
                // Key on that element, so it throws if the outlined object is not a key.
                Func<string> outlined = () => UnityEngine.Object.FindObjectOfType<OutlineObject>().GetComponent<Key>().textfield.text;
                // The scan starts on q and one second later has moved one step to w. This relies
                // on switch_speed being left at 1, which the last test's finally restores.
                Assert.Equal("q", outlined());
                AppFixture.Run("wait 1");
                Assert.Equal("w", outlined());
                // In this mode KeypadEnter acts as the switch and types the outlined key.
                AppFixture.Run("key KeypadEnter", "wait 0.2");
                Assert.Contains("[input \"w\"]", AppFixture.Run("tree Canvas/modulesParent/KeyboardT(Clone)"));
            });
        }

        [Fact]
        public void SwitchModeScansASuggestionOnceTypingOffersIt()
        {
            WithSwitchKeyboard(() =>
            {
                // Press works through clicks, so it types in switch mode too. Once a suggestion
                // appears, the scan outlines suggestion0 rather than a key.
                Press("k", "o", "t", "e", "k", " ", "k", "o");
                Assert.Equal("suggestion0", UnityEngine.Object.FindObjectOfType<OutlineObject>().name);
            });
        }

        [Fact]
        public void PointerModeMovesThePointerByBleFramesAndActsOnWhatIsUnderIt()
        {
            AppFixture.EnterApp();
            var mode = Settings.GetVariantsObj("virtualMouse");
            var sense = Settings.GetFloatObj("mouseSense");
            var dwell = Settings.GetUnitObj("mouseSelectTime");
            var start = Settings.GetVariantsObj("mouseAutoReturn");
            // move pushes the pointer with the given vertical and horizontal amounts for the given
            // wait, then sets both to zero so the pointer stops.
            Action<float, float, string> move = (vertical, horizontal, time) => { VirtualMouse.PointerModificator(vertical, horizontal); AppFixture.Run("wait " + time); VirtualMouse.PointerModificator(0, 0); };
            try
            {
                // The order of the variants fixes the indices used throughout: 0 is touch, 1 is
                // pointerCtrl and 2 is switchCtrl.
                Assert.Equal(new[] { "touch", "pointerCtrl", "switchCtrl" }, mode.variants);
                sense.value = 10; dwell.value = 1; start.current = 1;   // 300 px a second, 1 s dwell, the pointer starts at the centre
                // Only pointerCtrl leaves VirtualMouse ready and active. The loop ends on that
                // mode, so the rest of the test runs with the pointer.
                foreach (var (m, on) in new[] { (2, false), (0, false), (1, true) })
                {
                    mode.current = m;
                    Settings.self.ValueChanged("virtualMouse");
                    Assert.Equal(on, VirtualMouse.IsReady() && VirtualMouse.self.gameObject.activeSelf);
                }
                AppFixture.Run("click Canvas/View_Menu/SentenceMaker", "wait 0.3", "click Canvas/View_Main/container/Scroll/content/View_MainElement(Clone)", "wait 0.2");
                AppFixture.Run("ble B:2", "wait 1.8", "ble S:0");   // right for 2 s (the command's own frames, then the wait), then stop: over the share area
                // The range allows for about 600 px of travel from the centre, which is 2 s at 300
                // px a second.
                Assert.InRange(VirtualMouse.Position.x, 1540, 1580);
                // A press and release through VirtualMouse acts on what lies under the pointer.
                // Over the share area this prints a [share] line with "ja", the word from the
                // board cell clicked earlier.
                Assert.Matches(@"\[share\] +ja", AppFixture.Printed("call Canvas/VirtualMouse PointerDown", "call Canvas/VirtualMouse PointerEnd", "wait 0.5"));

                Settings.self.ValueChanged("virtualMouse");   // back at the centre; up-left onto a cell of the board
                move(1, -1, "0.3");
                // In Unity's ScrollRect, verticalNormalizedPosition is 1 at the top. The drag has
                // to bring it below 1, and the later push has to raise it above the dragged value.
                var scroll = GCScrollHelper.self.verticalsScrolls["mainView"].scroll;
                // The drag calls run in the order begin, drag, end, and the pointer is moved
                // between begin and drag so the drag has a distance to apply.
                VirtualMouse.self.PointerDragBegin();
                move(1, 0, "0.3");
                VirtualMouse.self.PointerDrag();   // the board's scroll follows the drag
                VirtualMouse.self.PointerEnd();
                var dragged = scroll.verticalNormalizedPosition;
                Assert.True(dragged < 1);
                move(1, 0, "2.5");   // pushing against the top bound: after the dwell the helper scrolls the board back
                Assert.True(scroll.verticalNormalizedPosition > dragged);
            }
            finally { sense.value = 5; dwell.value = 5; start.current = 0; mode.current = 0; Settings.self.ValueChanged("virtualMouse"); }
        }

        [Fact]
        public void SwitchModeScansTheScreensButtonsAndCellsAndTheSwitchClicksTheOutlinedOne()
        {
            AppFixture.EnterApp();
            var mode = Settings.GetVariantsObj("virtualMouse");
            var speed = Settings.GetFloatObj("switch_speed");
            var reversed = Settings.GetVariantsObj("reversed_switch");
            var type = Settings.GetVariantsObj("switch_type");
            var color = Settings.GetVariantsObj("switch_color");
            var width = Settings.GetVariantsObj("switch_width");
            // outlined gives null when nothing is outlined, so the polling below does not throw
            // between scan steps.
            Func<GameObject> outlined = () => { var o = UnityEngine.Object.FindObjectOfType<OutlineObject>(); return o == null ? null : o.gameObject; };
            // until repeats the step command, each followed by a 0.1 s wait, at most 60 times,
            // stopping once the named object is outlined. It never fails by itself, so a miss is
            // caught by the assertion that follows.
            Action<string, string> until = (name, step) => { for (int i = 0; i < 60 && (outlined() == null || outlined().name != name); i++) AppFixture.Run(step, "wait 0.1"); };
            Func<string> sentence = () => View_Main.Instance.sentenceBar.GetSentence().Trim();
            try
            {
                mode.current = 2; speed.value = 0.5f; color.current = 1; width.current = 2;   // switch, 0.5 s a step, green, broad
                Settings.self.ValueChanged("virtualMouse");
                // Two cells are clicked, so the sentence holds two words. Clicking RemoveLast
                // later takes one off and leaves "ja".
                AppFixture.Run("click Canvas/View_Menu/SentenceMaker", "wait 0.2", "click Canvas/View_Main/container/Scroll/content/View_MainElement(Clone)",
                    "click Canvas/View_Main/container/Scroll/content/View_MainElement(Clone)[1]", "wait 0.2");
                var first = outlined();
                Assert.Equal("selectableButton", first.tag);   // the screen's own buttons come first
                // On the child outline_image, switch_color 1 shows as Color.green and switch_width
                // 2 as an effectDistance of 3 on both axes.
                Assert.Equal(Color.green, first.transform.Find("outline_image").GetComponent<UnityEngine.UI.Image>().color);
                Assert.Equal(Vector2.one * 3, first.transform.Find("outline_image").GetComponent<UnityEngine.UI.Outline>().effectDistance);
                AppFixture.Run("wait 0.5");
                // After one 0.5 s step the outline has moved to a different object.
                Assert.NotEqual(first, outlined());
                until("RemoveLast", "wait 0");
                AppFixture.Run("key KeypadEnter", "wait 0.1");
                Assert.Equal("ja", sentence());
                type.current = 3;   // a joystick: W, A, S and D are the switch
                until("Clear", "wait 0");
                // With switch type 3, W clicks the outlined Clear button, which empties the
                // sentence.
                AppFixture.Run("key W", "wait 0.1");
                Assert.Equal("", sentence());

                reversed.current = 1; type.current = 0;   // reversed: the switch moves on, the timer clicks
                AppFixture.Run("click Canvas/View_LeftMenu/GoHome", "wait 0.2", "click Canvas/View_Menu/SentenceMaker", "wait 0.1");
                // In reversed mode each KeypadEnter moves the scan on, so until presses it until
                // the first cell is outlined. The 0.6 s wait is longer than one 0.5 s step, which
                // lets the timer click the cell and put "ja" into the empty sentence.
                until("View_MainElement(Clone)", "key KeypadEnter");   // on to the board's first cell
                AppFixture.Run("wait 0.6");
                Assert.Equal("ja", sentence());
            }
            finally
            {
                // Resets speed to 1, reversed, type and colour to 0, width to 1 and the mode to
                // touch. Clear empties the sentence, so later tests start with a blank bar.
                speed.value = 1; reversed.current = 0; type.current = 0; color.current = 0; width.current = 1;
                mode.current = 0; Settings.self.ValueChanged("virtualMouse"); TimeButtonsSelector.Instance.Clear();
                AppFixture.Run("click Canvas/View_Main/sentenceBar/Clear");
            }
        }
    }
}

