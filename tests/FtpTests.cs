using DrataLin;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

namespace Tests
{
    public class FtpTests : PlayerTest
    {
        /// <summary>
        /// A GUID in the folder name keeps repeated or parallel runs from sharing files.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "torritix-ftp-" + Guid.NewGuid().ToString("N"));
        readonly Process server;

        public FtpTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "Videos"));
            Directory.CreateDirectory(Path.Combine(root, "StubFiles"));
            File.WriteAllText(Path.Combine(root, "Videos", "clip.mp4"), "clip bytes");
            File.WriteAllText(Path.Combine(root, "StubFiles", "one.dll"), "1");
            File.WriteAllText(Path.Combine(root, "StubFiles", "two.txt"), "2");
            server = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p 2121 -u user -P secret -d " + root)
            {
                UseShellExecute = false, RedirectStandardError = true
            });
            // The port is polled up to 100 times, 100 ms apart, which is about ten seconds. If it
            // never opens, the constructor returns anyway and the tests then fail when they
            // connect.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", 2121).Close();
                    return;
                }
                catch (SocketException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        public override void Dispose()
        {
            // The server process is killed and awaited before its folder is deleted.
            base.Dispose();
            server.Kill();
            server.WaitForExit();
            Directory.Delete(root, true);
        }

        [Fact]
        public void DownloadsFilesAndListsFolder()
        {
            ftp client = new ftp("ftp://127.0.0.1:2121", "user", "secret");
            string local = Path.Combine(root, "downloaded.mp4");
            client.download("Videos/clip.mp4", local);
            Assert.Equal("clip bytes", File.ReadAllText(local));

            string[] names = client.directoryListSimple("StubFiles");
            Assert.Contains("one.dll", names);
            Assert.Contains("two.txt", names);
        }

        [Fact]
        public void DownloadWorkerFetchesMissingVideoIntoVideos()
        {
            string local = Path.Combine(Dir, "Videos", "clip.mp4");
            File.Delete(local);
            FormHome home = Home("2001");
            home.todaysSchedule = TodaySchedule("1", "2001", "clip.mp4");
            // Reflection sets the private ftp field to a client for the test server and sets
            // startedPlay to true.
            typeof(FormHome).GetField("ftp", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(home, new ftp("ftp://127.0.0.1:2121", "user", "secret"));
            typeof(FormHome).GetField("startedPlay", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(home, true);
            // The worker reports to the home screen's window, which exists once the program shows it.
            Assert.NotEqual(IntPtr.Zero, home.Handle);
            // Reading Handle above created the window on this thread, so this log line records the
            // form's thread for the final comparison.
            SplashForm.Log.Info("Test thread");
            Field<BackgroundWorker>(home, "backgroundWorker_FileDownload").RunWorkerAsync();
            AxWMPLib.AxWindowsMediaPlayer player = Field<AxWMPLib.AxWindowsMediaPlayer>(home, "axWindowsMediaPlayer_Torritix");
            // WaitUntil polls until the worker has appended exactly one item. The download is then
            // checked by the file's content and by the media name, which is the file name without
            // its extension.
            Assert.True(WaitUntil(() => player.currentPlaylist.count == 1));
            Assert.Equal("clip bytes", File.ReadAllText(local));
            Assert.Equal("clip", player.currentPlaylist[0].name);
            // The player is changed on the form's thread, not the worker's.
            Assert.Equal(LoggedThread("Test thread"), LoggedThread("videoPlayList.count :- 1"));
        }

        [Fact]
        public void MissingFileOrWrongPasswordThrows()
        {
            // A missing remote file and a rejected password both reach the caller as WebException,
            // which ftp rethrows after logging.
            Assert.Throws<WebException>(() => new ftp("ftp://127.0.0.1:2121", "user", "secret").download("Videos/none.mp4", Path.Combine(root, "none.mp4")));
            Assert.Throws<WebException>(() => new ftp("ftp://127.0.0.1:2121", "user", "wrong").directoryListSimple("StubFiles"));
        }
    }
}
