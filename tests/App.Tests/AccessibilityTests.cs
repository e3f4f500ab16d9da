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
        static readonly System.Reflection.FieldInfo KeyName = typeof(Key).GetField("key", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        /// <summary>Taps the on-screen keyboard's keys, one key name each (letters, "shift", "alt", "remove", " ").</summary>
        static void Press(params string[] keys)
        {
            foreach (var k in keys)
            {
                var key = MyKeyboard.currentKeyboard.GetComponentsInChildren<Key>().First(x => KeyName.GetValue(x) as string == k);
                Start.CommandConsole.Click(key.gameObject);
                AppFixture.Run("wait 0.1");
            }
        }

        /// <summary>What the stand-ins print to stdout (speech) while the commands run.</summary>
        static string Printed(params string[] commands)
        {
            var old = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try { return AppFixture.Run(commands) + printed; }
            finally { Console.SetOut(old); }
        }

        [Fact]
        public void KeyboardFromTheMenuTypesReadsAndLearnsWords()
        {
            AppFixture.EnterApp();
            AppFixture.Run("click Canvas/View_Menu/keyboardButton", "wait 0.5");
            Press("k", "o", "t", "e", "k", " ", "k", "o");
            var shown = AppFixture.Run("tree Canvas/modulesParent/KeyboardT(Clone)");
            Assert.Contains("[input \"kotek ko\"]", shown);
            Assert.Contains("\"kotek\"", shown);   // the learned word offered
            AppFixture.Run("click Canvas/modulesParent/KeyboardT(Clone)/suggestion0", "wait 0.2");
            Press("shift", "A", "shift", "alt", "ą", "remove");
            Assert.Contains("[input \"kotek kotekA\"]", AppFixture.Run("tree Canvas/modulesParent/KeyboardT(Clone)"));
            Assert.Contains("[speech] kotek kotekA", Printed("click Canvas/modulesParent/KeyboardT(Clone)/Read", "wait 0.3"));
            AppFixture.Run("click Canvas/modulesParent/KeyboardT(Clone)/Apply", "wait 0.3");
            Assert.DoesNotContain("KeyboardT", AppFixture.Run("tree Canvas/modulesParent"));
            var learned = (List<string>)IO.LoadFromFile(Path.Combine(AppFixture.DataDir, "Config", "keyboard_ditionary"));
            Assert.Contains("kotek", learned);
        }
    
        [Fact]
        public void TextDialogTakesTheOnScreenKeyboardWhenChosenAndEnterGivesTheText()
        {
            AppFixture.EnterApp();
            var choice = Settings.GetVariantsObj("cyrorixKeyboard");
            string got = null;
            try
            {
                choice.current = 0;   // "yes"
                Settings.self.ValueChanged("cyrorixKeyboard");
                PELVIREX.UI.Dialogs.PopUpText.Create("Nazwa", "", null, s => got = s, "al");
                AppFixture.Run("wait 0.3", "click Canvas/PopUpText(Clone)/iField", "wait 0.3");
                Press("a", "enter");
                Assert.Contains("[input \"ala\"]", AppFixture.Run("tree Canvas/PopUpText(Clone)"));
                AppFixture.Run("click Canvas/PopUpText(Clone)/Accept", "wait 0.3");
                Assert.Equal("ala", got);
            }
            finally { choice.current = 1; Settings.self.ValueChanged("cyrorixKeyboard"); }
        }
    
        [Fact]
        public void SwitchModeScansTheKeyboardKeysInTurnAndTheSwitchTypesTheOutlinedOne()
        {
            AppFixture.EnterApp();
            var mode = Settings.GetVariantsObj("virtualMouse");
            try
            {
                mode.current = 2;   // switchCtrl
                Settings.self.ValueChanged("virtualMouse");
                AppFixture.Run("click Canvas/View_Menu/keyboardButton", "wait 0.2");
                Func<string> outlined = () => UnityEngine.Object.FindObjectOfType<OutlineObject>().GetComponent<Key>().textfield.text;
                Assert.Equal("q", outlined());
                AppFixture.Run("wait 1");
                Assert.Equal("w", outlined());
                AppFixture.Run("key KeypadEnter", "wait 0.2");
                Assert.Contains("[input \"w\"]", AppFixture.Run("tree Canvas/modulesParent/KeyboardT(Clone)"));
                AppFixture.Run("click Canvas/modulesParent/KeyboardT(Clone)/Cancel", "wait 0.2");
            }
            finally { mode.current = 0; Settings.self.ValueChanged("virtualMouse"); TimeButtonsSelector.Instance.Clear(); }
        }
    }
}
