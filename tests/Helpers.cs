/*
 * Gives every test class a shared base that resets disk state, captures the player's log in
 * memory, runs the external server process and builds the server's JSON data and schedules. Tests
 * reach private members of the forms by reflection through Call and Field. WaitUntil pumps the
 * WinForms message loop while asynchronous effects arrive. The constructor deletes the saved
 * schedule and clears the log before each test, and Dispose disposes open forms, then the forms
 * made by Home, then kills the server. The log, the data file and the schedule file are shared, so
 * parallel test runs are turned off for the whole assembly.
 */
using DrataLin;
using log4net.Appender;
using log4net.Config;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Each test gets a clean output folder, the log in memory, and its forms and processes ended.
    public abstract class PlayerTest : IDisposable
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string SchedulePath = Path.Combine(Dir, "Schedule.pbd");
        /// <summary>
        /// A single appender serves every test, so the constructor clears it to keep earlier tests'
        /// messages from satisfying Logged.
        /// </summary>
        static readonly MemoryAppender log = new MemoryAppender();
        static readonly string dataPath = Path.Combine(Dir, "test-data.json");
        readonly List<IDisposable> owned = new List<IDisposable>();
        Process server;

        static PlayerTest()
        {
            // Attaches the appender to the repository of the assembly holding SplashForm, so
            // messages logged by the player code land here; a static constructor runs this once
            // per AppDomain.
            BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(SplashForm).Assembly), log);
        }

        protected PlayerTest()
        {
            // Keeps a schedule saved by an earlier test from being read back; File.Delete does
            // nothing when the file is absent.
            File.Delete(SchedulePath);
            Directory.CreateDirectory(Path.Combine(Dir, "Videos"));
            log.Clear();
        }

        public virtual void Dispose()
        {
            // Copied with ToList because disposing a form removes it from OpenForms, which would
            // change the collection during enumeration.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                f.Dispose();
            // Covers forms made by Home that were never shown and so are not in OpenForms.
            owned.ForEach(d => d.Dispose());
            StopServer();
        }

        protected static bool Logged(string message)
        {
            return log.GetEvents().Any(e => e.RenderedMessage == message);
        }

        // The name that the log gives the thread that logged the message.
        protected static string LoggedThread(string message)
        {
            // First throws when no event carries the message.
            return log.GetEvents().First(e => e.RenderedMessage == message).ThreadName;
        }

        // Writes the stand-in server's data file; a running server reads it afresh.
        protected static void WriteData(Dictionary<string, string> machines, string stubVersion, params object[] schedules)
        {
            // The @ prefix lets the C# keyword serve as a name, so the JSON property is
            // "operator"; its credentials are the ones RegisterTests logs in with.
            var data = new { machines, @operator = new { username = "op", password = "pw" }, stub_version = stubVersion, schedules };
            File.WriteAllText(dataPath, JsonConvert.SerializeObject(data));
        }

        protected static void WriteData(params object[] schedules)
        {
            // No machine is known to the server, and it offers version 1.0.0.0.
            WriteData(new Dictionary<string, string>(), "1.0.0.0", schedules);
        }

        // A schedule as the server holds it, on every week day but today's, which is todayFlag.
        protected static Schedule NewSchedule(string id, string assetID, DateTime st, DateTime ed, string todayFlag, params string[] videos)
        {
            var week = new Dictionary<string, string>();
            foreach (DayOfWeek d in Enum.GetValues(typeof(DayOfWeek)))
                week["wk_" + d] = d == DateTime.Now.DayOfWeek ? todayFlag : "1";
            return new Schedule
            {
                scheduler_id = id, asset_id = assetID, st_date = st, ed_date = ed, is_priority = "0",
                week_day = JsonConvert.DeserializeObject<Weekdays>(JsonConvert.SerializeObject(week)),
                Videos = videos.ToList()
            };
        }

        protected static Schedule TodaySchedule(string id, string assetID, params string[] videos)
        {
            // Runs from yesterday to two days ahead, so today falls inside the range whether or
            // not its ends count.
            return NewSchedule(id, assetID, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(2), "1", videos);
        }

        protected void StartServer()
        {
            // Runs Server.exe under mono with the data file as its argument; the quotes keep paths
            // with spaces intact.
            server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Dir, "Server.exe") + "\" \"" + dataPath + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true
            });
            // ReadLine blocks until the server writes its first line and fails the test if that
            // line is not the expected banner.
            Assert.StartsWith("Signage stand-in server", server.StandardOutput.ReadLine());
        }

        protected void StopServer()
        {
            // Dispose calls this even when a test never started the server or has already stopped
            // it.
            if (server == null)
                return;
            server.Kill();
            // Waiting for exit keeps the next test's server from starting while this one still
            // runs.
            server.WaitForExit();
            server = null;
        }

        protected FormHome Home(string assetID)
        {
            FormHome home = new FormHome(new SplashForm(), assetID, "s1", new TCPClientApp.Form1(), "serial", "model");
            owned.Add(home);
            return home;
        }

        protected static object Call(object target, string method, params object[] args)
        {
            // Finds public or non-public instance methods; an unknown name makes GetMethod return
            // null, so the call throws NullReferenceException.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        protected static T Field<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        // Runs the forms' messages until the condition holds or the time is up.
        protected static bool WaitUntil(Func<bool> condition, int milliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is checked before any wait, so it returns true at once if it already
            // holds.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                // Lets timers, posted callbacks and window state changes run on this thread
                // between checks.
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return true;
        }

        protected static T OpenForm<T>() where T : Form
        {
            T form = null;
            // The result is ignored; on timeout the form stays null, which callers check with
            // NotNull.
            WaitUntil(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault()) != null);
            return form;
        }
    }
}
