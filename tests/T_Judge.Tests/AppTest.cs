using System.Net.Sockets;
using System.Text;
using Npgsql;
using T_Judge.Host;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace T_Judge.Tests;

/// <summary>
/// The app, started once for the run as the stand-in host starts it (one UDP port), against the
/// competition database that tests/run.sh makes; each test starts from a fresh database, the
/// default settings and no gymnast, on the main page.
/// </summary>
public abstract class AppTest
{
	protected const string Connection = "Host=127.0.0.1;Username=tjudge;Password=tjudge;Database=tjudge_test";
	protected const string Competition = "Spring Open at Town Hall on 14/12/2026";
	protected static readonly App App;
	protected static readonly string StartScreen;
	private static readonly LogWriter log = new();

	static AppTest()
	{
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("t_judge").FullName);
		Environment.SetEnvironmentVariable("T_JUDGE_SSID", "JudgesNet");
		Console.SetOut(log);
		App = StandInHost.Start();
		StartScreen = StandInHost.Run("show");
	}

	protected AppTest()
	{
		if (!Screen().StartsWith("== MainPage"))
		{
			Run("back");
			WaitFor(() => Screen().StartsWith("== MainPage"), "the main page");
		}
		Sql("DROP SCHEMA public CASCADE; CREATE SCHEMA public;" + File.ReadAllText("schema.sql") + """
			INSERT INTO Competition VALUES ('Spring Open', 'Town Hall', '14/12/2026');
			INSERT INTO TSVersion VALUES ('80.03.05');
			INSERT INTO Settings VALUES ('DMTOneSkill', 9);
			INSERT INTO Classes VALUES (1, 'Novice', 'TRI', '86'), (2, 'Juniors', 'DMT', '22x'), (3, 'Seniors', 'TUM', '97');
			INSERT INTO Entrants VALUES (11, 'Ann Smith', 'Hill Club', 'G1', 'F', 'U13', 1, 'A1'),
				(12, 'Bo Lee', 'Dale Club', 'G2', 'M', 'U15', 2, 'B2'), (13, 'Cy Ward', 'Vale Club', 'G3', 'M', 'U17', 3, 'C3');
			INSERT INTO Panels (Panel) VALUES (1), (2);
			INSERT INTO PanelStatus (Panel, Entrant, Round) VALUES (1, 11, 1);
			""");
		OnUi(() =>
		{
			Settings settings = App.settings;
			(settings.DBServer, settings.DBName, settings.DBUser, settings.DBPass) = ("127.0.0.1", "tjudge_test", "tjudge", "tjudge");
			(settings.Panel, settings.JudgeNumber, settings.PassNumber, settings.MyIPAddr) = (1, 1, 0, "192.168.1.?");
			return App.data.GetCompInfoAsync(CancellationToken.None);
		}).Wait();
		OnUi(() =>
		{
			App.data.ResetCompetition();
			App.scores.ClearEntrant();
			(App.scores.NumSkills, App.scores.DMTOneSkill) = (10, 8);
			MainPage page = (MainPage)((NavigationPage)App.Windows[0].Page!).CurrentPage;
			page.ShowNextEntrant();
			page.ShowCompInfo();
			return 0;
		});
		log.Take();
	}

	protected static string Run(string command) => StandInHost.Run(command);

	protected static string Screen() => Run("show");

	protected static T OnUi<T>(Func<T> work) => StandInHost.OnUi(work).Result;

	/// <summary>
	/// The text of a named element on the screen, or null when it is not shown.
	/// </summary>
	protected static string? Shown(string name)
	{
		string? line = Screen().Split('\n').FirstOrDefault(l => l.StartsWith(name + ": "));
		return line?[(name.Length + 2)..];
	}

	protected static string Log => log.ToString();

	protected static void WaitFor(Func<bool> condition, string what)
	{
		for (int i = 0; i < 150; i++)
		{
			if (condition()) return;
			Thread.Sleep(100);
		}
		Assert.Fail("Gave up waiting for " + what + "\n" + Screen() + Log);
	}

	protected static void WaitForLog(string text) => WaitFor(() => Log.Contains(text), text);

	/// <summary>
	/// Taps Next and waits until the gymnast is shown.
	/// </summary>
	protected static void LoadGymnast(string name)
	{
		Run("tap btnNext");
		WaitFor(() => Shown("eName") == name && Shown("btnNext") == "[Refresh]", name);
	}

	/// <summary>
	/// Sends a packet to the app's listener as the manager does.
	/// </summary>
	protected static void Send(string packet)
	{
		using UdpClient udp = new();
		byte[] bytes = Encoding.ASCII.GetBytes(packet);
		udp.Send(bytes, bytes.Length, "127.0.0.1", 11001);
	}

	protected static void Sql(string sql)
	{
		using NpgsqlConnection connection = new(Connection);
		connection.Open();
		using NpgsqlCommand command = new(sql, connection);
		command.ExecuteNonQuery();
	}

	protected static string Query(string sql)
	{
		using NpgsqlConnection connection = new(Connection);
		connection.Open();
		using NpgsqlCommand command = new(sql, connection);
		return command.ExecuteScalar()?.ToString() ?? "";
	}

	/// <summary>
	/// What the app prints (toasts, alerts, the device log), kept for the tests to read.
	/// </summary>
	private sealed class LogWriter : StringWriter
	{
		public override void Write(char value) { lock (this) base.Write(value); }
		public override void Write(string? value) { lock (this) base.Write(value); }
		public override string ToString() { lock (this) return base.ToString(); }
		public void Take() { lock (this) GetStringBuilder().Clear(); }
	}
}
