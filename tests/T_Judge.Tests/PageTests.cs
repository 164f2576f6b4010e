/*
 * Opens the settings page and the score card from the menu, then checks what was stored and the
 * database row that confirming writes.
 */
namespace T_Judge.Tests;

/// <summary>
/// The settings page and the score card that the menu opens.
/// </summary>
public class PageTests : AppTest
{
	[Fact]
	public void SettingsSavedOnThePageAreKeptAndUsed()
	{
		Run("tap MenuSettings");
		Run("type DBName nosuchdb");
		Run("tap btnSave");
		// A database that cannot be reached raises an alert and leaves the settings page open.
		WaitForLog("[alert] Database connection failed");
		Assert.StartsWith("== Settings", Screen());

		Run("type DBName tjudge_test");
		Run("type Panel x");
		Run("type JudgeNumber 2");
		Run("tap btnSave");
		WaitFor(() => Shown("Message") == Competition, "the competition on the main page");
		Assert.Equal("2", Shown("eJudge"));

		// A fresh Settings reads back the stored values, and the non-number Panel entry comes back
		// as 1.
		Settings saved = new();
		saved.LoadSettings();
		Assert.Equal(("127.0.0.1", "tjudge_test", "tjudge", "tjudge"), (saved.DBServer, saved.DBName, saved.DBUser, saved.DBPass));
		Assert.Equal((1, 2), (saved.Panel, saved.JudgeNumber));
	}

	[Fact]
	public void ScoreCardShowsTheDeductionsAndConfirmsFromThere()
	{
		LoadGymnast("Ann Smith");
		Run("tap D0");
		Run("tap No3");
		Run("tap No1");
		Run("tap MenuScoreCard");

		string card = Screen();
		Assert.Contains("Gymnast: Ann Smith", card);
		// Each line shows the move's tenths and the running total, and a blank move repeats the
		// last total.
		Assert.Contains("Move 1:  3   2.7\nMove 2:  1   3.6\nMove 3:  -   3.6", card);
		Assert.DoesNotContain("Move 9", card);
		Assert.Contains("Total: Total 3.6", card);

		Run("tap btnConfirm");
		WaitForLog("[toast] The scores have been saved");
		// The first move's 3 ends up in column D1.
		Assert.Equal("3", Query("SELECT D1 FROM Scores WHERE Entrant = -11"));
	}
}
