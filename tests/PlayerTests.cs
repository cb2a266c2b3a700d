/*
 * Drives the home form by invoking its private timer, key and load handlers directly, then checks
 * playback, window behaviour and the version check through private fields, window state and the
 * captured log.
 */
using AxWMPLib;
using DrataLin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using WMPLib;
using Xunit;

namespace Tests
{
    public class PlayerTests : PlayerTest
    {
        [Fact]
        public void PlaysScheduledFilesPresentInVideos()
        {
            // Only present.mp4 exists in Videos, so absent.mp4 is expected to be left out of the
            // playlist.
            File.WriteAllText(Path.Combine(Dir, "Videos", "present.mp4"), "video");
            FormHome home = Home("2001");
            home.todaysSchedule = TodaySchedule("1", "2001", "absent.mp4", "present.mp4");
            // Invokes the tick handler directly instead of waiting for the timer; the sender is
            // null.
            Call(home, "videoScheuldeTimer_Tick", null, EventArgs.Empty);

            AxWindowsMediaPlayer player = Field<AxWindowsMediaPlayer>(home, "axWindowsMediaPlayer_Torritix");
            Assert.Equal(1, player.currentPlaylist.count);
            // The playlist item's name is the file name without its extension.
            Assert.Equal("present", player.currentPlaylist[0].name);
            Assert.Equal(WMPPlayState.wmppsPlaying, player.playState);
            Assert.Equal("Playing media present", Field<Label>(home, "currentStateLabel").Text);
        }

        [Fact]
        public void UserClosingMinimisesHomeScreen()
        {
            FormHome home = Home("2001");
            home.Show();
            home.Close();
            // Closing is expected to be cancelled: the form is neither disposed nor hidden.
            Assert.False(home.IsDisposed);
            Assert.True(home.Visible);
            Assert.True(WaitUntil(() => home.WindowState == FormWindowState.Minimized, 3000));
        }

        [Fact]
        public void EscapeMinimisesAndFocusTimerRestores()
        {
            FormHome home = Home("2001");
            home.Show();
            Call(home, "FormHome_KeyDown", null, new KeyEventArgs(Keys.Escape));
            Assert.True(WaitUntil(() => home.WindowState == FormWindowState.Minimized, 3000));
            // The focus timer's tick is expected to bring the window back from minimised.
            Call(home, "FocusTimer_Tick", null, EventArgs.Empty);
            // Mono reads a borderless window that fills the screen back as Normal.
            Assert.True(WaitUntil(() => home.WindowState != FormWindowState.Minimized, 3000));
            // Once restored, the window is expected to cover the whole primary screen.
            Assert.Equal(Screen.PrimaryScreen.Bounds, home.Bounds);
        }

        [Fact]
        public void StubUpdateComparesVersionsAndStopsAtCipher()
        {
            WriteData(new Dictionary<string, string>(), "1.0.0.0");
            StartServer();
            Call(Home("2001"), "FormHome_Load", null, EventArgs.Empty);
            Assert.True(Logged("Torritix Stub Current Version 1.0.0.0"));
            Assert.True(Logged("Torritix Stub No Update"));

            // The running server reads the changed file; a higher offered version is expected to
            // end in the logged client error.
            WriteData(new Dictionary<string, string>(), "1.0.0.1");
            // A second home form runs Load again; both stay owned until Dispose.
            Call(Home("2001"), "FormHome_Load", null, EventArgs.Empty);
            Assert.True(Logged("Torritix ftp Client got error"));
        }
    }
}
