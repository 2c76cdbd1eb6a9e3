/*
 * Acts as the application root: it shows the login page on startup, hands out shared database,
 * REST and login controller instances through static properties, and watches network connectivity.
 * CheckInternet binds a status label and a page, then starts a single timer that polls every three
 * seconds. The timer callback moves to the main thread, where it shows the label and one alert
 * when the connection drops, and hides the label again once the connection returns. A read-once
 * error string and a debug console logger complete the shared static state.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using System.Threading;
using System.Threading.Tasks;
using EASYKASIR.Data;
using EASYKASIR.Models;

namespace EASYKASIR
{
    public partial class App : Application
    {
        static Label labelScreen;
        static bool hasInternet;
        static Page currentPage;
        static Timer timer;
        /// <summary>
        /// True while the connection alert is on screen, so that repeated polls do not stack
        /// further alerts on top of it.
        /// </summary>
        static bool noIntershow;
        static string errorMessage;
        static string warningMessage;
        static TokenDBController tokenDB;
        static UserDBController userDB;
        static ItemDBController itemDB;
        static SalesDBController salesDB;
        static ConfigDBController configDB;
        static LoginController login;
        static RestService restService;
        static bool isDebug = true;
        public App()
        {
            InitializeComponent();

            DependencyService.Register<Services.MockDataStore>();
            MainPage = new LoginPage();
        }


        public static decimal TotalOnCart
        {
            // Asks the sales controller again on every read, so the total is never cached here.
            get { return SalesDB.get_total(null); }
        }

        
        /// <summary>
        /// This getter and the others like it create their controller on first access and return
        /// that same instance afterwards.
        /// </summary>
        public static UserDBController UserDB
        {
            get
            {
                if (userDB == null)
                {
                    userDB = new UserDBController();
                }
                return userDB;
            }
        }
        public static TokenDBController TokenDB
        {
            get
            {
                if (tokenDB == null)
                {
                    tokenDB = new TokenDBController();
                }
                return tokenDB;
            }
        }

        public static ItemDBController ItemDB
        {
            get
            {
                if (itemDB == null)
                {
                    itemDB = new ItemDBController();
                }
                return itemDB;
            }
        }

        public static SalesDBController SalesDB
        {
            get
            {
                if (salesDB == null)
                {
                    salesDB = new SalesDBController();
                }
                return salesDB;
            }
        }

        public static ConfigDBController ConfigDB
        {
            get
            {
                if (configDB == null)
                {
                    configDB = new ConfigDBController();
                }
                return configDB;
            }
        }

        public static RestService RestService
        {
            get
            {
                if (restService == null)
                {
                    restService = new RestService();
                }
                return restService;
            }
        }

        public static LoginController LoginControl
        {
            get
            {
                if (login == null)
                {
                    login = new LoginController();
                }
                return login;
            }
        }
        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        /// <summary>
        /// Reading clears the stored message, so each error is reported once and a second read
        /// returns an empty string.
        /// </summary>
        public static string LastError
        {
            get
            {
                var result = errorMessage;
                errorMessage = string.Empty;
                return result;
            }
            set { errorMessage = value; }
        }

        /// <summary>
        /// Each call rebinds the label and page that the monitor updates, and resets the state to
        /// connected with the label hidden. Only the first call creates the timer, which fires
        /// after 10 ms and then every 3000 ms.
        /// </summary>
        public static void CheckInternet(Label label, Page page)
        {
            labelScreen = label;
            label.Text = Constants.NoInternetText;
            label.IsVisible = false;
            hasInternet = true;
            currentPage = page;
            if (timer == null)
            {
                TimerCallback callback = new TimerCallback((e) => CheckInternetOverTime());
                timer = new Timer(callback, null, 10, (int)TimeSpan.FromSeconds(3).TotalMilliseconds);
            }
        }

        /// <summary>
        /// Runs on a timer thread, so all UI changes are posted to the main thread. The alert
        /// appears only on the change from connected to disconnected, and only when no alert is
        /// already open. Clearing hasInternet first makes later polls during the same outage skip
        /// the alert.
        /// </summary>
        static void CheckInternetOverTime()
        {
            var network = DependencyService.Get<INetworkConnection>();
            network.CheckNetworkConnection();
            if (!network.IsConnected)
            {

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (hasInternet && !noIntershow)
                    {
                        hasInternet = false;
                        labelScreen.IsVisible = true;
						await DisplayAlertAsync();
                    }
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    hasInternet = true;
                    labelScreen.IsVisible = false;
                });
            }
        }

        /// <summary>
        /// Checks once, shows the alert unless one is already open, and returns false when offline.
        /// </summary>
        static async Task<bool> CheckIfInternet()
        {
            var network = DependencyService.Get<INetworkConnection>();
            network.CheckNetworkConnection();
            if (!network.IsConnected)
            {
                if (!noIntershow)
                    await DisplayAlertAsync();
                return false;
            }

            return true;
        }

        static bool CheckIfInternetAlert()
        {
            var network = DependencyService.Get<INetworkConnection>();
            network.CheckNetworkConnection();

            return network.IsConnected;
        }

        /// <summary>
        /// Holds the flag set until the user dismisses the alert, so other checks do not open a
        /// second one in the meantime.
        /// </summary>
        static async Task DisplayAlertAsync()
        {
            noIntershow = true;
            await currentPage.DisplayAlert("Connection", "Device Lost connection", "OK");
            noIntershow = false;
        }

        /// <summary>
        /// The caller-info attributes supply the caller's file and line. Splitting on backslashes
        /// keeps only the last path segment, so C:\src\App.xaml.cs logs as App.xaml.cs, while a
        /// path using forward slashes is printed whole.
        /// </summary>
        public static void Log(string message, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (isDebug)
            {
                var array = file.Split('\\');
                var index = array.Length - 1;
                System.Console.WriteLine("{0} ({1}): {2}", array[index], line, message);
            }
        }
    }
}
