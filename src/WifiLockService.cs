using Android.Content;
using Android.Net.Wifi;

namespace T_Judge;

/// <summary>
/// Keeps the tablet on its Wi-Fi network while judging with an Android Wi-Fi lock, which is taken
/// when the service is created, and reports the connected network's name.
/// </summary>
public class WifiLockService
{
	private readonly WifiManager? wifiManager = (WifiManager?)Android.App.Application.Context.GetSystemService(Context.WifiService);
	private readonly WifiManager.WifiLock? wifiLock;

	public WifiLockService()
	{
		wifiLock = wifiManager?.CreateWifiLock(WifiMode.FullHighPerf, "T_Judge");
		AcquireWifiLock();
	}

	public void AcquireWifiLock()
	{
		if (wifiLock != null && !wifiLock.IsHeld) wifiLock.Acquire();
	}

	public void ReleaseWifiLock()
	{
		if (wifiLock != null && wifiLock.IsHeld) wifiLock.Release();
	}

	/// <summary>
	/// Android puts quotes round the name; they are taken off.
	/// </summary>
	public string? GetWifiSSID()
	{
		return wifiManager?.ConnectionInfo?.SSID?.Trim('"');
	}
}
