/*
 * Checks the login screen right after launch: the URL field shows the configured server, and the
 * no-internet banner starts hidden. A blank username is rejected before any request is sent, and
 * turning the network off and on shows and hides the banner, with an alert. Each test logs out and
 * relaunches first, so no saved token leads away from the login screen.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xamarin.Forms;
using Xunit;

namespace EASYKASIR.Tests
{
    [Collection("phone")]
    public class StartTests
    {
        readonly PhoneFixture phone;

        public StartTests(PhoneFixture phone) => this.phone = phone;

        [Fact]
        public void App_opens_on_the_login_screen_with_the_configured_server_and_the_banner_hidden()
        {
            phone.LogOut();
            phone.Phone.Launch();

            var page = Assert.IsType<LoginPage>(phone.Current);
            // Control properties are read through Run, because they belong to the main thread.
            var url = phone.Run(() => page.FindByName<Entry>("txt_URL").Text);
            Assert.Equal(phone.Run(() => App.ConfigDB.Config.BaseURL), url);
            Assert.False(phone.Run(() => page.FindByName<Label>("lbl_NoInternet").IsVisible));
            Assert.Contains("<Login>", phone.Phone.Render());
        }

        [Fact]
        public void Blank_username_gives_an_alert_and_sends_no_request()
        {
            // The listener never accepts. Pending still being false at the end shows the app made
            // no connection attempt.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            phone.LogOut();
            phone.Phone.Launch();
            var mark = phone.Mark;

            phone.Do("type txt_URL http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, "type txt_Password secret", "tap Login");

            Assert.Contains("[alert] Error: Username & Password cannot be blank", phone.Since(mark));
            Assert.False(listener.Pending());
            listener.Stop();
        }

        [Fact]
        public void Going_offline_shows_the_banner_and_an_alert_and_coming_back_hides_it()
        {
            phone.LogOut();
            phone.Phone.Launch();
            // The label is fetched once before the toggles, so both waits watch the same control.
            var banner = phone.Run(() => phone.Current.FindByName<Label>("lbl_NoInternet"));
            var mark = phone.Mark;

            phone.Do("network off");
            // The banner changes after the connectivity change, not at once, so its visibility is
            // polled for up to five seconds.
            phone.WaitFor(() => banner.IsVisible, 5);
            Assert.Contains("Unable to connect to server", phone.Phone.Render());
            Assert.Contains("[alert] Connection: Device Lost connection", phone.Since(mark));

            phone.Do("network on");
            phone.WaitFor(() => !banner.IsVisible, 5);
        }
    }
}
