/*
 * Holds app-wide settings as mutable static fields: UI colors and sizes, the default server base,
 * endpoint paths, the currency prefix and the offline message.
 */
using Xamarin.Forms;

namespace EASYKASIR.Models
{
    class Constants
    {
        public static bool isDev = true;
        public static Color BackgroundColor = Color.White;
        public static Color MainTextColor = Color.Black;
        public static int LogoHeight = 120;
        public static Color WarningColor = Color.FromHex("#edf285");
        public static Color ErrorColor = Color.FromHex("#bd1f00");
        public static Color BackgroundHighlight = Color.FromHex("#ffffcf");
        public static string BaseURL = "http://10.10.10.10/public/";
        /// <summary>
        /// Endpoint paths are relative and have no leading slash, because Config appends them to a
        /// base URL that ends in "/".
        /// </summary>
        public static string ItemController = "api/item";
        public static string VerifyController = "api_key/verify";
        public static string SalesController = "api/sales";
        public static string LoginController = "api_key/login";
        public static string PingController = "api";
        /// <summary>
        /// Put in front of the total in PenjualanViewModel's pay-button label.
        /// </summary>
        public static string currency_sign_prefix = "Rp ";
        public static string PicController = "uploads/item_pics/";
        public static string NoInternetText = "Unable to connect to server";
    }
}
