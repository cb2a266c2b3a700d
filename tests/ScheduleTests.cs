/*
 * Checks how the home form chooses today's schedule: the saved file while it is still valid,
 * otherwise the server, matched on asset ID, date range and today's weekday flag. It also checks
 * that a schedule pushed later over the connection replaces a changed one and that a ping
 * reconnects. Saved reads back the file the form writes.
 */
using DrataLin;
using Newtonsoft.Json;
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class ScheduleTests : PlayerTest
    {
        static Schedule Saved()
        {
            // Null when no file exists, which is the state the base constructor leaves.
            return File.Exists(SchedulePath) ? JsonConvert.DeserializeObject<Schedule>(File.ReadAllText(SchedulePath)) : null;
        }

        [Fact]
        public void StartTakesServersScheduleAndSavesIt()
        {
            // The asset list "9,2001" is expected to match asset 2001.
            WriteData(TodaySchedule("7", "9,2001", "a.mp4"));
            StartServer();
            Schedule schedule = (Schedule)Call(Home("2001"), "GetSchedule");
            Assert.Equal("7", schedule.scheduler_id);
            Assert.Equal("7", Saved().scheduler_id);
        }

        [Fact]
        public void SavedScheduleIsKeptWhileValidAndAskedAgainWhenExpired()
        {
            WriteData(TodaySchedule("server", "2001", "a.mp4"));
            StartServer();
            // Separate home forms share the schedule file on disk.
            Home("2001").SaveSchedule(TodaySchedule("saved", "2001", "b.mp4"));
            Assert.Equal("saved", ((Schedule)Call(Home("2001"), "GetSchedule")).scheduler_id);

            // This schedule ended yesterday, so it has expired and the server's schedule is
            // expected to replace it, both in use and on disk.
            Home("2001").SaveSchedule(NewSchedule("old", "2001", DateTime.Today.AddDays(-9), DateTime.Today.AddDays(-1), "1", "b.mp4"));
            Assert.Equal("server", ((Schedule)Call(Home("2001"), "GetSchedule")).scheduler_id);
            Assert.Equal("server", Saved().scheduler_id);
        }

        [Fact]
        public void ServersScheduleForAnotherAssetOrDayIsNotTaken()
        {
            // "20011" contains 2001 but must not match, so matching goes by whole entries; "later"
            // starts tomorrow, and "off today" has today's flag set to "0".
            WriteData(TodaySchedule("other asset", "20011", "a.mp4"),
                NewSchedule("later", "2001", DateTime.Today.AddDays(1), DateTime.Today.AddDays(9), "1", "a.mp4"),
                NewSchedule("off today", "2001", DateTime.Today.AddDays(-1), DateTime.Today.AddDays(9), "0", "a.mp4"));
            StartServer();
            Assert.Null(Call(Home("2001"), "GetSchedule"));
            Assert.Null(Saved());
        }

        [Fact]
        public void PushedScheduleReplacesAChangedOneAndPlaysIt()
        {
            File.WriteAllText(Path.Combine(Dir, "Videos", "push2.mp4"), "video");
            WriteData(TodaySchedule("1", "2001", "push1.mp4"));
            StartServer();
            FormHome home = Home("2001");
            Call(home, "FormHome_Load", null, EventArgs.Empty);
            Assert.Equal("1", home.todaysSchedule.scheduler_id);

            // Deleting the file first means its reappearance shows the form saved the pushed
            // schedule.
            File.Delete(SchedulePath);
            // Same schedule ID, but the changed video list counts as a change.
            WriteData(TodaySchedule("1", "2001", "push2.mp4"));
            Assert.True(WaitUntil(() => File.Exists(SchedulePath), 8000));
            Assert.Equal("push2.mp4", Saved().Videos[0]);
            Assert.Equal("push2.mp4", home.todaysSchedule.Videos[0]);
            Call(home, "videoScheuldeTimer_Tick", null, EventArgs.Empty);
            Assert.Equal("push2", Field<AxWMPLib.AxWindowsMediaPlayer>(home, "axWindowsMediaPlayer_Torritix").currentMedia.name);

            File.Delete(SchedulePath);
            // With unchanged data, a ping must not lead to the schedule being saved again.
            Call(home, "pingTimer_Tick", null, EventArgs.Empty);
            Assert.False(WaitUntil(() => File.Exists(SchedulePath), 1500));
        }

        [Fact]
        public void PingReconnectsAfterServerCameBack()
        {
            WriteData(TodaySchedule("1", "2001", "a.mp4"));
            StartServer();
            FormHome home = Home("2001");
            Call(home, "FormHome_Load", null, EventArgs.Empty);
            StopServer();
            // Waits until the player notices that the connection closed.
            Assert.True(WaitUntil(() => Logged("ReadLines server closed the connection")));

            WriteData(TodaySchedule("2", "2001", "a.mp4"));
            StartServer();
            // Once the server is back, a ping is expected to reconnect and bring in schedule 2.
            Call(home, "pingTimer_Tick", null, EventArgs.Empty);
            Assert.True(WaitUntil(() => home.todaysSchedule.scheduler_id == "2", 3000));
        }
    }
}
