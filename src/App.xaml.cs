/*
 * Starts the application. It records the network address, version and landscape screen size,
 * creates the shared Scores, Settings and Data objects, starts a UDP listener over Data, and shows
 * MainPage inside a navigation page. On resume it asks the current MainPage to refresh.
 */
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;

namespace T_Judge
{
    public partial class App : Application
    {
        /// <summary>
        /// Shared state for the whole app; Data reads scores and settings back from this App when
        /// it is constructed.
        /// </summary>
        public Scores scores;
        public Settings settings;
        public Data data;
        public double screenHeight;
        public double screenWidth;
        public double pixelDensity;
        public String currentVersion = "";
        public String currentBuild = "";
        public String hostIPAddress = "";
        private UDPListener listener;
        /// <summary>
        /// Token source and task for the listener started in the constructor.
        /// </summary>
        private System.Threading.CancellationTokenSource _listenerCts;
        private Task _listenerTask;

        public App(WifiLockService wifiLockService)

        {

            InitializeComponent();

            hostIPAddress = Utils.GetMyIPAddress();
            currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            screenWidth = DeviceDisplay.MainDisplayInfo.Width;
            screenHeight = DeviceDisplay.MainDisplayInfo.Height;
            // Swaps the two dimensions so screenWidth always holds the longer side, giving
            // landscape values whatever the orientation at start-up.
            if (screenWidth < screenHeight)
            {
                var t = screenWidth;
                screenWidth = screenHeight;
                screenHeight = t;
            }
            pixelDensity = DeviceDisplay.MainDisplayInfo.Density;
            // Damps densities above 1 by 5% of the excess, so 3.0 becomes 1 + 2 × 0.95 = 2.9;
            // values of 1 or less are kept.
            if (pixelDensity > 1.0) pixelDensity = 1.0 + ((pixelDensity - 1.0) * 0.95);

            // Scores and Settings are created before Data because Data's field initialisers read
            // them from the running App.
            scores = new Scores();
            settings = new Settings();
            data = new Data();

            _listenerCts = new System.Threading.CancellationTokenSource();
            listener = new UDPListener(data);
            _listenerTask = listener.StartListenerAsync(_listenerCts.Token);

            NavigationPage page = new NavigationPage(new MainPage(wifiLockService));
            page.BackgroundColor = Colors.PeachPuff; //sets the background colour of the entire page

            MainPage = page;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Make sure this runs on the main thread
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Console.WriteLine("=======================>Resumed - attempting to call UpateCurrentSSID");
                    NavigationPage page = MainPage as NavigationPage;
                    if (page != null)
                    {
                        MainPage mp = page.CurrentPage as MainPage;
                        if (mp != null)
                        {
                            Console.WriteLine("=======================>Calling UpateCurrentSSID");
                            mp.UpdateCurrentSSID();
                        }
                    }


                }
                catch (Exception)
                {
                    Console.WriteLine("=======================>Exception trying to call UpateCurrentSSID");
                }
            });
        }

    }
}
