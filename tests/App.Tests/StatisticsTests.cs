/*
 * Drives the running app through AppFixture console commands and checks the pictogram statistics.
 * Use counts are kept per source and survive a scene reload, uses of a deleted pictogram are
 * dropped, and server events wait in statistics.cfg until the server answers. The report is read
 * by opening the statistics screen and dumping its text object. It is then cut at its bold
 * headings into one section per source.
 */
using System;
using System.IO;
using System.Linq;
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace App.Tests
{
    public class StatisticsTests
    {
        const string Report = "Canvas/View_Statistics/mainText";

        static string Shown(string path) { return Start.CommandConsole.Find(path).GetComponent<Text>().text; }

        /// <summary>The report's lines under one source's heading.</summary>
        static string Section(string report, string heading)
        {
            // The section runs from just after the heading to the next "<b>", which opens the
            // following heading, or to the end of the report when no heading follows.
            int start = report.IndexOf(heading, StringComparison.Ordinal) + heading.Length;
            int end = report.IndexOf("<b>", start, StringComparison.Ordinal);
            return end < 0 ? report.Substring(start) : report.Substring(start, end - start);
        }

        /// <summary>
        /// Opens the statistics screen, waits for it to fill, and returns the tree dump of the
        /// report text, which the tests search as a plain string.
        /// </summary>
        static string OpenReport() { return AppFixture.Run("call UserConfig ShowStatisticsForPictograms", "wait 0.5", "tree " + Report); }

        [Fact]
        public void UsesInPhrasesBoardsAndGamesAreCountedPerSourceAndSurviveARestart()
        {
            AppFixture.EnterApp();
            // Clearing and saving first keeps earlier tests' counts out of both memory and the
            // file read back after the reload, so the exact counts below hold.
            UserConfig.statistics.Clear();
            UserConfig.SaveStatistics();

            const string cell = "Canvas/View_Main/container/Scroll/content/View_MainElement(Clone)";
            // The same cell is clicked twice, so its phrase is expected with two uses.
            AppFixture.Run("click Canvas/View_Menu/SentenceMaker", "wait 0.5", "click " + cell, "click " + cell, "wait 0.5");
            string phrase = Shown(cell + "/text");

            const string command = "Canvas/View_Communicate/container/Scroll/content/PCommand(Clone)";
            AppFixture.Run("click Canvas/View_LeftMenu/GoHome", "click Canvas/View_Menu/Communicator", "wait 1", "click " + command, "wait 0.5");
            // The board count is checked under the name of the pictogram behind the clicked
            // command, looked up by its ID rather than read off the screen.
            var said = (CommandPictogram)Start.CommandConsole.Find(command).GetComponent<GridElement>().myObject;
            string board = Data.pictograms[said.GetPictogramID()].GetName();

            const string pick = "Canvas/View_PickElements/container/Scroll/content/PickElement(Clone)";
            AppFixture.Run("click Canvas/View_LeftMenu/GoHome", "click Canvas/View_Menu/GoToEnterteinment", "wait 0.5", "click Canvas/View_Entertaiment/Puzzle",
                "wait 0.5", "click Canvas/View_Entertaiment/infoPanel/levelsParent/EntertaimentLvlBtn(Clone)/btn", "wait 1", "click " + pick, "wait 0.5");
            string game = Shown(pick + "/text");
            AppFixture.Run("click Canvas/View_PickElements/Complete", "wait 1", "click Canvas/View_LeftMenu/GoHome", "wait 0.5");

            // A restart: the scene loads anew and UserConfig reads its statistics file again.
            Config_CYRORIX.ReloadScene();
            AppFixture.Run("wait 2");
            string report = OpenReport();
            Assert.Contains(" - " + phrase + " (2 x razy)", Section(report, "do układania wyrażeń:"));
            Assert.Contains(" - " + board + " (1 x razy)", Section(report, "do tablic komunikacyjnych:"));
            Assert.Contains(" - " + game + " (1 x razy)", Section(report, "do gier:"));
        }

        [Fact]
        public void TheReportDropsUsesOfDeletedPictogramsAndForgetsThem()
        {
            AppFixture.EnterApp();
            // A random suffix makes the name unique, so finding it in the report can only mean
            // this pictogram.
            string name = "Znikający " + Guid.NewGuid().ToString("N").Substring(0, 4);
            int id = Data.AddPictogram(Data.self.rootID);
            Data.pictograms[id].name = name;
            UserConfig.AddStatistic(id, 1);
            Assert.Contains(name, OpenReport());

            Data.RemovePictogram(id);
            Assert.DoesNotContain(name, OpenReport());
            // Matching the ID followed by a comma stops ID 12 from matching an entry for ID 123.
            // This is the file under Statistics, not the event queue.
            Assert.DoesNotContain("{\"ID\":" + id + ",", File.ReadAllText(Path.Combine(AppFixture.DataDir, "Statistics", "statistics.cfg")));
        }

        [Fact]
        public void ServerEventsAreQueuedWhileTheServerIsUnreachableKeptOverARestartAndSentOnceItAnswers()
        {
            var server = CloudServerFixture.Server;
            AppFixture.EnterApp();
            // The server keeps its data directory in a private field, which is read by reflection
            // to find the log of events it received.
            string serverLog = Path.Combine((string)typeof(AacServer.CloudServer).GetField("dataDir", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(server), "statistics.log");
            string queue = Path.Combine(AppFixture.DataDir, "statistics.cfg");
            string action = "report" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // As the inspector sets a StatisticTrigger on a screen: an event when it opens, and one with the seconds when it closes.
            var trigger = View_Statistics.Instance.gameObject.AddComponent<StatisticTrigger>();
            trigger.action = action;
            // Each open of the statistics screen should then queue an action_enable event, and
            // each close an action_disable event.
            trigger.enableOnStart = trigger.sendCloseWithTimeOnDisable = true;
            try
            {
                // With the server address pointing where nothing answers, every send fails and the
                // events stay queued.
                Environment.SetEnvironmentVariable("AAC_SERVER", "http://127.0.0.1:9");
                var device = new JSONObject();
                device.AddField("device", action);
                ServerStatistics.Instance.AddStatistic("application_start", device);
                for (int i = 0; i < 5; i++) AppFixture.Run("call UserConfig ShowStatisticsForPictograms", "click Canvas/View_LeftMenu/GoHome");
                for (int i = 0; i < 8 && !File.ReadAllText(queue).Contains(action + "_disable"); i++) AppFixture.Run("wait 1");
                // Splitting on a marker gives one more piece than it has occurrences, so five
                // enables give six pieces.
                Assert.Equal(5, File.ReadAllText(queue).Split(action + "_enable").Length - 1);
                Assert.False(File.Exists(serverLog) && File.ReadAllText(serverLog).Contains(action));

                // A restart in between: the queue is read back from statistics.cfg.
                Config_CYRORIX.ReloadScene();
                AppFixture.Run("wait 2");
                // The live server's address is set only after the reload, so whatever it receives
                // must have been read back from the file.
                Environment.SetEnvironmentVariable("AAC_SERVER", server.Url);
                for (int i = 0; i < 12 && File.ReadAllText(queue).Contains(action); i++) AppFixture.Run("wait 1");
                Assert.DoesNotContain(action, File.ReadAllText(queue));
                Assert.Equal(5, File.ReadAllText(serverLog).Split(action + "_disable").Length - 1);
                Assert.Contains("\"message\":{\"device\":\"" + action + "\"}", File.ReadAllText(serverLog));
            }
            finally
            {
                // Restoring the address and removing the trigger keep later tests from queuing
                // events or failing to send them.
                Environment.SetEnvironmentVariable("AAC_SERVER", server.Url);
                UnityEngine.Object.Destroy(trigger);
            }
        }
    }
}
