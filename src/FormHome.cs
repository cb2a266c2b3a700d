/*
 * Plays a looping playlist of scheduled videos for one asset, full screen. The schedule comes from
 * a saved JSON file or from a server, and missing videos are fetched over FTP. Load starts four
 * WinForms timers: a 3-second tick that builds and starts the playlist from todaysSchedule, a
 * 2-second tick that runs a background worker to download missing videos and add them to the live
 * playlist, a 10-minute ping over the TCP client, and a focus timer that restores the window after
 * key presses minimize it. The fields todaysSchedule, NewSchedule and startedPlay are shared. The
 * Todays_Schedule setter replaces the schedule and raises NewSchedule, the schedule tick clears it
 * once playback starts, and the worker reads the schedule and startedPlay from its own thread. At
 * load, UpdateStub also compares a local helper executable's version with the server's, and on a
 * mismatch it replaces the helper and its files over FTP and restarts it.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Windows.Forms;
using TCPClientApp;
using WMPLib;
using AxWMPLib;
using System.Threading;
using Microsoft.Win32;

namespace DrataLin
{
    public class FormHome : Form
    {
        #region Properties
        VideoScheduler schedule;
        /// <summary>
        /// FTP client used by UpdateStub, Checkftpfiles and the download worker; it stays null if
        /// building it in Load fails, so later downloads throw and are logged.
        /// </summary>
        ftp ftp;
        /// <summary>
        /// Only one of splashFormobj and loginFormobj is set, depending on which constructor ran.
        /// </summary>
        SplashForm splashFormobj;
        LoginForm loginFormobj;
        TCPClientApp.Form1 tcpClientApp;
        string assetID;
        string sessionID;
        string serialNumber;
        string modelName;
        /// <summary>
        /// True means the playlist must be cleared and rebuilt from todaysSchedule on the next
        /// schedule tick; it becomes false once playback starts.
        /// </summary>
        public bool NewSchedule = true;
        /// <summary>
        /// Whether playback has started for the current schedule; the download worker only adds
        /// videos to the live playlist while this is true.
        /// </summary>
        bool startedPlay = false;
        /// <summary>
        /// Read and written both on the UI thread and by the download worker.
        /// </summary>
        public Schedule todaysSchedule = null;
        /// <summary>
        /// Set when Alt+F4 is seen so the next FormClosing is cancelled once and the flag reset.
        /// </summary>
        bool _altf4 = false;
        /// <summary>
        /// Writes the schedule as compact JSON to Schedule.pbd in the application folder, replacing
        /// any earlier copy; GetSchedule reads this file back at startup.
        /// </summary>
        public void SaveSchedule(Schedule schedule)
        {
            string txtPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schedule.pbd");
            string txtSchedule = JsonConvert.SerializeObject(schedule, Newtonsoft.Json.Formatting.None);
            if (File.Exists(txtPath))
            {
                File.Delete(txtPath);
            }
            File.WriteAllText(txtPath, txtSchedule);
        }
        /// <summary>
        /// Write-only entry point for a schedule pushed as JSON by outside code. The schedule is
        /// only replaced, flagged and saved when AreEqual reports a difference, so resending the
        /// same schedule does not restart playback. Bad JSON or any other failure is logged and
        /// leaves the current state unchanged.
        /// </summary>
        public string Todays_Schedule
        {
            set
            {
                try
                {
                    Schedule receivedSchedule = JsonConvert.DeserializeObject<Schedule>(value);
                    if (!AreEqual(todaysSchedule, receivedSchedule))
                    {
                        SplashForm.Log.Info("Got new schedule from server:-" + receivedSchedule.scheduler_id);
                        todaysSchedule = receivedSchedule;
                        // Setting NewSchedule and clearing startedPlay makes the next schedule
                        // tick clear the playlist and start playing the new one.
                        NewSchedule = true;
                        startedPlay = false;
                        SaveSchedule(receivedSchedule);
                    }
                }
                catch (Exception ex)
                {
                    SplashForm.Log.Error("Todays_Schedule " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Compares the id, the start and end dates, the video list in order and all seven weekday
        /// flags. For example, lists ["a.mp4","b.mp4"] and ["b.mp4","a.mp4"] count as different. A
        /// null old schedule equals only a null new one.
        /// </summary>
        public bool AreEqual(Schedule oldSchedule, Schedule newSchedule)
        {
            if (oldSchedule == null)
                return newSchedule == null;
            if (oldSchedule.scheduler_id != newSchedule.scheduler_id)
                return false;
            if (oldSchedule.st_date != newSchedule.st_date)
                return false;
            if (oldSchedule.ed_date != newSchedule.ed_date)
                return false;
            if (oldSchedule.Videos.Count != newSchedule.Videos.Count)
                return false;
            if (oldSchedule.Videos.Count.Equals(newSchedule.Videos.Count))
            {
                for (int i = 0; i < oldSchedule.Videos.Count; i++)
                {
                    if (oldSchedule.Videos[i] != newSchedule.Videos[i])
                        return false;
                }
            }
            if (oldSchedule.week_day.wk_Monday != newSchedule.week_day.wk_Monday)
                return false;
            if (oldSchedule.week_day.wk_Tuesday != newSchedule.week_day.wk_Tuesday)
                return false;
            if (oldSchedule.week_day.wk_Wednesday != newSchedule.week_day.wk_Wednesday)
                return false;
            if (oldSchedule.week_day.wk_Thursday != newSchedule.week_day.wk_Thursday)
                return false;
            if (oldSchedule.week_day.wk_Friday != newSchedule.week_day.wk_Friday)
                return false;
            if (oldSchedule.week_day.wk_Saturday != newSchedule.week_day.wk_Saturday)
                return false;
            if (oldSchedule.week_day.wk_Sunday != newSchedule.week_day.wk_Sunday)
                return false;
            return true;
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Entry from the splash form: stores the session identity and hides the splash form while
        /// this form takes over.
        /// </summary>
        public FormHome(SplashForm obj, string asset_ID, string session_ID, TCPClientApp.Form1 tcpClient, string serial_Number, string model_Name)
        {
            string functionName = "FormHome";
            SplashForm.Log.Info(functionName + " invoked SplashForm, asset_ID, session_ID, TCPClientApp.Form1 tcpClient");
            tcpClientApp = tcpClient;
            InitializeComponent();
            splashFormobj = obj;
            assetID = asset_ID;
            sessionID = session_ID;
            serialNumber = serial_Number;
            modelName = model_Name;
            splashFormobj.Hide();
        }

        /// <summary>
        /// Entry from the login form; same setup as the other constructor, but hides the login form
        /// instead.
        /// </summary>
        public FormHome(LoginForm obj, TCPClientApp.Form1 tcpClient, string asset_ID, string session_ID, string serial_Number, string model_Name)
        {
            string functionName = "FormHome";
            SplashForm.Log.Info(functionName + " invoked LoginForm, TCPClientApp.Form1 tcpClient, asset_ID, session_ID");
            InitializeComponent();
            loginFormobj = obj;
            tcpClientApp = tcpClient;
            assetID = asset_ID;
            sessionID = session_ID;
            serialNumber = serial_Number;
            modelName = model_Name;
            loginFormobj.Hide();
        }
        #endregion
        /// <summary>
        /// Order matters here: the schedule is loaded before the timers that read it start, and the
        /// FTP client is built before the download timer's first tick. The TCP client gets this
        /// form before Start_Client is called.
        /// </summary>
        private void FormHome_Load(object sender, EventArgs e)
        {
            string functionName = "FormHome_Load";
            try
            {
                // The label is filled with the asset ID, not the serial number.
                lblSerialNumber.Text = assetID;
                SplashForm.Log.Info(functionName + " invoked");
                // The player starts hidden so the picture box behind it shows until the schedule
                // tick calls Show when playback begins.
                axWindowsMediaPlayer_Torritix.Hide();

                todaysSchedule = GetSchedule();
                // Forces the first schedule tick to build the playlist even when the schedule came
                // from the saved file.
                NewSchedule = true;
                string ftpurl = ConfigurationSettings.AppSettings["ftpurl"].ToString();
                string ftpusername = ConfigurationSettings.AppSettings["ftpusername"].ToString();
                string ftppassword = ConfigurationSettings.AppSettings["ftppassword"].ToString();
               

                // The credentials are stored encrypted in the config and decrypted here; on
                // failure ftp stays null and the rest of Load still runs.
                try
                {
                    ftpusername = StringCipher.Decrypt(ftpusername, "<cipher-passphrase>");
                    ftppassword = StringCipher.Decrypt(ftppassword, "<cipher-passphrase>");
                    ftp = new ftp(ftpurl, ftpusername, ftppassword);
                }
                catch(Exception ex)
                {
                    SplashForm.Log.Error(functionName + " Ftp " + ex.Message);
                }

                tcpClientApp.SetMainFormObject(this);
                string hostip = ConfigurationSettings.AppSettings["ServerIP"].ToString();
                int port = Convert.ToInt32(ConfigurationSettings.AppSettings["Port"]);
                tcpClientApp.Start_Client(hostip, port, assetID, sessionID);
                // 1000 * 60 * 10 = 600000 ms, so the ping runs every 10 minutes; the first focus
                // restore is also 10 minutes after load.
                pingTimer.Interval = 1000 * 60 * 10;
                pingTimer.Start();
                videoScheuldeTimer.Interval = 3000;
                videoScheuldeTimer.Start();
                timerDownloadMedia.Interval = 2000;
                timerDownloadMedia.Start();

                FocusTimer.Interval = 1000 * 60 * 10;
                FocusTimer.Start();
                // Runs last, and synchronously, so the timers are already running before the
                // version check and any update start.
                UpdateStub();
            }
            catch (Exception ex)
            {
                SplashForm.Log.Error(functionName + " " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the local helper's FileVersion and fetches the latest version string from the API.
        /// Only an exact string match skips the update, so any difference, older or newer, triggers
        /// a download. Each request waits on .Result, so the calling thread blocks until the
        /// response arrives.
        /// </summary>
        private void UpdateStub()
        {
            string functionName = "UpdateStub";
            try
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Environment.CurrentDirectory + "\\TORRITIX_STUB.exe");
                string FileVersion = versionInfo.FileVersion;
                
                SplashForm.Log.Info(string.Format("Torritix Stub Current Version {0}", FileVersion));
               
                //Api Calling
                var serverurl = ConfigurationSettings.AppSettings["apihost"].ToString();
                string apiURL = serverurl + "/api/get_client_stubversion";
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(apiURL);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpResponseMessage response = client.GetAsync(apiURL).Result;

                if (response.IsSuccessStatusCode)
                {
                    string Json = response.Content.ReadAsStringAsync().Result;
                    VersionResponse versionResponse = JsonConvert.DeserializeObject<VersionResponse>(Json.Trim());
                    // Any msg other than "success" leaves the helper untouched.
                    if (versionResponse.msg.Equals("success"))
                    {
                        string LatestVersionStub = versionResponse.version_number; 

                        SplashForm.Log.Info(string.Format("Torritix Stub Updated Version {0}", LatestVersionStub));

                        if (LatestVersionStub == FileVersion)
                        {
                            SplashForm.Log.Info("Torritix Stub No Update");
                        }
                        else
                        {
                            SplashForm.Log.Info("Torritix Stub try to download ftp file");
                            //Download ftp file

                            string ftpurl = ConfigurationSettings.AppSettings["ftpurl"].ToString();
                            string ftpusername = ConfigurationSettings.AppSettings["ftpusername"].ToString();
                            string ftppassword = ConfigurationSettings.AppSettings["ftppassword"].ToString();
                            string exefolder = ConfigurationSettings.AppSettings["exefolder"].ToString();
                            string filesfolder = ConfigurationSettings.AppSettings["filesFolderPath"].ToString();
                            string ftpurlTorritixStub = exefolder + "/TORRITIX_STUB.exe";

                            try
                            {
                                ftpusername = StringCipher.Decrypt(ftpusername, "<cipher-passphrase>");
                                ftppassword = StringCipher.Decrypt(ftppassword, "<cipher-passphrase>");
                                ftp = new ftp(ftpurl, ftpusername, ftppassword);

                                // The running helper, matched by product name, is stopped before
                                // its executable is overwritten, because Windows does not allow
                                // replacing a running executable's file.
                                KillProcess(versionInfo.ProductName);
                                ftp.download(ftpurlTorritixStub, Environment.CurrentDirectory + "/TORRITIX_STUB.exe");
                                // Companion files are fetched after the executable and before it
                                // is restarted, so the new process starts with them in place.
                                Checkftpfiles(filesfolder);

                                Process.Start(Environment.CurrentDirectory + "\\TORRITIX_STUB.exe");
                                SplashForm.Log.Info("Torritix Stub Loaded");
                            }
                            catch (Exception ex)
                            {
                                SplashForm.Log.Info("Torritix ftp Client got error");
                                SplashForm.Log.Error(ex.Message);
                            }
                           
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                 SplashForm.Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Downloads every non-empty entry of the FTP folder into the current directory. Entries
        /// come back with a folder prefix that is stripped, e.g. "StubFiles/x.dll" becomes "x.dll"
        /// at "&lt;dirfolder&gt;/x.dll". An empty listing downloads nothing.
        /// </summary>
        private void Checkftpfiles(string dirfolder)
        {

            string[] dirlist = ftp.directoryListSimple(dirfolder);

            foreach (string f in dirlist)
            {

                if (f != "")
                {
                    string filename = f.Replace("StubFiles/", "");
                    string ftpurlpath = dirfolder + "/" + filename;
                    ftp.download(ftpurlpath, Environment.CurrentDirectory + "/" + filename);
                }
            }
        }

        /// <summary>
        /// Walks every process and kills those whose main module's product name equals pname.
        /// Reading MainModule throws for processes this one cannot inspect, so those are skipped
        /// silently by the empty catch.
        /// </summary>
        private void KillProcess(string pname)
        {
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if (p.MainModule != null)
                    {
                        string Productname = p.MainModule.FileVersionInfo.ProductName;

                        if (Productname == pname)
                        {
                            p.Kill();
                            SplashForm.Log.Info("Stub Process Killed by Client");
                        }
                        
                    }
                   
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// True only when the flag for dt's weekday is exactly "1"; any other value, or a missing
        /// week_day that throws, gives false.
        /// </summary>
        bool DoesDayHavePlayList(DateTime dt, Schedule sch)
        {
            bool toReturn = false;
            try
            {
                switch (dt.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        toReturn = sch.week_day.wk_Monday.Equals("1");
                        break;
                    case DayOfWeek.Tuesday:
                        toReturn = sch.week_day.wk_Tuesday.Equals("1");
                        break;
                    case DayOfWeek.Wednesday:
                        toReturn = sch.week_day.wk_Wednesday.Equals("1");
                        break;
                    case DayOfWeek.Thursday:
                        toReturn = sch.week_day.wk_Thursday.Equals("1");
                        break;
                    case DayOfWeek.Friday:
                        toReturn = sch.week_day.wk_Friday.Equals("1");
                        break;
                    case DayOfWeek.Saturday:
                        toReturn = sch.week_day.wk_Saturday.Equals("1");
                        break;
                    case DayOfWeek.Sunday:
                        toReturn = sch.week_day.wk_Sunday.Equals("1");
                        break;
                }
            }
            catch (Exception ex)
            {
                SplashForm.Log.Error("DoesDayHavePlayList " + ex.Message);
            }
            return toReturn;
        }

        /// <summary>
        /// Posts {"is_priority": "0"} and picks the first schedule that passes three checks: its
        /// comma-separated asset_id list holds this asset exactly, the server's current time falls
        /// within st_date..ed_date inclusive, and that weekday is enabled. For example, "3,7,12"
        /// matches asset "7" but not "1". A match is stored in todaysSchedule and saved to disk.
        /// Otherwise it returns null and leaves the field as it was.
        /// </summary>
        Schedule GetScheduleFromServer()
        {
            try
            {
                string functionName = "GetSchedule";
                SplashForm.Log.Info(functionName + " invoked");
                var serverurl = ConfigurationSettings.AppSettings["apihost"].ToString();
                string apiURL = serverurl + "/api/videoschedule";
                string jsonSerializedData = "{\"is_priority\": \"!is_priority!\"}";
                ScheduleResponse scheduleResponseobj = new ScheduleResponse();
                jsonSerializedData = jsonSerializedData.Replace("!is_priority!", "0");
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(apiURL);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpContent contentPost = new StringContent(jsonSerializedData, Encoding.UTF8, "application/json");
                HttpResponseMessage response = client.PostAsync(apiURL, contentPost).Result;
                if (response.IsSuccessStatusCode)
                {
                    SplashForm.Log.Info("Get Schedule messge.IsSuccessStatusCode");
                    string Json = response.Content.ReadAsStringAsync().Result;
                    scheduleResponseobj = JsonConvert.DeserializeObject<ScheduleResponse>(Json.Trim());
                }
                else
                {
                    SplashForm.Log.Info("Get Schedule !messge.IsSuccessStatusCode");
                }
                response.Dispose();
                client.Dispose();
                if (scheduleResponseobj.msg.Equals("success"))
                {
                    SplashForm.Log.Info(functionName + " scheduleResponseobj.msg.Equals(success)");

                    // Uses the server's clock, not the local one, and expects a 12-hour time with
                    // an AM/PM marker; a value in any other form throws and the method returns
                    // null.
                    DateTime dt = DateTime.ParseExact(scheduleResponseobj.currentDateTime, "dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
                    foreach (Schedule sch in scheduleResponseobj.schedule)
                    {
                        string[] assetIDs = sch.asset_id.Split(',');
                        foreach (string asid in assetIDs)
                        {
                            if (asid.Equals(assetID))
                            {
                                if (dt >= sch.st_date && dt <= sch.ed_date)
                                {
                                    if (DoesDayHavePlayList(dt, sch))
                                    {
                                        todaysSchedule = sch;
                                        SaveSchedule(todaysSchedule);
                                        return todaysSchedule;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    SplashForm.Log.Info(functionName + " !scheduleResponseobj.msg.Equals(success)");
                }
            }
            catch (Exception ex)
            {
                SplashForm.Log.Error("Get Schedule " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Prefers the saved file and goes to the server only when no file exists or the saved
        /// schedule has ended. It assigns todaysSchedule itself, so callers that ignore the return
        /// value still see the result in the field.
        /// </summary>
        Schedule GetSchedule()
        {
            string schedulePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schedule.pbd");
            if (!File.Exists(schedulePath))
            {
                return GetScheduleFromServer();
            }
            else
            {
                string jsonSchedule = File.ReadAllText(schedulePath);
                Schedule savedSchedule =
                    JsonConvert.DeserializeObject<Schedule>(jsonSchedule.Trim());

                SplashForm.Log.Info("GetSchedule scheduleResponseobj.msg.Equals(success)");
                DateTime dt = DateTime.Now;
                string[] assetIDs = savedSchedule.asset_id.Split(',');
                foreach (string asid in assetIDs)
                {
                    if (asid.Equals(assetID))
                    {
                        // Within the date range and on an enabled weekday, the saved copy is used
                        // without asking the server.
                        if (dt >= savedSchedule.st_date && dt <= savedSchedule.ed_date)
                        {
                            if (DoesDayHavePlayList(dt, savedSchedule))
                            {
                                todaysSchedule = savedSchedule;
                                return todaysSchedule;
                            }
                        }
                        else if (dt >= savedSchedule.st_date && dt >= savedSchedule.ed_date)
                        {
                            return GetScheduleFromServer();
                        }

                    }
                }
            }

            return todaysSchedule;
        }
        /// <summary>
        /// Player media names lack the extension, so ".mp4" is stripped before comparing; e.g.
        /// "intro.mp4" is matched against a playlist item named "intro".
        /// </summary>
        bool DoesMediaExistInList(IWMPPlaylist list, string videoName)
        {
            for (int i = 0; i < list.count; i++)
            {
                if (list[i].name.Equals(videoName.Replace(".mp4", "")))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends "A" + asset + "-" + session, e.g. asset "42" and session "s1" give "A42-s1"; if
        /// sending throws, it asks the TCP client to start again.
        /// </summary>
        private void Pingserver()
        {
            try
            {
                tcpClientApp.Send("A" + assetID + "-" + sessionID);
            }
            catch (Exception ex)
            {
                tcpClientApp.StartServer();
            }
        }


        /// <summary>
        /// The timer is stopped on entry and restarted in finally, so ticks never overlap and the
        /// timer still restarts after the early return or an exception.
        /// </summary>
        private void videoScheuldeTimer_Tick(object sender, EventArgs e)
        {
            videoScheuldeTimer.Stop();
            videoScheuldeTimer.Interval = 3000;
            string functionName = "videoScheuldeTimer_Tick";
            SplashForm.Log.Info(functionName + " invoked");
            try
            {

                if (NewSchedule)
                {
                    SplashForm.Log.Info("NewSchedule == true");
                    // While NewSchedule stays true, each 3-second tick clears the playlist and
                    // rebuilds it until playback has started.
                    axWindowsMediaPlayer_Torritix.currentPlaylist.clear();
                    if (todaysSchedule == null)
                    {
                        SplashForm.Log.Info(functionName + " todaysSchedule==null");
                        // Return value ignored: GetSchedule fills todaysSchedule itself, and the
                        // check below stops this tick if nothing was found.
                        GetSchedule();
                        if (todaysSchedule == null)
                            return;
                    }

                    IWMPPlaylist videoPlayList = axWindowsMediaPlayer_Torritix.currentPlaylist;

                    foreach (string v in todaysSchedule.Videos)
                    {
                        string mediaFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Videos", v);
                        SplashForm.Log.Info("mediaFilePath " + mediaFilePath);
                        // Only videos already downloaded under their final name are added; the
                        // download worker writes to a "-" suffixed name first, so files still in
                        // progress are skipped.
                        if (File.Exists(mediaFilePath))
                        {
                            SplashForm.Log.Info("FileExists " + mediaFilePath);
                            if (!DoesMediaExistInList(videoPlayList, v))
                            {
                                SplashForm.Log.Info("!DoesMediaExistInList");
                                IWMPMedia m = axWindowsMediaPlayer_Torritix.newMedia(mediaFilePath);
                                axWindowsMediaPlayer_Torritix.currentPlaylist.appendItem(m);
                            }
                            else
                            {
                                SplashForm.Log.Info("DoesMediaExistInList");
                            }
                        }
                        videoPlayList = axWindowsMediaPlayer_Torritix.currentPlaylist;

                        // This check is inside the loop, so playback starts as soon as the first
                        // available video is appended, and later videos are appended to the
                        // running list.
                        if (!startedPlay && videoPlayList.count > 0)
                        {
                            SplashForm.Log.Info("Going to start the media player");

                            axWindowsMediaPlayer_Torritix.Show();
                            axWindowsMediaPlayer_Torritix.settings.autoStart = true;
                            axWindowsMediaPlayer_Torritix.settings.setMode("loop", true);
                            axWindowsMediaPlayer_Torritix.Ctlcontrols.play();
                            startedPlay = true;
                            NewSchedule = false;
                        }
                        else
                        {
                            SplashForm.Log.Info("Not ready to start the media player, startedPlay:" + startedPlay + " videoPlayList.count" + videoPlayList.count);
                        }
                    }

                    if (axWindowsMediaPlayer_Torritix.playState == WMPLib.WMPPlayState.wmppsReady)
                    {
                        SplashForm.Log.Info("Video Not Playing when NewSchedule == true");
                    }
                }
                else
                {
                    SplashForm.Log.Info("NewSchedule == false");
                    // When the player is idle (Ready), it either rebuilds an empty playlist from
                    // the schedule or plays the existing list again.
                    if (axWindowsMediaPlayer_Torritix.playState == WMPLib.WMPPlayState.wmppsReady)
                        {
                        SplashForm.Log.Info("Video Not Playing");
                        if (axWindowsMediaPlayer_Torritix.currentPlaylist.count == 0)
                        {
                            SplashForm.Log.Info("videoPlayList.count 0");
                            if (todaysSchedule == null)
                            {
                                SplashForm.Log.Info(functionName + " todaysSchedule==null");
                                GetSchedule();
                            }

                            IWMPPlaylist videoPlayList = axWindowsMediaPlayer_Torritix.currentPlaylist;

                            foreach (string v in todaysSchedule.Videos)
                            {
                                string mediaFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Videos", v);
                                SplashForm.Log.Info("mediaFilePath " + mediaFilePath);
                                if (File.Exists(mediaFilePath))
                                {
                                    SplashForm.Log.Info("FileExists " + mediaFilePath);
                                    if (!DoesMediaExistInList(videoPlayList, v))
                                    {
                                        SplashForm.Log.Info("!DoesMediaExistInList");
                                        IWMPMedia m = axWindowsMediaPlayer_Torritix.newMedia(mediaFilePath);
                                        axWindowsMediaPlayer_Torritix.currentPlaylist.appendItem(m);
                                    }
                                    else
                                    {
                                        SplashForm.Log.Info("DoesMediaExistInList");
                                    }
                                }
                                videoPlayList = axWindowsMediaPlayer_Torritix.currentPlaylist;

                                if (!startedPlay && videoPlayList.count > 0)
                                {
                                    SplashForm.Log.Info("Going to start the media player");

                                    axWindowsMediaPlayer_Torritix.settings.autoStart = true;
                                    axWindowsMediaPlayer_Torritix.settings.setMode("loop", true);
                                    axWindowsMediaPlayer_Torritix.Ctlcontrols.play();
                                    startedPlay = true;
                                    NewSchedule = false;
                                }
                                else
                                {
                                    SplashForm.Log.Info("Not ready to start the media player, startedPlay:" + startedPlay + " videoPlayList.count" + videoPlayList.count);
                                }
                            }
                        }
                        else
                        {
                            SplashForm.Log.Info("Going to start the media player");

                            axWindowsMediaPlayer_Torritix.settings.autoStart = true;
                            axWindowsMediaPlayer_Torritix.settings.setMode("loop", true);
                            axWindowsMediaPlayer_Torritix.Ctlcontrols.play();
                        }

                    }

                    if (axWindowsMediaPlayer_Torritix.currentPlaylist.count == 0)
                    {
                        SplashForm.Log.Info(functionName + " videoPlayList.count :- " + "0");
                    }
                }



            }
            catch (Exception ex)
            {
                SplashForm.Log.Error(functionName + " " + ex.Message);
            }
            finally
            {
                videoScheuldeTimer.Start();
            }


        }


        /// <summary>
        /// Starts a download pass only when the previous one has finished, so at most one pass runs
        /// at a time, spaced about 2 seconds apart.
        /// </summary>
        private void timerDownloadMedia_Tick(object sender, EventArgs e)
        {
            timerDownloadMedia.Stop();
            try
            {
                if (!backgroundWorker_FileDownload.IsBusy)
                {
                    backgroundWorker_FileDownload.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                SplashForm.Log.Error("timerDownloadMedia_Tick " + ex.Message);
            }
            timerDownloadMedia.Start();
        }

        /// <summary>
        /// Downloads to a temporary "-" suffixed path, then copies to the real name, e.g.
        /// "Videos/a.mp4-" to "Videos/a.mp4". The copy only changes the name for ".mp4" files, and
        /// it is what makes the video visible to the playlist code.
        /// </summary>
        private void DownloadFileAndRename(string localFilePath, string ftpFilePath)
        {
            try
            {
                ftp.download(ftpFilePath, localFilePath);
                File.Copy(localFilePath, localFilePath.Replace(".mp4-", ".mp4"));
            }
            catch (Exception ex)
            {
                SplashForm.Log.Error("DownloadFileAndRename Ftp " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on a worker thread: for each scheduled video it downloads the file if missing,
        /// then, once playback has started, adds it to the live playlist if absent.
        /// </summary>
        private void backgroundWorker_FileDownload_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string ftpurl = ConfigurationSettings.AppSettings["ftpurl"].ToString();
                string videofolder = ConfigurationSettings.AppSettings["videofolder"].ToString();
                if (todaysSchedule != null)
                {
                    foreach (string v in todaysSchedule.Videos)
                    {
                        string localFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Videos", v);
                        if (!File.Exists(localFilePath))
                        {
                        
                            localFilePath = localFilePath + "-";
                            string ftpFilePath = videofolder + "/" + v;
                            if (!File.Exists(localFilePath.Replace(".mp4-", ".mp4")))
                            {
                                DownloadFileAndRename(localFilePath, ftpFilePath);
                            }

                            if (startedPlay)
                            {
                                // Player access goes through Invoke because WinForms and ActiveX
                                // controls must be used on the thread that created them.
                                Invoke((MethodInvoker)delegate
                                {
                                    string mediaFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Videos", v);
                                    IWMPPlaylist videoPlayList = axWindowsMediaPlayer_Torritix.currentPlaylist;
                                    if (!DoesMediaExistInList(videoPlayList, v))
                                    {
                                        SplashForm.Log.Info("!DoesMediaExistInList");
                                        IWMPMedia m = axWindowsMediaPlayer_Torritix.newMedia(mediaFilePath);
                                        axWindowsMediaPlayer_Torritix.currentPlaylist.appendItem(m);
                                        SplashForm.Log.Info("videoPlayList.count :- " + axWindowsMediaPlayer_Torritix.currentPlaylist.count.ToString());
                                    }
                                });
                            }
                        }
                        else
                        {
                            // Already-present files are also offered to the live playlist, which
                            // covers videos downloaded before playback began.
                            if (startedPlay)
                            {
                                Invoke((MethodInvoker)delegate
                                {
                                    string mediaFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Videos", v);
                                    IWMPPlaylist videoPlayList = axWindowsMediaPlayer_Torritix.currentPlaylist;
                                    if (!DoesMediaExistInList(videoPlayList, v))
                                    {
                                        SplashForm.Log.Info("!DoesMediaExistInList");
                                        IWMPMedia m = axWindowsMediaPlayer_Torritix.newMedia(mediaFilePath);
                                        axWindowsMediaPlayer_Torritix.currentPlaylist.appendItem(m);
                                        SplashForm.Log.Info("videoPlayList.count :- " + axWindowsMediaPlayer_Torritix.currentPlaylist.count.ToString());
                                    }
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SplashForm.Log.Error("backgroundWorker_FileDownload_DoWork " + ex.Message);
            }

        }

        /// <summary>
        /// Closing is refused when Alt+F4 was flagged or the user closed the window. In every case
        /// the window is minimized and the focus timer set to 5 minutes, so it comes back.
        /// </summary>
        private void FormHome_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_altf4)
            {
                e.Cancel = true;
                _altf4 = false;
            }
            else
                e.Cancel = (e.CloseReason == CloseReason.UserClosing);

            FocusTimer.Stop();
            FocusTimer.Interval = 1000 * 60 * 5;
            this.WindowState = FormWindowState.Minimized;
            FocusTimer.Start();
        }

        /// <summary>
        /// Pings, then restarts with a fixed 10-minute interval.
        /// </summary>
        private void pingTimer_Tick(object sender, EventArgs e)
        {
            pingTimer.Stop();
            pingTimer.Interval = 1000 * 60 * 10;
            Pingserver();
            pingTimer.Start();
            SplashForm.Log.Info("pingTimer_Tick invoked");
        }

        /// <summary>
        /// Mirrors the player state into a label that is hidden by default, and logs the name of
        /// each media item as it starts playing.
        /// </summary>
        private void axWindowsMediaPlayer_Torritix_PlayStateChange(object sender, _WMPOCXEvents_PlayStateChangeEvent e)
        {
            switch (e.newState)
            {
                case (int)WMPLib.WMPPlayState.wmppsUndefined:
                    currentStateLabel.Text = "Undefined";
                    break;

                case (int)WMPLib.WMPPlayState.wmppsStopped:
                    currentStateLabel.Text = "Stopped";
                    break;

                case (int)WMPLib.WMPPlayState.wmppsPaused:
                    currentStateLabel.Text = "Paused";
                    break;

                case (int)WMPLib.WMPPlayState.wmppsPlaying:
                    currentStateLabel.Text = "Playing media " + axWindowsMediaPlayer_Torritix.currentMedia.name;
                    SplashForm.Log.Info("Media playing: " + axWindowsMediaPlayer_Torritix.currentMedia.name);
                    break;

                case (int)WMPLib.WMPPlayState.wmppsScanForward:
                    currentStateLabel.Text = "ScanForward";
                    break;

                case (int)WMPLib.WMPPlayState.wmppsScanReverse:
                    currentStateLabel.Text = "ScanReverse";
                    break;

                case (int)WMPLib.WMPPlayState.wmppsBuffering:
                    currentStateLabel.Text = "Buffering";
                    break;

                case (int)WMPLib.WMPPlayState.wmppsWaiting:
                    currentStateLabel.Text = "Waiting";
                    break;

                case (int)WMPLib.WMPPlayState.wmppsMediaEnded:
                    currentStateLabel.Text = "MediaEnded";
                    break;

                case (int)WMPLib.WMPPlayState.wmppsTransitioning:
                    currentStateLabel.Text = "Transitioning";
                    break;

                case (int)WMPLib.WMPPlayState.wmppsReady:
                    SplashForm.Log.Info("Ready State");
                    SplashForm.Log.Info("Media player count : " + axWindowsMediaPlayer_Torritix.currentPlaylist.count);
                    
                    currentStateLabel.Text = "Ready";
                    break;

                case (int)WMPLib.WMPPlayState.wmppsReconnecting:
                    currentStateLabel.Text = "Reconnecting";
                    break;

                case (int)WMPLib.WMPPlayState.wmppsLast:
                    currentStateLabel.Text = "Last";
                    break;

                default:
                    currentStateLabel.Text = "Unknown State: " + e.newState.ToString();
                    break;
            }
        }

        /// <summary>
        /// Alt+F4, Alt+Tab and Escape minimize the window for 1000 * 60 * 5 = 300000 ms, i.e. 5
        /// minutes, after which FocusTimer_Tick restores it.
        /// </summary>
        private void FormHome_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Alt && e.KeyCode == Keys.F4)
            {
                _altf4 = true;
                FocusTimer.Stop();
                FocusTimer.Interval = 1000 * 60 * 5;
                this.WindowState = FormWindowState.Minimized;
                FocusTimer.Start();
            }
            else if (e.Alt && e.KeyCode == Keys.Tab)
            {

                FocusTimer.Stop();
                FocusTimer.Interval = 1000 * 60 * 5;
                this.WindowState = FormWindowState.Minimized;
                FocusTimer.Start();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                FocusTimer.Stop();
                FocusTimer.Interval = 1000 * 60 * 5;
                this.WindowState = FormWindowState.Minimized;
                FocusTimer.Start();
            }
            
        }

        /// <summary>
        /// The player control takes keys itself, so the same minimize-for-5-minutes handling is
        /// repeated here. Alt+F4 only sets the flag so FormClosing cancels the close.
        /// </summary>
        private void axWindowsMediaPlayer_Torritix_KeyDownEvent(object sender, AxWMPLib._WMPOCXEvents_KeyDownEvent e)
        {
            if (e.nKeyCode == (int)Keys.LWin)
            {
                FocusTimer.Stop();
                FocusTimer.Interval = 1000 * 60 * 5;
                this.WindowState = FormWindowState.Minimized;
                FocusTimer.Start();
            }
            else if (e.nKeyCode ==(int)Keys.F4 && ModifierKeys==Keys.Alt)
            {
                _altf4 = true;
            }
            else if(e.nKeyCode == (int)Keys.Escape)
            {
                FocusTimer.Stop();
                FocusTimer.Interval = 1000 * 60 * 5;
                this.WindowState = FormWindowState.Minimized;
                FocusTimer.Start();
            }
        }

        /// <summary>
        /// Restores the window to maximized and in front every 5 minutes. This undoes any earlier
        /// minimize, and it also runs when nothing was minimized.
        /// </summary>
        private void FocusTimer_Tick(object sender, EventArgs e)
        {
            FocusTimer.Stop();
            FocusTimer.Interval = 1000 * 60 * 5;
            this.WindowState = FormWindowState.Maximized;
            this.BringToFront();
            SplashForm.Log.Info("FocusTimer_Tick invoked");
            this.Focus();
            FocusTimer.Start();
        }

        /// <summary>
        /// The character code 18 triggers the same 5-minute minimize as the other key handlers.
        /// </summary>
        private void axWindowsMediaPlayer_Torritix_KeyPressEvent(object sender, AxWMPLib._WMPOCXEvents_KeyPressEvent e)
        {
            if (e.nKeyAscii==18)
            {
                FocusTimer.Stop();
                FocusTimer.Interval = 1000 * 60 * 5;
                this.WindowState = FormWindowState.Minimized;
                FocusTimer.Start();
            }
        }

        #region Designer
        /// <summary>
        /// Owns the four timers so disposing the form disposes them too.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private AxWMPLib.AxWindowsMediaPlayer axWindowsMediaPlayer_Torritix;
        private System.Windows.Forms.Timer videoScheuldeTimer;
        private System.Windows.Forms.Timer pingTimer;
        private System.Windows.Forms.Timer timerDownloadMedia;
        private System.ComponentModel.BackgroundWorker backgroundWorker_FileDownload;
        private System.Windows.Forms.Label lblSerialNumber;
        private System.Windows.Forms.Label currentStateLabel;
        /// <summary>
        /// Drives FocusTimer_Tick; its interval is set at load and reset to 5 minutes by each key
        /// handler.
        /// </summary>
        private System.Windows.Forms.Timer FocusTimer;
        /// <summary>
        /// Fills the form behind the player. It is added to Controls last, so it sits at the back
        /// and shows only while the player is hidden.
        /// </summary>
        private System.Windows.Forms.PictureBox pictureBox1;

        /// <summary>
        /// Disposes the container and the timers it owns before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires event handlers and layout. The form has no border and starts maximized, and the
        /// player and picture box both dock to fill it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormHome));
            this.axWindowsMediaPlayer_Torritix = new AxWMPLib.AxWindowsMediaPlayer();
            this.videoScheuldeTimer = new System.Windows.Forms.Timer(this.components);
            this.pingTimer = new System.Windows.Forms.Timer(this.components);
            this.timerDownloadMedia = new System.Windows.Forms.Timer(this.components);
            this.backgroundWorker_FileDownload = new System.ComponentModel.BackgroundWorker();
            this.lblSerialNumber = new System.Windows.Forms.Label();
            this.currentStateLabel = new System.Windows.Forms.Label();
            this.FocusTimer = new System.Windows.Forms.Timer(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.axWindowsMediaPlayer_Torritix)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // axWindowsMediaPlayer_Torritix
            // 
            this.axWindowsMediaPlayer_Torritix.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axWindowsMediaPlayer_Torritix.Enabled = true;
            this.axWindowsMediaPlayer_Torritix.Location = new System.Drawing.Point(0, 0);
            this.axWindowsMediaPlayer_Torritix.Margin = new System.Windows.Forms.Padding(0);
            this.axWindowsMediaPlayer_Torritix.Name = "axWindowsMediaPlayer_Torritix";
            this.axWindowsMediaPlayer_Torritix.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWindowsMediaPlayer_Torritix.OcxState")));
            this.axWindowsMediaPlayer_Torritix.Size = new System.Drawing.Size(815, 483);
            this.axWindowsMediaPlayer_Torritix.TabIndex = 0;
            this.axWindowsMediaPlayer_Torritix.PlayStateChange += new AxWMPLib._WMPOCXEvents_PlayStateChangeEventHandler(this.axWindowsMediaPlayer_Torritix_PlayStateChange);
            this.axWindowsMediaPlayer_Torritix.KeyDownEvent += new AxWMPLib._WMPOCXEvents_KeyDownEventHandler(this.axWindowsMediaPlayer_Torritix_KeyDownEvent);
            this.axWindowsMediaPlayer_Torritix.KeyPressEvent += new AxWMPLib._WMPOCXEvents_KeyPressEventHandler(this.axWindowsMediaPlayer_Torritix_KeyPressEvent);
            // 
            // videoScheuldeTimer
            // 
            this.videoScheuldeTimer.Tick += new System.EventHandler(this.videoScheuldeTimer_Tick);
            // 
            // pingTimer
            // 
            this.pingTimer.Tick += new System.EventHandler(this.pingTimer_Tick);
            // 
            // timerDownloadMedia
            // 
            this.timerDownloadMedia.Interval = 2000;
            this.timerDownloadMedia.Tick += new System.EventHandler(this.timerDownloadMedia_Tick);
            // 
            // backgroundWorker_FileDownload
            // 
            this.backgroundWorker_FileDownload.WorkerReportsProgress = true;
            this.backgroundWorker_FileDownload.WorkerSupportsCancellation = true;
            this.backgroundWorker_FileDownload.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_FileDownload_DoWork);
            // 
            // lblSerialNumber
            // 
            this.lblSerialNumber.AutoSize = true;
            this.lblSerialNumber.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.lblSerialNumber.Location = new System.Drawing.Point(12, 9);
            this.lblSerialNumber.Name = "lblSerialNumber";
            this.lblSerialNumber.Size = new System.Drawing.Size(35, 13);
            this.lblSerialNumber.TabIndex = 1;
            this.lblSerialNumber.Text = "label1";
            this.lblSerialNumber.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // currentStateLabel
            // 
            this.currentStateLabel.AutoSize = true;
            this.currentStateLabel.BackColor = System.Drawing.SystemColors.Control;
            this.currentStateLabel.Location = new System.Drawing.Point(400, 9);
            this.currentStateLabel.Name = "currentStateLabel";
            this.currentStateLabel.Size = new System.Drawing.Size(91, 13);
            this.currentStateLabel.TabIndex = 2;
            this.currentStateLabel.Text = "currentStateLabel";
            this.currentStateLabel.Visible = false;
            // 
            // FocusTimer
            // 
            this.FocusTimer.Tick += new System.EventHandler(this.FocusTimer_Tick);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.InitialImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.InitialImage")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(815, 483);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // FormHome
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(0, 124, 184);
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(815, 483);
            this.Controls.Add(this.currentStateLabel);
            this.Controls.Add(this.lblSerialNumber);
            this.Controls.Add(this.axWindowsMediaPlayer_Torritix);
            this.Controls.Add(this.pictureBox1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormHome";
            this.Text = "TORRITIX";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormHome_FormClosing);
            this.Load += new System.EventHandler(this.FormHome_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormHome_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.axWindowsMediaPlayer_Torritix)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
