/*
 * Provides shared helpers that the UI tests import statically. The static constructor runs once
 * per test process. It picks a free loopback port, points the app at that port and at a fresh data
 * folder through environment variables, and launches the server with a separate data folder. It
 * then waits until the server accepts connections, and at process exit it kills the server and
 * deletes both folders. The other helpers seed users and friendships through the app's REST
 * client, start the app with or without a saved user, and poll the phone console's screen or log
 * for expected text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MitaTo;
using Newtonsoft.Json;
using PhoneStandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the server stand-in and the app's start in this test's process (one test a process,
    /// as the app keeps static state), and drives the app with the console's commands.
    /// </summary>
    public static class Harness
    {
        static Process server;
        /// <summary>
        /// A GUID in the folder name keeps every run's data apart.
        /// </summary>
        public static readonly string AppData = Path.Combine(Path.GetTempPath(), "app-test-" + Guid.NewGuid().ToString("N"));

        static Harness()
        {
            // Binding port 0 lets the system choose a free port. The port is read back and then
            // released so the server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // These variables point the app and every ChiamateREST client at the server's port and
            // at the app's data folder.
            Environment.SetEnvironmentVariable("APP_SERVER", "localhost:" + port);
            Environment.SetEnvironmentVariable("APP_DATA", AppData);
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "../../../../stubs/server/bin/Debug/net10.0/server.dll"))
            {
                RedirectStandardOutput = true
            };
            // The server keeps its files next to AppData with a "-server" suffix. The photo test
            // reads uploads from there, and cleanup deletes it.
            start.Environment["SERVER_DATA"] = AppData + "-server";
            server = Process.Start(start);
            // Waits for the server's first output line before probing the port.
            server.StandardOutput.ReadLine();
            // Retries every 50 ms. Once 30 seconds pass, the exception filter no longer matches,
            // so a SocketException escapes and the constructor fails.
            for (var end = DateTime.Now.AddSeconds(30); ; Thread.Sleep(50))
            {
                try
                {
                    new TcpClient("localhost", port).Dispose();
                    break;
                }
                catch (SocketException) when (DateTime.Now < end)
                {
                }
            }
            // Kills the server before deleting its folder, then removes both data folders if they
            // exist.
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                server.Kill();
                server.WaitForExit();
                foreach (var folder in new[] { AppData, AppData + "-server" })
                {
                    if (Directory.Exists(folder)) Directory.Delete(folder, true);
                }
            };
        }

        public static App Start() => Host.Program.Start();

        /// <summary>
        /// Each command runs in order, but only the last command's screen text is returned, so
        /// callers end with "show" to see the screen after an action.
        /// </summary>
        public static string Run(params string[] commands)
        {
            string shown = "";
            foreach (var command in commands)
            {
                shown = Phone.Run(command);
            }
            return shown;
        }

        /// <summary>Waits until the screen shows the text, and returns the screen.</summary>
        public static string Until(string text, int seconds = 15) => Until(s => s.Contains(text), text, seconds);

        /// <summary>
        /// Calls "show" every 50 ms until ready accepts the text or the seconds run out. On timeout
        /// the test fails with the last screen and the full log.
        /// </summary>
        public static string Until(Func<string, bool> ready, string what, int seconds = 15)
        {
            string shown = "";
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
            {
                shown = Phone.Run("show");
                if (ready(shown))
                {
                    return shown;
                }
            }
            Assert.Fail("the screen never showed " + what + ":\n" + shown + "\nlog:\n" + Phone.Log);
            return shown;
        }

        /// <summary>
        /// Like Until, but checks the accumulated Phone.Log text instead of the screen.
        /// </summary>
        public static void UntilLog(string text, int seconds = 15)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
            {
                if (Phone.Log.Contains(text))
                {
                    return;
                }
            }
            Assert.Fail("the log never showed " + text + ":\n" + Phone.Log);
        }

        /// <summary>A user signed up on the server through the app's own REST calls.</summary>
        public static reg_out_DM NewUser(string name)
        {
            // The email is the name plus a fixed domain and the password is fixed. Friends and
            // LoginAs rebuild both from the name alone.
            var user = new ChiamateREST().SignupAsync(new reg_in_DM { user_email = name + "@example.com", user_pass = "secret1", user_name = name, user_surname = "Test" }).Result;
            Assert.Equal(200, user.resCode);
            return user;
        }

        public static void Friends(login_out_DM from, login_out_DM to, bool accept = true)
        {
            var rest = new ChiamateREST();
            // to's email is rebuilt from the first word of its nicename, so this works only for
            // users made by NewUser, whose nicename is the name followed by "Test".
            Assert.Equal(200, rest.NewRequestFriends(new Richieste_friends_in_DM { ID = from.ID, user_activation_key = from.user_activation_key, user_email = to.user_nicename.Split(' ')[0] + "@example.com" }).Result.resCode);
            if (accept)
            {
                Accept(from, to);
            }
        }

        /// <summary>The friend request sent by from is accepted by to on the server.</summary>
        public static void Accept(login_out_DM from, login_out_DM to)
        {
            // The acceptance is posted with to's credentials and names from as the requester.
            Assert.Equal(200, new ChiamateREST().AccettaRifiutaAmicizia(new Richieste_friends_in_DM { ID = to.ID, user_activation_key = to.user_activation_key, id_user_from = from.ID, accetta = true }).Result.resCode);
        }

        /// <summary>In the device list on the screen, connects the sensor and closes the list.</summary>
        public static void ConnectSensor()
        {
            // Always connects the first listed device and waits for the Connected status before
            // closing the list.
            Until("[OtherDeviceList 0] DeviceListRow");
            Run("tap OtherDeviceList 0");
            Until("[status_label] Label: Connected");
            Run("tap x_back_btn");
        }

        /// <summary>Starts the app with the user already saved, as after an earlier login.</summary>
        public static App StartAs(login_out_DM user)
        {
            Directory.CreateDirectory(AppData);
            // Writes the user as JSON into the app's saved-login file before start, so the app
            // opens on the home page instead of the login page.
            File.WriteAllText(Path.Combine(AppData, "LocalUserData_t.json"), JsonConvert.SerializeObject(user));
            var app = Start();
            Until("page JugglesHome");
            return app;
        }

        /// <summary>Logs in from the login page shown at start.</summary>
        public static App LoginAs(string name)
        {
            var app = Start();
            Run("type usernameEntry " + name + "@example.com", "type passwordEntry secret1", "tap invia_btn");
            // Login counts as done once no modal page is left open.
            Until("modals: 0");
            return app;
        }
    }
}
