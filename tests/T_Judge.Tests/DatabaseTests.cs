/*
 * Drives the app with taps, UDP packets and direct SQL, then checks the screen, the printed log
 * and the stored rows. Each test begins with Ann Smith waiting on panel 1, round 1. Loads and
 * saves run asynchronously, so results are awaited with WaitFor and WaitForLog.
 */
namespace T_Judge.Tests;

/// <summary>
/// Loading, saving and the manager's packets against the competition database, and the rules
/// they rest on.
/// </summary>
public class DatabaseTests : AppTest
{
	[Fact]
	public void NextLoadsTheGymnastWithSavedDeductionsAndMarksNoScore()
	{
		// Only the judge's saved row (entrant negated) is read, not another row for the gymnast.
		Sql("INSERT INTO Scores VALUES (1, 1, -11, 1, 5, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1), (1, 1, 11, 1, 4, 4, 4, 4, 4, 4, 4, 4, -1, -1, -1)");
		// The judge's row holds 5 as its first deduction, which shows in D0; the other row's 4s
		// would show if that row were read.
		LoadGymnast("Ann Smith");

		Assert.Equal("Hill Club", Shown("eClub"));
		Assert.Equal("A1", Shown("eLabel"));
		Assert.Equal("[5]", Shown("D0"));
		Assert.NotNull(Shown("D7"));
		Assert.Null(Shown("D8"));                      // the class has 8 skills in round 1
		Assert.Equal("NoScore", Query("SELECT StatusJ1 FROM PanelStatus WHERE Entrant = 11"));
		Assert.NotEqual("", Query("SELECT TStamp FROM PanelStatus WHERE Entrant = 11"));
	}

	[Fact]
	public void NextWithNoGymnastOnThePanelSaysSo()
	{
		// Without a PanelStatus row the panel has no gymnast, so the alert appears and the button
		// still reads Start.
		Sql("DELETE FROM PanelStatus");
		Run("tap btnNext");
		WaitForLog("[alert] Unable to get the next competitor: There is currently no gymnast selected for scoring on panel 1");
		Assert.Equal("[Start]", Shown("btnNext"));
	}

	[Fact]
	public void NextPacketLoadsTheGymnastAndPacketsForOthersAreIgnored()
	{
		// Each of the first two packets differs from the third in one field and is for another
		// tablet, so the log shows one load.
		Send("TScore|Next|2|0|1|11");
		Send("TScore|Next|1|3|1|11");
		Send("TScore|Next|1|0|1|11");
		WaitFor(() => Shown("eName") == "Ann Smith", "Ann Smith");
		Assert.Single(Log.Split("Getting next entrant\n").Skip(1));
		Assert.Equal("NoScore", Query("SELECT StatusJ1 FROM PanelStatus WHERE Entrant = 11"));

		// A re-send for the same gymnast and version does not load the gymnast again.
		Send("TScore|Next|1|0|1|11");
		Send("TScore|Next|2|0|1|11");
		// Five packets in all make six parts when the log is split on "Received broadcast", so
		// every packet was handled before the count.
		WaitFor(() => Log.Split("Received broadcast").Length == 6, "the packets");
		Assert.Single(Log.Split("Getting next entrant\n").Skip(1));
	}

	[Fact]
	public void RoundPassAndConcurrentFiltersPickTheGymnastAndSkills()
	{
		Sql("INSERT INTO PanelStatus (Panel, Entrant, Round, Concurrent) VALUES (1, 13, 2, 'Yes'), (1, 12, 3, 'Yes')");
		LoadGymnast("Ann Smith");                       // no pass: the panel's one non-concurrent gymnast

		// With pass 2 the concurrent round-2 row, Cy Ward's, is picked.
		OnUi(() => App.settings.PassNumber = 2);
		LoadGymnast("Cy Ward");
		Assert.Equal("2", Shown("eRound"));
		Assert.NotNull(Shown("D6"));
		Assert.Null(Shown("D7"));                      // "97": 7 skills in round 2

		OnUi(() => App.settings.PassNumber = 3);
		LoadGymnast("Bo Lee");
		Assert.Equal("DMT", Shown("eDisc"));
		Assert.NotNull(Shown("D1"));
		Assert.Null(Shown("D2"));                      // "22x": not a digit for round 3, so DMT's 2
	}

