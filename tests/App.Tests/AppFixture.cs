using System;
using System.IO;
using Xunit;

// The engine stand-in is one process-wide world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    /// <summary>Starts the program once, as the README's start command does, on a fresh data folder.</summary>
    public static class AppFixture
    {
        static readonly object gate = new object();
        static bool started;
        public static readonly string DataDir = Path.Combine(Path.GetTempPath(), "aac-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string DeviceDir = DataDir + "-phone";   // the device folder (gallery, camera, external), set by its setting
        public static readonly StringWriter Output = new StringWriter();

        public static Start.CommandConsole Console { get; private set; }

        public static void EnsureStarted()
        {
            lock (gate)
            {
                if (started) return;
                Environment.SetEnvironmentVariable("AAC_DATA_DIR", DataDir);
                Environment.SetEnvironmentVariable("AAC_DEVICE_DIR", DeviceDir);
                Console = new Start.CommandConsole(Output);
                Start.Program.Boot();
                started = true;
                for (int i = 0; i < 60 && PELVIREX.Settings.self == null; i++) Run("wait 0.5");
            }
        }

        /// <summary>
        /// Puts the session behind the serial registration, as a registered device with a user has it:
        /// the test's own call stores a serial, a name and a user id, then the scene reloads and the menu opens.
        /// Without userId the user is the server replacement's user of that name (its id and friend key).
        /// </summary>
        public static void EnterApp(string name = "Ola", int userId = 0)
        {
            EnsureStarted();
            if (userId == 0)
            {
                var user = CloudServerFixture.Server.AddUser(name.ToLowerInvariant(), name);
                userId = user.Id;
                UnityEngine.PlayerPrefs.SetString("USER_FK", user.FriendKey);
            }
            PELVIREX.Settings.AddInputFieldObj(new PELVIREX.InputFieldObj("serial", "TEST-SERIAL", PELVIREX.InputFieldObj.InputFieldType.Password), "hidden", true);
            PELVIREX.Settings.AddInputFieldObj(new PELVIREX.InputFieldObj("name", name), "hidden", true);
            PELVIREX.Settings.Save();
            UnityEngine.PlayerPrefs.SetString("USER_ID", userId.ToString());
            UnityEngine.PlayerPrefs.SetInt("DemoImported", 0);
            Run("wait 1");
            Config_CYRORIX.ReloadScene();
            Run("wait 3");
        }

        /// <summary>What the stand-ins printed to stdout (speech, sound, video, settings pages) while action ran.</summary>
        public static string Printed(Action action)
        {
            var before = System.Console.Out;
            var printed = new StringWriter();
            System.Console.SetOut(printed);
            try { action(); }
            finally { System.Console.SetOut(before); }
            return printed.ToString();
        }

        /// <summary>What the commands printed to the console, then what the stand-ins printed to stdout.</summary>
        public static string Printed(params string[] commands)
        {
            string shown = null;
            string printed = Printed(() => shown = Run(commands));
            return shown + printed;
        }

        /// <summary>Runs commands and returns what they printed.</summary>
        public static string Run(params string[] lines)
        {
            EnsureStarted();
            var before = Output.ToString().Length;
            foreach (var line in lines) Console.Run(line);
            return Output.ToString().Substring(before);
        }
    }
}
