/*
 * Lets an operator register this machine with a user name and password after registration without
 * credentials has failed. The serial number and model name come from the caller and are sent with
 * the typed credentials through SplashForm.Register. On success, a new TCP client form and the
 * returned asset and session IDs are passed to a new FormHome, which is shown. Otherwise the
 * server's result text appears in the message label.
 */
using System;
using System.Windows.Forms;

namespace DrataLin
{
    public class LoginForm : Form
    {
        string serialNumber;
        string modelName;

        public LoginForm(string serial_Number, string model_Name)
        {
            InitializeComponent();
            serialNumber = serial_Number;
            modelName = model_Name;
        }

        /// <summary>
        /// The user name is trimmed both for the empty check and for the request, but the password
        /// is sent exactly as typed. This handler neither hides nor closes its own form; it passes
        /// itself to FormHome instead.
        /// </summary>
        private void btnLogin_Click(object sender, EventArgs e)
        {
            string functionName = "btnLogin_Click";
            SplashForm.Log.Info(functionName + " invoked");
            if (txtUserName.Text.Trim() == "" || txtPassword.Text == "")
            {
                lblMessage.Text = "Enter the user name and the password";
                return;
            }
            RegisterResponse registerResponse = SplashForm.Register(serialNumber, modelName, txtUserName.Text.Trim(), txtPassword.Text);
            // Only the exact string "success" counts. Any other result, including an exception
            // message that Register turned into a result, is shown to the user.
            if (registerResponse.result == "success")
            {
                TCPClientApp.Form1 tcpClient = new TCPClientApp.Form1();
                // FormHome is called here with the TCP client before the two IDs, an argument
                // order unlike the one SplashForm uses.
                new FormHome(this, tcpClient, registerResponse.assetID, registerResponse.sessionID, serialNumber, modelName).Show();
            }
            else
            {
                SplashForm.Log.Info(functionName + " not registered: " + registerResponse.result);
                lblMessage.Text = registerResponse.result;
            }
        }

        #region Designer
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Button btnLogin;
        private System.Windows.Forms.Label lblMessage;

        private void InitializeComponent()
        {
            this.lblUserName = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnLogin = new System.Windows.Forms.Button();
            this.lblMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblUserName
            // 
            this.lblUserName.Location = new System.Drawing.Point(20, 23);
            this.lblUserName.Size = new System.Drawing.Size(90, 20);
            this.lblUserName.Text = "User name";
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(20, 58);
            this.lblPassword.Size = new System.Drawing.Size(90, 20);
            this.lblPassword.Text = "Password";
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(115, 20);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(200, 20);
            this.txtUserName.TabIndex = 0;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(115, 55);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(200, 20);
            this.txtPassword.TabIndex = 1;
            // 
            // btnLogin
            // 
            this.btnLogin.Location = new System.Drawing.Point(115, 90);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(100, 25);
            this.btnLogin.TabIndex = 2;
            this.btnLogin.Text = "Login";
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(20, 125);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(295, 40);
            // 
            // LoginForm
            // 
            this.AcceptButton = this.btnLogin;
            this.ClientSize = new System.Drawing.Size(340, 175);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.lblMessage);
            this.Name = "LoginForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TORRITIX Login";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
