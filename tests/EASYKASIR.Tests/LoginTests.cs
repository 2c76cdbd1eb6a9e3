/*
 * Drives the login screen through the shared phone against the test server: a correct login, a
 * wrong password, an unreachable server, automatic login from a saved token, and a token the
 * server rejects. Each test first logs out or logs in, because the fixture and the app's state
 * carry over from earlier tests. Results are read from the rendered screen, from output written
 * after a mark, and from the app's SQLite file.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EASYKASIR.Models;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace EASYKASIR.Tests
{
    /// <summary>
    /// Tests in the "phone" collection share one PhoneFixture, and xUnit does not run them in
    /// parallel, so each one sets up its own session state.
    /// </summary>
    [Collection("phone")]
    public class LoginTests
    {
        readonly PhoneFixture phone;

        public LoginTests(PhoneFixture phone) => this.phone = phone;

        [Fact]
        public void Right_password_opens_the_main_page_and_saves_catalogue_token_and_server()
        {
            phone.LogIn();

            Assert.IsType<Views.MainPage>(phone.Run(() => Application.Current.MainPage));
            Assert.Contains("Welcome to EASY KASIR", phone.Phone.Render());
            // A separate SQLite connection to the app's file checks what the login actually
            // persisted, not what is held in memory.
            using (var db = new SQLiteConnection(phone.DatabasePath))
            {
                Assert.Equal(5, db.Table<ItemKasir>().Count());
                Assert.NotEmpty(db.Table<Token>().Single().api_key);
                // ServerUrl already has a scheme and a trailing slash, so Config stores it
                // unchanged.
                Assert.Equal(phone.ServerUrl, db.Table<Config>().Single().BaseURL);
            }
        }

        [Theory]
        [InlineData(false, "[alert] Error: Wrong password")]
        [InlineData(true, "Connection refused")]
        public void A_failed_login_shows_why_and_stays_on_the_login_screen(bool serverDown, string expected)
        {
            var url = phone.ServerUrl;
            if (serverDown)
            {
                // Binding to port 0 lets the OS pick a free port. Stopping the listener at once
                // leaves an address with nothing listening, so the login gets "Connection
                // refused".
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
            }
            phone.LogOut();
            phone.Phone.Launch();
            // Output before this point is skipped, so an alert from an earlier test can't satisfy
            // the wait.
            var mark = phone.Mark;

            phone.Do("type txt_URL " + url, "type txt_Username kasir1", "type txt_Password wrong", "tap Login");
            phone.WaitFor(() => phone.Since(mark).Contains("[alert]"));

            Assert.Contains(expected, phone.Since(mark));
            Assert.IsType<LoginPage>(phone.Current);
        }

        [Fact]
        public void A_saved_token_logs_in_at_start()
        {
            phone.LogIn();

            // Launch shows LoginPage first. The saved token then moves the app to Dashboard on its
            // own, so the test checks LoginPage immediately and only then waits.
            phone.Phone.Launch();
            Assert.IsType<LoginPage>(phone.Current);
            phone.WaitFor(() => phone.Phone.Current is Views.Menu.Dashboard);
            Assert.Equal(5, phone.Run(() => App.ItemDB.Items.Count));
        }

        [Fact]
        public void A_token_the_server_refuses_asks_for_a_new_login()
        {
            phone.LogOut();
            // The token is saved before launch, so the start-up check sends this unknown key to
            // the server.
            phone.Run(() => App.TokenDB.SaveToken(new Token { id = 1, api_key = "unknown", error_description = "" }));
            var mark = phone.Mark;

            phone.Phone.Launch();
            phone.WaitFor(() => phone.Since(mark).Contains("[alert]"));

            Assert.Contains("[alert] Error: Expired Token. Please re-login", phone.Since(mark));
            Assert.IsType<LoginPage>(phone.Current);
        }
    }
}
