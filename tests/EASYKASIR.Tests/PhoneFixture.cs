/*
 * Starts one phone host and one HTTP server, shared by every test in the "phone" collection. Both
 * keep their data in a new temp folder that is deleted on dispose. All phone output goes into one
 * synchronized StringWriter. Tests take Mark, its current length, before acting, and read
 * Since(mark) to see only the newer text. Run moves work onto the phone's main thread. WaitFor
 * polls a condition there, and LogIn/LogOut put the app into a known session before a test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Xamarin.Forms;
using Xunit;

namespace EASYKASIR.Tests
{
    /// <summary>
    /// One phone stand-in and one server stand-in for the whole run; the app's database and the
    /// server's data live in a folder of the tests'.
    /// </summary>
    public class PhoneFixture : IDisposable
    {
        /// <summary>
        /// A new GUID per run keeps separate runs from sharing databases or server data.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "easykasir-tests-" + Guid.NewGuid().ToString("N"));
        readonly StringWriter output = new StringWriter();
        public Phone Phone { get; }
        public WebApplication Server { get; }
        public string ServerUrl { get; }

        public PhoneFixture()
        {
            // Set before the phone starts, so the app's database ends up where DatabasePath
            // expects it: Folder/data/EASYKASIR.db3.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));
            Directory.CreateDirectory(Folder);
            // Synchronized, because the phone's threads write output while the test thread reads
            // it.
            Phone = Phone.Start(TextWriter.Synchronized(output), Path.Combine(Folder, "store"));
            // Port 0 gives the server a free port, and Urls reports the real one after Start. The
            // data file sits inside Folder, so sales change only this run's copy.
            Server = KasirServer.Server.Create(new[] { "--urls", "http://127.0.0.1:0", "--DataFile", Path.Combine(Folder, "kasir.work.json") });
            Server.Start();
            ServerUrl = Server.Urls.First() + "/public/";
        }

        public string DatabasePath => Path.Combine(Folder, "data", "EASYKASIR.db3");

        /// <summary>
        /// A character count. It stays valid because output is only ever appended.
        /// </summary>
        public int Mark => output.ToString().Length;

        public string Since(int mark) => output.ToString().Substring(mark);

        public T Run<T>(Func<T> func) => Phone.Main.Invoke(func);

        public void Run(Action action) => Phone.Main.Invoke(action);

        public void Do(params string[] lines)
        {
            foreach (var line in lines) Phone.Enter(line);
        }

        public Page Current => Run(() => Phone.Current);

        public void WaitFor(Func<bool> condition, int seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            // The condition runs on the main thread every 50 ms. Once the deadline passes, the
            // assertion fails and shows the rendered screen. Settle runs after the condition
            // holds, before the caller's assertions.
            while (!Run(condition))
            {
                Assert.True(DateTime.UtcNow < end, "timed out; screen:\n" + Phone.Render());
                Thread.Sleep(50);
            }
            Phone.Main.Settle();
        }

        /// <summary>
        /// Starts the app with no saved session and logs in through the login screen.
        /// </summary>
        public void LogIn(string username = "kasir1", string password = "kasir123")
        {
            // Logging out first stops a saved token from skipping the login screen.
            LogOut();
            Phone.Launch();
            Do("type txt_URL " + ServerUrl, "type txt_Username " + username, "type txt_Password " + password, "tap Login");
            // Dashboard appears only after the asynchronous login has finished.
            WaitFor(() => Phone.Current is Views.Menu.Dashboard);
        }

        public void LogOut() => Run(() => App.LoginControl.Logout());

        public void Dispose()
        {
            // The server stops before the folder is deleted, because its data file is inside that
            // folder.
            Server.StopAsync().Wait();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }
}
