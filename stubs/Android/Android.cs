// Stand-in for Android, not the real platform: the few Android types and members that the app
// calls, for the plain net10.0 build. What the device would show appears as a printed line.
using Android.Locations;
using Android.Net.Wifi;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags { NewTask = 0x10000000 }

	public class Intent(string action)
	{
		public string Action { get; } = action;
		public ActivityFlags Flags { get; private set; }

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}
	}

	public class Context
	{
		public const string LocationService = "location";
		public const string WifiService = "wifi";

		private readonly LocationManager locationManager = new();
		private readonly WifiManager wifiManager = new();

		public object? GetSystemService(string name)
		{
			return name switch
			{
				LocationService => locationManager,
				WifiService => wifiManager,
				_ => null
			};
		}

		public void StartActivity(Intent intent)
		{
			Console.WriteLine($"[android] opening {intent.Action} ({intent.Flags})");
		}
	}
}

namespace Android.App
{
	public class Application : Content.Context
	{
		public static Content.Context Context { get; } = new Application();
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
		public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
	}
}

namespace Android.Locations
{
	/// <summary>
	/// Location services report enabled.
	/// </summary>
	public class LocationManager
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";

		public bool IsProviderEnabled(string provider) => true;
	}
}

namespace Android.Net.Wifi
{
	public enum WifiMode { Full = 1, ScanOnly = 2, FullHighPerf = 3 }

	public class WifiInfo(string ssid)
	{
		public string SSID { get; } = ssid;
	}

	/// <summary>
	/// The network's name comes from the T_JUDGE_SSID environment variable, in quotes as Android
	/// gives it; without it, what Android says without location permission.
	/// </summary>
	public class WifiManager
	{
		public WifiInfo ConnectionInfo
		{
			get
			{
				string? ssid = Environment.GetEnvironmentVariable("T_JUDGE_SSID");
				return new WifiInfo(string.IsNullOrEmpty(ssid) ? "<unknown ssid>" : "\"" + ssid + "\"");
			}
		}

		public WifiLock CreateWifiLock(WifiMode lockType, string tag) => new(tag);

		public class WifiLock(string tag)
		{
			public bool IsHeld { get; private set; }

			public void Acquire()
			{
				IsHeld = true;
				Console.WriteLine($"[android] Wi-Fi lock {tag} acquired");
			}

			public void Release()
			{
				IsHeld = false;
				Console.WriteLine($"[android] Wi-Fi lock {tag} released");
			}
		}
	}
}

namespace Android.Widget
{
	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast
	{
		private readonly string text;

		private Toast(string text)
		{
			this.text = text;
		}

		public static Toast MakeText(Content.Context context, string text, ToastLength duration) => new(text);

		public void Show()
		{
			Console.WriteLine("[toast] " + text);
		}
	}
}
