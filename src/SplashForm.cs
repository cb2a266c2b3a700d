/*
 * Shows a borderless splash window and, once it is shown, tries to register this machine with the
 * server. It uses the machine name as the serial number and the OS version string as the model
 * name. Register posts those fields as JSON to the apihost setting plus /api/register, adding a
 * user name and password when LoginForm supplies them, and turns any outcome into a
 * RegisterResponse. On success the home screen opens with a new TCP client form; otherwise the
 * login form opens and the splash hides. Other classes log through the static Log.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Windows.Forms;

namespace DrataLin
{
    public class SplashForm : Form
    {
        public static ILog Log = LogManager.GetLogger(typeof(SplashForm));
        string serialNumber = Environment.MachineName;
        string modelName = Environment.OSVersion.VersionString;

        public SplashForm()
        {
            InitializeComponent();
        }

        // Registers the machine with the server; a login's user name and password go along when given.
        public static RegisterResponse Register(string serialNumber, string modelName, string userName, string password)
        {
            string functionName = "Register";
            // Every failure, including a missing apihost key or a body that is not JSON, is
            // caught. It is returned as a RegisterResponse whose result is the innermost
            // exception's message, so callers only need to compare result with "success".
            try
            {
                Log.Info(functionName + " invoked");
                var serverurl = ConfigurationSettings.AppSettings["apihost"].ToString();
                string apiURL = serverurl + "/api/register";
                Dictionary<string, string> registerRequest = new Dictionary<string, string>();
                registerRequest["serial_number"] = serialNumber;
                registerRequest["model_name"] = modelName;
                // Only a null user name leaves the credentials out: the splash passes null, while
                // LoginForm passes its text, which it has already checked is not empty.
                if (userName != null)
                {
                    registerRequest["username"] = userName;
                    registerRequest["password"] = password;
                }
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(apiURL);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpContent contentPost = new StringContent(JsonConvert.SerializeObject(registerRequest), Encoding.UTF8, "application/json");
                // This blocks on Result, and since Shown runs on the UI thread, the splash window
                // stays unresponsive until the server answers or HttpClient's timeout expires.
                HttpResponseMessage response = client.PostAsync(apiURL, contentPost).Result;
                string Json = response.Content.ReadAsStringAsync().Result;
                RegisterResponse registerResponse = JsonConvert.DeserializeObject<RegisterResponse>(Json.Trim());
                // The status code is not checked, so an error body that parses is returned as is.
                // An empty body deserializes to null, and then the HTTP reason phrase, such as
                // "Not Found", becomes the result.
                return registerResponse ?? new RegisterResponse { result = response.ReasonPhrase };
            }
            catch (Exception ex)
            {
                Log.Error(functionName + " " + ex.GetBaseException().Message);
                return new RegisterResponse { result = ex.GetBaseException().Message };
            }
        }

        private void SplashForm_Shown(object sender, EventArgs e)
        {
            string functionName = "SplashForm_Shown";
            Log.Info(functionName + " invoked");
            // Null credentials ask the server to recognise the machine from its serial number
            // alone.
            RegisterResponse registerResponse = Register(serialNumber, modelName, null, null);
            if (registerResponse.result == "success")
            {
                TCPClientApp.Form1 tcpClient = new TCPClientApp.Form1();
                new FormHome(this, registerResponse.assetID, registerResponse.sessionID, tcpClient, serialNumber, modelName).Show();
            }
            else
            {
                Log.Info(functionName + " not registered: " + registerResponse.result);
                new LoginForm(serialNumber, modelName).Show();
                // The form hides rather than closes because it is the form given to
                // Application.Run, and closing it would end the message loop and the program.
                Hide();
            }
        }

        #region Designer
        private System.Windows.Forms.Label lblTitle;

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F);
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Text = "TORRITIX";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // SplashForm
            // 
            this.BackColor = System.Drawing.Color.FromArgb(0, 124, 184);
            this.ClientSize = new System.Drawing.Size(400, 200);
            this.Controls.Add(this.lblTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TORRITIX";
            this.Shown += new System.EventHandler(this.SplashForm_Shown);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
