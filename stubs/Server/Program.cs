// Stand-in for the signage server, which cannot be had here. It does the work of the contracts in
// shared/DESIGN.md from one data file, read afresh on each request: register (known machines, and
// new ones through the operator's login, kept in memory), the video schedule, the stub version over
// HTTP, and today's schedule pushed over TCP. It listens on 127.0.0.1 alone, on the ports that
// src/App.config names. Usage: mono Server.exe [data.json]
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SignageServer
{
    static class Program
    {
        static string dataPath;
        static readonly Dictionary<string, string> addedMachines = new Dictionary<string, string>();
        static readonly Dictionary<StreamWriter, string> clients = new Dictionary<StreamWriter, string>();

        static void Main(string[] args)
        {
            dataPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
            int httpPort = new Uri(ConfigurationManager.AppSettings["apihost"]).Port;
            int tcpPort = Convert.ToInt32(ConfigurationManager.AppSettings["Port"]);

            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
            http.Start();
            TcpListener tcp = new TcpListener(IPAddress.Loopback, tcpPort);
            tcp.Start();
            new Thread(() => { while (true) { TcpClient c = tcp.AcceptTcpClient(); new Thread(() => ServeTcp(c)) { IsBackground = true }.Start(); } }) { IsBackground = true }.Start();
            Timer pushTimer = new Timer(_ => PushAll(), null, 5000, 5000);
            Console.WriteLine("Signage stand-in server on 127.0.0.1:" + httpPort + " (HTTP) and 127.0.0.1:" + tcpPort + " (TCP), data " + dataPath);

            while (true)
                ServeHttp(http.GetContext());
        }

        static JObject ReadData()
        {
            return JObject.Parse(File.ReadAllText(dataPath));
        }

        static void ServeHttp(HttpListenerContext ctx)
        {
            JObject answer = null;
            try
            {
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string path = ctx.Request.Url.AbsolutePath;
                JObject data = ReadData();
                if (path == "/api/register" && ctx.Request.HttpMethod == "POST")
                    answer = Register(data, JObject.Parse(body));
                else if (path == "/api/videoschedule" && ctx.Request.HttpMethod == "POST")
                {
                    string priority = (string)JObject.Parse(body)["is_priority"];
                    answer = new JObject(
                        new JProperty("msg", "success"),
                        new JProperty("currentDateTime", DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss tt", CultureInfo.InvariantCulture)),
                        new JProperty("schedule", new JArray(data["schedules"].Where(s => (string)s["is_priority"] == priority))));
                }
                else if (path == "/api/get_client_stubversion")
                    answer = new JObject(new JProperty("msg", "success"), new JProperty("version_number", data["stub_version"]));
                else
                    ctx.Response.StatusCode = 404;
            }
            catch (Exception ex)
            {
                ctx.Response.StatusCode = 500;
                Console.WriteLine("HTTP " + ctx.Request.Url + ": " + ex.Message);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer == null ? "" : answer.ToString(Formatting.None));
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        static JObject Register(JObject data, JObject request)
        {
            string serialNumber = (string)request["serial_number"];
            string assetID = (string)data["machines"][serialNumber];
            lock (addedMachines)
            {
                if (assetID == null && !addedMachines.TryGetValue(serialNumber, out assetID))
                {
                    if (request["username"] == null)
                        return new JObject(new JProperty("result", "Machine " + serialNumber + " is not registered"));
                    if ((string)request["username"] != (string)data["operator"]["username"] || (string)request["password"] != (string)data["operator"]["password"])
                        return new JObject(new JProperty("result", "Invalid user name or password"));
                    assetID = (1001 + addedMachines.Count).ToString();
                    addedMachines[serialNumber] = assetID;
                }
            }
            Console.WriteLine("Registered " + serialNumber + " as asset " + assetID);
            return new JObject(new JProperty("result", "success"), new JProperty("assetID", assetID), new JProperty("sessionID", Guid.NewGuid().ToString("N")));
        }

        // The asset's schedule for today: the asset in asset_id, today within its dates and on its week days.
        static JToken TodaysSchedule(string assetID)
        {
            DateTime now = DateTime.Now;
            return ReadData()["schedules"].FirstOrDefault(s => ((string)s["asset_id"]).Split(',').Contains(assetID)
                && (DateTime)s["st_date"] <= now && now <= (DateTime)s["ed_date"]
                && (string)s["week_day"]["wk_" + now.DayOfWeek] == "1");
        }

        static void Push(StreamWriter writer, string assetID)
        {
            JToken schedule = TodaysSchedule(assetID);
            if (schedule != null)
                lock (writer)
                    writer.WriteLine(schedule.ToString(Formatting.None));
        }

        static void PushAll()
        {
            KeyValuePair<StreamWriter, string>[] connected;
            lock (clients)
                connected = clients.ToArray();
            foreach (var client in connected)
            {
                try
                {
                    Push(client.Key, client.Value);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("TCP push to asset " + client.Value + ": " + ex.Message);
                }
            }
        }

        static void ServeTcp(TcpClient c)
        {
            StreamWriter writer = new StreamWriter(c.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
            try
            {
                StreamReader reader = new StreamReader(c.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!line.StartsWith("A") || !line.Contains("-"))
                        continue;
                    string assetID = line.Substring(1, line.LastIndexOf('-') - 1);
                    lock (clients)
                        clients[writer] = assetID;
                    Push(writer, assetID);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("TCP: " + ex.Message);
            }
            lock (clients)
                clients.Remove(writer);
            c.Close();
        }
    }
}
