/*
 * Holds a line-based TCP connection to the server for one asset and session, and passes each line
 * the server sends to the home screen. Start_Client connects, sends one hello line and starts a
 * background thread that reads lines. StartServer reconnects with the host, port and IDs stored by
 * the last Start_Client call. SetMainFormObject must have been called before any line arrives,
 * because the reader writes to the stored FormHome.
 */
using DrataLin;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace TCPClientApp
{
    // Keeps the connection to the server's TCP push; never shown.
    public class Form1 : Form
    {
        FormHome mainForm;
        TcpClient client;
        StreamWriter writer;
        string hostip;
        int port;
        string assetID;
        string sessionID;

        public void SetMainFormObject(FormHome obj)
        {
            mainForm = obj;
        }

        public void Start_Client(string host_ip, int host_port, string asset_ID, string session_ID)
        {
            string functionName = "Start_Client";
            hostip = host_ip;
            port = host_port;
            assetID = asset_ID;
            sessionID = session_ID;
            try
            {
                // On a reconnect the earlier client is closed first; its reader thread then fails
                // on its next read, logs the error and exits.
                if (client != null)
                    client.Close();
                client = new TcpClient();
                client.Connect(hostip, port);
                writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
                writer.NewLine = "\n";
                writer.AutoFlush = true;
                // The hello line for asset 1001 and session ab12 is "A1001-ab12" followed by a
                // single "\n", written without a byte order mark and flushed at once.
                Send("A" + assetID + "-" + sessionID);
                // The reader gets this local copy so that a later reconnect, which replaces
                // client, cannot make an old thread close the new connection.
                TcpClient connected = client;
                Thread readThread = new Thread(() => ReadLines(connected));
                readThread.IsBackground = true;
                readThread.Start();
                SplashForm.Log.Info(functionName + " connected to " + hostip + ":" + port);
            }
            catch (Exception ex)
            {
                // A failed connect is only logged; client stays set to the unconnected TcpClient,
                // so a later Send throws.
                SplashForm.Log.Error(functionName + " " + ex.Message);
            }
        }

        void ReadLines(TcpClient connected)
        {
            try
            {
                StreamReader reader = new StreamReader(connected.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Each line replaces Todays_Schedule, and the property is set from this
                    // background thread, not from the form's thread.
                    mainForm.Todays_Schedule = line;
                }
                SplashForm.Log.Info("ReadLines server closed the connection");
            }
            catch (Exception ex)
            {
                SplashForm.Log.Error("ReadLines " + ex.Message);
            }
            connected.Close();
        }

        public void Send(string message)
        {
            // Connected reflects the last I/O operation, so a peer that has dropped may only be
            // noticed on a later write.
            if (client == null || !client.Connected)
                throw new InvalidOperationException("Not connected to " + hostip + ":" + port);
            writer.WriteLine(message);
        }

        public void StartServer()
        {
            Start_Client(hostip, port, assetID, sessionID);
        }
    }
}
