using System.Net.NetworkInformation;
using System.Net.Sockets;
using Android.Content;
using Android.Widget;

namespace T_Judge;

public static class Utils
{
	public static int SafeStringToInt(string text, int fallback)
	{
		return int.TryParse(text, out int value) ? value : fallback;
	}

	/// <summary>
	/// A deduction in tenths as a move box shows it; a blank (negative) one shows "-".
	/// </summary>
	public static string ScoreToText(int score)
	{
		return score < 0 ? "-" : score.ToString();
	}

	public static string TotalToText(double total)
	{
		return total.ToString("0.0");
	}

	/// <summary>
	/// This device's IPv4 address on its network, or "" when it has none.
	/// </summary>
	public static string GetMyIPAddress()
	{
		foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
		{
			if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
			foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
			{
				if (address.Address.AddressFamily == AddressFamily.InterNetwork) return address.Address.ToString();
			}
		}
		return "";
	}

	public static void ShowToast(string text)
	{
		MainThread.BeginInvokeOnMainThread(() => Toast.MakeText(Android.App.Application.Context, text, ToastLength.Short)?.Show());
	}

	/// <summary>
	/// Opens Android's Wi-Fi settings so the judge can pick the network.
	/// </summary>
	public static void PromptReconnect()
	{
		Intent intent = new(Android.Provider.Settings.ActionWifiSettings);
		intent.AddFlags(ActivityFlags.NewTask);
		Android.App.Application.Context.StartActivity(intent);
	}
}
