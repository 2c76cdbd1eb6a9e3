/*
 * Checks model and converter rules without the phone or the server, so the class joins no
 * collection and shares no state. It covers how Config normalizes BaseURL and derives
 * PostLoginURL, User.Validate's need for both fields, and the formatting done by the converters.
 */
using EASYKASIR.Models;
using EASYKASIR.Views.Converters;
using Xunit;

namespace EASYKASIR.Tests
{
    /// <summary>
    /// Rules that run without Xamarin.Forms on a device.
    /// </summary>
    public class RuleTests
    {
        [Theory]
        [InlineData("127.0.0.1:5080/public", "http://127.0.0.1:5080/public/")]
        [InlineData("https://shop.example/public/", "https://shop.example/public/")]
        public void BaseURL_gets_a_scheme_and_a_trailing_slash(string typed, string expected)
        {
            var config = new Config();
            config.BaseURL = typed;
            Assert.Equal(expected, config.BaseURL);
            // PostLoginURL is the normalized BaseURL plus "api_key/login".
            Assert.Equal(expected + "api_key/login", config.PostLoginURL);
        }

        [Fact]
        public void BaseURL_ignores_an_empty_value_and_falls_back_to_the_built_in_address()
        {
            var config = new Config();
            config.BaseURL = "";
            Assert.Equal("http://10.10.10.10/public/", config.BaseURL);
            config.BaseURL = "shop:8080";
            config.BaseURL = "";
            Assert.Equal("http://shop:8080/", config.BaseURL);
        }

        [Theory]
        [InlineData("kasir1", "secret", true)]
        [InlineData("", "secret", false)]
        [InlineData("kasir1", null, false)]
        public void User_needs_both_username_and_password(string username, string password, bool valid)
        {
            // An empty username or a null password makes Validate return false.
            Assert.Equal(valid, new User(1, username, password).Validate());
        }

        [Fact]
        public void Converters_print_amounts_and_quantities()
        {
            // Amounts get "Rp " and thousands separators, so 12500 becomes "Rp 12,500". Quantities
            // drop trailing zeros, so 10.000 becomes "10" and 2.5 stays "2.5".
            Assert.Equal("Rp 12,500", new DecimalToFormatConverter().Convert(12500m, typeof(string), null, null));
            Assert.Equal("10", new QuantityConverter().Convert(10.000m, typeof(string), null, null));
            Assert.Equal("2.5", new QuantityConverter().Convert(2.5m, typeof(string), null, null));
            var sender = new object();
            // SenderConverter returns the very instance it was given.
            Assert.Same(sender, new SenderConverter().Convert(sender, typeof(object), null, null));
        }
    }
}