	[Fact]
	public void ConfirmReplacesTheSavedScoresAndMarksScoreOK()
	{
		// A saved row is there first, so the count of 1 shows that the confirm replaced it.
		Sql("INSERT INTO Scores VALUES (1, 1, -11, 1, 5, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1)");
		LoadGymnast("Ann Smith");
		// D0 is selected, then No2 gives it 2, which the table keeps as D1.
		Run("tap D0");
		Run("tap No2");
		Run("tap btnConfirm");
		WaitForLog("[toast] The scores have been saved");

		Assert.Equal("1", Query("SELECT COUNT(*) FROM Scores"));
		Assert.Equal("2", Query("SELECT D1 FROM Scores WHERE Entrant = -11 AND Panel = 1 AND Judge = 1 AND Round = 1"));
		Assert.Equal("ScoreOK", Query("SELECT StatusJ1 FROM PanelStatus WHERE Entrant = 11"));
		Assert.Null(Shown("btnConfirm"));
	}

	[Fact]
	public void ConfirmIsRefusedWhenApprovedOrNotAccepting()
	{
		LoadGymnast("Ann Smith");
		Run("tap D0");
		Run("tap No2");
		Sql("UPDATE PanelStatus SET Status = 'Approved'");
		Run("tap btnConfirm");
		WaitForLog("[alert] Unable to save these scores: The scores for this competitor have already been accepted.");

		// The same confirm with pass 2 fails on the pass instead, and neither attempt leaves a
		// row.
		OnUi(() => App.settings.PassNumber = 2);
		Run("tap btnConfirm");
		WaitForLog("[alert] Unable to save these scores: This panel is not currently accepting scores for pass 2");
		Assert.Equal("0", Query("SELECT COUNT(*) FROM Scores"));
	}

	[Fact]
	public void JoinPacketSetsTheServerJoinsThePanelAndShowsTheCompetition()
	{
		// DBName is cleared so that tjudge_test can only come from the packet, along with the
		// server and this tablet's address.
		OnUi(() => App.settings.DBName = "");
		Send("TScore|Join|1|0|0|127.0.0.1|tjudge_test|0|127.0.0.1");
		WaitFor(() => Shown("Message") == Competition, "the competition");

		Assert.Equal("127.0.0.1", Query("SELECT BindJ1 FROM Panels WHERE Panel = 1"));
		// 9 is the DMTOneSkill row in the Settings table, which replaces the 8 that AppTest set.
		Assert.Equal(9, App.scores.DMTOneSkill);
		Settings saved = new();
		saved.LoadSettings();
		Assert.Equal(("127.0.0.1", "tjudge_test", "127.0.0.1", true), (saved.DBServer, saved.DBName, saved.MyIPAddr, saved.Initialised));
	}

	[Fact]
	public void TestPacketFillsShowsAndSavesTheDeductions()
	{
		LoadGymnast("Ann Smith");
		Send("TScore|Test|1|1|0|11|2,2,1,1,0,0,1,0,-1,-1,3");
		WaitForLog("[toast] The scores have been saved");

		Assert.Equal("[2]", Shown("D0"));
		Assert.Equal("[3]", Shown("D10"));
		Assert.Equal("9.0", Shown("eTotal"));          // 9.3 for eight skills less 0.3 landing
		// Slot 10, the landing, is stored in column D11.
		Assert.Equal("3", Query("SELECT D11 FROM Scores WHERE Entrant = -11"));
	}

	[Fact]
	public void DatabaseErrorsAreTurnedIntoGuidance()
	{
		// Each step breaks one setting and waits for its own message: an unknown database, a wrong
		// password, then an unreachable server.
		OnUi(() => App.settings.DBName = "nosuchdb");
		Run("tap btnNext");
		WaitForLog("There is no competition database called 'nosuchdb' on the current server");

		OnUi(() => (App.settings.DBName, App.settings.DBPass) = ("tjudge_test", "wrong"));
		Run("tap btnNext");
		WaitForLog("The database username or password is wrong.");

		// Nothing listens on this loopback address.
		OnUi(() => App.settings.DBServer = "127.0.0.2");
		Run("tap btnNext");
		WaitForLog("Connection to the server (127.0.0.2) has been blocked by a firewall");
	}
}
