/*
 * Builds tasks and templates in memory, writes them as the task screen does, and then drives the
 * app with AppFixture console commands. The tests read the tree dumps and the JSON files under
 * Tasks. A template is set for weekdays by DayOfWeek index, with Sunday at 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace App.Tests
{
    public class TasksTests
    {
        const string Screen = "Canvas/View_TaskManager";
        const string Template = Screen + "/templatesManager/scroll/content/TemplateElement(Clone)";
        const string Unit = "Canvas/TimePicker(Clone)/container/TimePickerUnitPrefab(Clone)";
        /// <summary>
        /// The weekday index as DayOfWeek gives it, with Sunday as 0, used to set a template for
        /// today.
        /// </summary>
        static readonly int Today = (int)DateTime.Now.DayOfWeek;

        /// <summary>
        /// Builds a task stamped with today's day of the month and set for the given weekday
        /// indexes. It has one step for each (pictogram ID, done) pair, taken from the loaded
        /// pictograms.
        /// </summary>
        static global::Task Task(string name, string start, string end, int[] days, params (int id, bool done)[] steps)
        {
            if (Data.pictograms.Count == 0) AppFixture.EnterApp();   // the pictograms are loaded behind the serial
            var t = new global::Task { name = name, currentDay = DateTime.Now.Day };
            t.startTime = DateTime.ParseExact(start, "HH:mm", null);
            t.endTime = DateTime.ParseExact(end, "HH:mm", null);
            foreach (int d in days) t.days[d] = true;
            foreach (var (id, done) in steps) t.pictograms.Add(new TaskPictogram(Data.pictograms[id], done));
            return t;
        }

        /// <summary>Stores the templates and one-off tasks as the screen writes them, then enters the app (the menu).</summary>
        static void Store(global::Task[] templates, params global::Task[] tasks)
        {
            AppFixture.EnterApp();
            View_TaskManager.Instance.templates = templates.ToList();
            View_TaskManager.Instance.tasks = tasks.ToList();
            View_TaskManager.Instance.SaveToFile(true);
            AppFixture.Run("click Canvas/View_TaskManager/category0", "click Canvas/View_LeftMenu/GoHome");
        }

        /// <summary>
        /// Because this method is named File, the class reaches System.IO.File only by its full
        /// name. It returns one file under the Tasks folder as text.
        /// </summary>
        static string File(string name)
        {
            return System.IO.File.ReadAllText(Path.Combine(AppFixture.DataDir, "Tasks", name));
        }

        [Fact]
        public void TemplatesOfAnotherDayAreResetAndTheMenuCountsTodaysUnfinished()
        {
            var stale = Task("Mycie", "07:00", "08:00", new[] { Today }, (1, true), (3, false));
            // This gives any day of the month but today's, 2 on the 1st and otherwise 1, so the
            // template always comes from another day.
            stale.currentDay = DateTime.Now.Day == 1 ? 2 : 1;
            // Only the stale template counts as due and unfinished: Spacer's one step is done, and
            // Inny has no days set.
            Store(new[] { stale, Task("Spacer", "09:00", "10:00", new[] { Today }, (4, true)), Task("Inny", "09:00", "10:00", new int[0], (4, false)) });
            Assert.Contains("taskCount \"1\"", AppFixture.Run("tree Canvas/View_Menu"));
            AppFixture.Run("click Canvas/View_Menu/ShowTasks");
            // Opening the screen resets the stale template. It gets today's day of the month and
            // registerID -1, and every step's done flag is cleared, while the template stays first
            // in the list.
            Assert.Contains("\"currentDay\":" + DateTime.Now.Day + ",\"registerID\":-1,\"days\"", File("templates"));
            Assert.StartsWith("[{\"name\":\"Mycie\"", File("templates"));
            Assert.Contains("[{\"isDone\":false,\"pictogram\":1},{\"isDone\":false,\"pictogram\":3}]", File("templates"));
        }

        [Fact]
        public void ATemplateDoneOnAnotherDayCountsAsUnfinishedInTheMenu()
        {
            var stale = Task("Mycie", "07:00", "08:00", new[] { Today }, (1, true));
            // Its one step was done on another day, so the menu still counts it.
            stale.currentDay = DateTime.Now.Day == 1 ? 2 : 1;
            Store(new[] { stale });
            Assert.Contains("taskCount \"1\"", AppFixture.Run("tree Canvas/View_Menu"));
        }

        [Fact]
        public void TodayShowsTheTimeBarsAndTappingTheLastStepOfAOneOffTaskRemovesIt()
        {
            // Zły starts after it ends, and Gotowe has its only step done. Raz is a one-off task
            // whose only step is pictogram 1.
            Store(new[] { Task("Zły", "10:00", "09:00", new[] { Today }, (3, false)), Task("Gotowe", "06:00", "07:00", new[] { Today }, (4, true)) },
                Task("Raz", "00:00", "00:00", new int[0], (1, false)));
            string today = AppFixture.Run("click Canvas/View_Menu/ShowTasks", "tree " + Screen + "/tasksManager");
            Assert.Contains("Zły czas...\n10:00-09:00", today.Replace("\r", ""));
            Assert.Contains("Wykonano\n06:00-07:00", today.Replace("\r", ""));
            // Pictogram 1 shows as "ja", so the one-off task is listed above both templates, and
            // the bad-time one above the finished one.
            Assert.True(today.IndexOf("\"ja\"") < today.IndexOf("Zły czas") && today.IndexOf("Zły czas") < today.IndexOf("Wykonano"));
            // The first step in the dump is Raz's only step. Finishing it completes the one-off
            // task, which is then dropped, and the tasks file holds the JSON null.
            AppFixture.Run("click " + Screen + "/tasksManager/scroll/content/TaskElement(Clone)/scroll/container/ImageText(Clone)");
            Assert.Equal("null", File("tasks"));
            Assert.DoesNotContain("\"ja\"", AppFixture.Run("tree " + Screen + "/tasksManager"));
        }

        [Fact]
        public void TappingAStepOfATemplateTogglesItAndNoTasksShowsThePlaceholder()
        {
            Store(new[] { Task("Mycie", "06:00", "07:00", new[] { Today }, (3, false), (4, false)) });
            // Mycie's first step is pictogram 3, and each tap flips its done flag and saves it.
            string step = "click " + Screen + "/tasksManager/scroll/content/TaskElement(Clone)/scroll/container/ImageText(Clone)";
            AppFixture.Run("click Canvas/View_Menu/ShowTasks", step);
            Assert.Contains("{\"isDone\":true,\"pictogram\":3}", File("templates"));
            AppFixture.Run(step);
            Assert.Contains("{\"isDone\":false,\"pictogram\":3}", File("templates"));

            Store(new global::Task[0]);
            Assert.Contains("emptyPlaceholder", AppFixture.Run("click Canvas/View_Menu/ShowTasks", "tree " + Screen + "/tasksManager"));
        }

        [Fact]
        public void TheWeekListsEachDaysTemplatesByStartTimeSundayFirst()
        {
            Store(new[] { Task("Mycie", "07:30", "08:00", new[] { 0, 3 }, (1, false)), Task("Spacer", "06:00", "07:00", new[] { 3 }) });
            string week = AppFixture.Run("click Canvas/View_Menu/ShowTasks", "click " + Screen + "/category1", "tree " + Screen + "/scheduler");
            string[] days = { "Niedziela", "Poniedziałek", "Wtorek", "Środa", "Czwartek", "Piątek", "Sobota" };
            // These are the positions of the day names in the dump. Finding them already sorted
            // proves the days run in order with Sunday first.
            int[] at = days.Select(d => week.IndexOf("\"" + d + "\"")).ToArray();
            Assert.Equal(at.OrderBy(i => i), at);
            // In the dump a day's entries come before its name, so Sunday's Mycie lies ahead of
            // "Niedziela".
            Assert.True(week.IndexOf("Mycie [07:30]") < at[0]);
            // Wednesday's entries fall between the Tuesday and Wednesday names. Spacer at 06:00
            // comes ahead of Mycie at 07:30, so entries are sorted by start time.
            Assert.True(at[2] < week.IndexOf("Spacer [06:00]") && week.IndexOf("Spacer [06:00]") < week.LastIndexOf("Mycie [07:30]")
                && week.LastIndexOf("Mycie [07:30]") < at[3]);
        }

        [Fact]
        public void ATemplateIsAddedGivenPictogramsAndAcceptedAsAOneOffTask()
        {
            Store(new global::Task[0]);
            string name = "Zadanie " + Guid.NewGuid().ToString("N").Substring(0, 6);
            AppFixture.Run("click Canvas/View_Menu/ShowTasks", "click " + Screen + "/category2", "click " + Screen + "/templatesManager/addTaskElement",
                "type Canvas/PopUpText(Clone)/iField " + name, "click Canvas/PopUpText(Clone)/Accept");
            // A template with no pictograms is refused with an information pop-up.
            Assert.Contains("Najpierw dodaj piktogramy do zadania.", AppFixture.Run("click " + Template + "/Accept", "tree Canvas/Information(Clone)"));
            AppFixture.Run("click Canvas/Information(Clone)/Accept", "click " + Template + "/AddPictograms",
                "click Canvas/View_PickElements/container/Scroll/content/PickElement(Clone)", "click Canvas/View_PickElements/Complete");
            Assert.Contains("\"ja\"", AppFixture.Run("tree " + Template));
            // Once the template has a step, accepting it adds a one-off task with its name to the
            // tasks file, and the template keeps its step not done.
            Assert.Contains("Dodano tymczasowe zadanie.", AppFixture.Run("click " + Template + "/Accept", "tree Canvas/Information(Clone)"));
            Assert.Contains("\"name\":\"" + name + "\"", File("tasks"));
            Assert.Contains("\"pictograms\":[{\"isDone\":false,\"pictogram\":1}]", File("templates"));
        }

        [Fact]
        public void RemovingAPictogramAndDeletingATemplateAreSaved()
        {
            Store(new[] { Task("Mycie", "06:00", "07:00", new int[0], (1, false), (3, false)) });
            // Tapping a step in the template list and confirming removes it, here pictogram 1,
            // which leaves pictogram 3.
            AppFixture.Run("click Canvas/View_Menu/ShowTasks", "click " + Screen + "/category2",
                "click " + Template + "/scroll/container/ImageText(Clone)", "click Canvas/PopUpYesNo(Clone)/Yes");
            Assert.Contains("\"pictograms\":[{\"isDone\":false,\"pictogram\":3}]", File("templates"));
            AppFixture.Run("click " + Template + "/Delete", "click Canvas/PopUpYesNo(Clone)/Yes");
            // Deleting the only template leaves the file holding the JSON null.
            Assert.Equal("null", File("templates"));
            Assert.DoesNotContain("TemplateElement", AppFixture.Run("tree " + Screen));
        }

        [Fact]
        public void TheEditorSetsNameDaysAndTimesWithTheTimePicker()
        {
            Store(new[] { Task("Mycie", "00:00", "00:00", new int[0], (1, false)) });
            // day1 and day3 set Monday and Wednesday. The start hour is typed as 7 and raised to 8
            // by Up, and the end hour is typed as 9.
            string editor = AppFixture.Run("click Canvas/View_Menu/ShowTasks", "click " + Screen + "/category2", "click " + Template + "/Edit",
                "type " + Screen + "/editor/nameField Mycie rąk", "click " + Screen + "/editor/day1", "click " + Screen + "/editor/day3",
                "click " + Screen + "/editor/EditStartDate", "type " + Unit + "/digit 7", "click " + Unit + "/Up", "click Canvas/TimePicker(Clone)/Accept",
                "click " + Screen + "/editor/EditEndDate", "type " + Unit + "/digit 9", "click Canvas/TimePicker(Clone)/Accept",
                "tree " + Screen + "/editor");
            Assert.Contains("startText \"08 : 00\"", editor);
            Assert.Contains("Zaplanowane na: </i>Poniedziałek | Środa | ", editor);
            string week = AppFixture.Run("click " + Screen + "/editor/Save", "click " + Screen + "/category1", "tree " + Screen + "/scheduler");
            Assert.Contains("Mycie rąk [08:00]", week);
            // Times are stored as h:m:s strings and days as seven flags starting with Sunday, so
            // Monday and Wednesday sit at indexes 1 and 3.
            Assert.Contains("\"startTime\":\"08:00:00\",\"endTime\":\"09:00:00\"", File("templates"));
            Assert.Contains("\"days\":[false,true,false,true,false,false,false]", File("templates"));
        }

        [Fact]
        public void AStartAfterTheEndIsRefusedAndResetsBoth()
        {
            Store(new[] { Task("Mycie", "06:00", "07:00", new int[0], (1, false)) });
            string refused = AppFixture.Run("click Canvas/View_Menu/ShowTasks", "click " + Screen + "/category2", "click " + Template + "/Edit",
                "click " + Screen + "/editor/EditStartDate", "type " + Unit + "/digit 10", "click Canvas/TimePicker(Clone)/Accept",
                "click " + Screen + "/editor/Save", "tree Canvas/Information(Clone)");
            // A start hour of 10 lies after the 07:00 end, so Save refuses it, and both times are
            // reset to midnight in the stored template.
            Assert.Contains("Nieprawidłowy czas.", refused);
            Assert.Contains("\"startTime\":\"00:00:00\",\"endTime\":\"00:00:00\"", File("templates"));
        }
    }
}
