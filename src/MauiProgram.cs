namespace T_Judge;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder.UseMauiApp<App>();
		// App's constructor takes the Wi-Fi lock service from here.
		builder.Services.AddSingleton<WifiLockService>();
		return builder.Build();
	}
}
