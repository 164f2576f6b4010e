namespace T_Judge;

/// <summary>
/// The tablet's own settings: the competition server and database, this panel and judge, and the
/// display. They are kept on the device in a small file in the app's private data folder.
/// </summary>
public class Settings
{
	public string DBServer = "";
	public string DBName = "";
	public string DBUser = "";
	public string DBPass = "";
	// "192.168.1.?" is the unset pattern that MainPage.OnAppearing checks.
	public string MyIPAddr = "192.168.1.?";
	public int Panel = 1;
	public int JudgeNumber = 1;
	public int PassNumber = 0;
	public int TextScale = 100;
	public bool Initialised = false;

	/// <summary>
	/// Lets UDPListener handle one packet at a time.
	/// </summary>
	public readonly SemaphoreSlim ProcessingLock = new(1, 1);

	public Brush ScoreFGColor = new SolidColorBrush(Colors.Yellow);
	public Brush ScoreBGColor = new SolidColorBrush(Colors.White);
	public Brush ScoreERColor = new SolidColorBrush(Colors.LightPink);
	public Brush ScoreDDColor = new SolidColorBrush(Colors.LightSteelBlue);
	public Brush ButtonBGColor = new SolidColorBrush(Colors.LightGray);
	public Brush ButtonERColor = new SolidColorBrush(Colors.DarkRed);
	public Brush ConfirmBGColor = new SolidColorBrush(Colors.LightGreen);
	public Color AttentionColor = Colors.Red;
	public Color ContentColor = Colors.Black;
	public Color TextTot1Color = Colors.Blue;
	public Color TextTot2Color = Colors.DarkGreen;

	private static string SettingsFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "T_Judge", "settings.txt");

	public void SaveSettings()
	{
		string file = SettingsFile;
		Directory.CreateDirectory(Path.GetDirectoryName(file)!);
		File.WriteAllLines(file, [DBServer, DBName, DBUser, DBPass, MyIPAddr, Panel.ToString(), JudgeNumber.ToString(), PassNumber.ToString(), TextScale.ToString(), Initialised.ToString()]);
	}

	/// <summary>
	/// With no saved file the defaults stay.
	/// </summary>
	public void LoadSettings()
	{
		string file = SettingsFile;
		if (!File.Exists(file)) return;
		string[] values = File.ReadAllLines(file);
		if (values.Length < 10) return;
		DBServer = values[0];
		DBName = values[1];
		DBUser = values[2];
		DBPass = values[3];
		MyIPAddr = values[4];
		Panel = Utils.SafeStringToInt(values[5], Panel);
		JudgeNumber = Utils.SafeStringToInt(values[6], JudgeNumber);
		PassNumber = Utils.SafeStringToInt(values[7], PassNumber);
		TextScale = Utils.SafeStringToInt(values[8], TextScale);
		Initialised = values[9] == true.ToString();
	}

	/// <summary>
	/// The font size for a base size at a text scale given as a percentage.
	/// </summary>
	public double ActualTextScale(int size, int scale)
	{
		return size * scale / 100.0;
	}
}
