/*
 * Runs the start-up path from the splash form against the server and checks which form appears:
 * the home screen for a machine the server knows, the login form otherwise. It then checks how the
 * login form handles empty, refused and accepted credentials.
 */
using DrataLin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class RegisterTests : PlayerTest
    {
        [Fact]
        public void KnownMachineOpensHomeScreenWithItsAssetID()
        {
            // Keyed by this computer's name, so the server recognises the machine and gives it
            // asset 2001.
            WriteData(new Dictionary<string, string> { { Environment.MachineName, "2001" } }, "1.0.0.0");
            StartServer();
            new SplashForm().Show();
            FormHome home = OpenForm<FormHome>();
            Assert.NotNull(home);
            // The label is expected to show the asset ID, not a serial number.
            Assert.Equal("2001", Field<Label>(home, "lblSerialNumber").Text);
        }

        LoginForm UnknownMachineReachesLogin()
        {
            // With no machines in the data, the splash form is expected to open the login form.
            WriteData();
            StartServer();
            new SplashForm().Show();
            LoginForm login = OpenForm<LoginForm>();
            Assert.NotNull(login);
            return login;
        }

        static void Login(LoginForm login, string userName, string password)
        {
            Field<TextBox>(login, "txtUserName").Text = userName;
            Field<TextBox>(login, "txtPassword").Text = password;
            Field<Button>(login, "btnLogin").PerformClick();
        }

        [Fact]
        public void OperatorLoginRegistersUnknownMachine()
        {
            LoginForm login = UnknownMachineReachesLogin();
            // These match the operator credentials that WriteData puts in the server's data.
            Login(login, "op", "pw");
            FormHome home = OpenForm<FormHome>();
            Assert.NotNull(home);
            // 1001 is the asset ID the server is expected to assign to a newly registered machine.
            Assert.Equal("1001", Field<Label>(home, "lblSerialNumber").Text);
        }

        [Fact]
        public void EmptyOrRefusedLoginStaysOnLoginForm()
        {
            LoginForm login = UnknownMachineReachesLogin();
            // The empty password must be rejected while no server is running.
            StopServer();
            Login(login, "op", "");
            Assert.Equal("Enter the user name and the password", Field<Label>(login, "lblMessage").Text);

            // A wrong password reaches the running server and is expected to be refused there.
            StartServer();
            Login(login, "op", "wrong");
            Assert.Equal("Invalid user name or password", Field<Label>(login, "lblMessage").Text);
            Assert.Empty(Application.OpenForms.OfType<FormHome>());
        }
    }
}
