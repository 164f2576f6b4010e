/*
 * Drives the started app through taps on the main page, then tests the Scores class directly.
 * Deductions are whole tenths in a twelve-entry array where index 10 is the landing and -1 marks a
 * blank move; Recalculate turns them into running Totals, and NextDeduction picks where the cursor
 * goes next.
 */
namespace T_Judge.Tests;

/// <summary>
/// Start, Wi-Fi and entering deductions on the main page, and the scoring rules they rest on.
/// </summary>
public class MainPageTests : AppTest
{
	[Fact]
	public void StartedAppShowsMainPageWaitingWithVersionAndSsid()
	{
		Assert.Contains("Message: waiting for connection...", StartScreen);
		Assert.Contains("tsVersion: v" + typeof(App).Assembly.GetName().Version, StartScreen);
		Assert.Contains("SSID: [JudgesNet]", StartScreen);
	}

	[Fact]
	public void DeductionsFollowThePadWithRunningTotalAndClearBlanksThem()
	{
		LoadGymnast("Ann Smith");
		// Selecting D0 puts the cursor on the first move, and each pad value fills it and steps on
		// to the next one.
		Run("tap D0");
		Run("tap No3");
		Run("tap No1");

		Assert.Equal("[3]", Shown("D0"));
		Assert.Equal("[1]", Shown("D1"));
		Assert.Equal("2 moves", Shown("eMoves"));
		// Eight skills: 11 - 8 - 0.3, then + 1 - 0.1.
		Assert.Equal("3.6", Shown("eTotal"));
		Assert.Equal("[Confirm]", Shown("btnConfirm"));

		Run("tap btnClear");
		Assert.Equal("[-]", Shown("D0"));
		Assert.Equal("[-]", Shown("D1"));
		Assert.Null(Shown("btnConfirm"));
	}

	[Fact]
	public void ExtensionOnTheLandingTogglesTenOnAndOff()
	{
		LoadGymnast("Ann Smith");
		// The landing gets its own pad, which offers 10 but not 4.
		Run("tap D10");
		Assert.Equal("[10]", Shown("No10"));
		Assert.Null(Shown("No4"));
		Run("tap No3");
		Assert.Equal("[3]", Shown("D10"));
		Assert.Null(Shown("NoX"));                     // a value steps the cursor past the landing

		Run("tap D10");
		// Ext adds ten to the landing value and a second tap takes it off, so 3 becomes 13 and
		// then 3 again.
		Run("tap Ext");
		Assert.Equal("[13]", Shown("D10"));
		Run("tap Ext");
		Assert.Equal("[3]", Shown("D10"));
	}

	[Fact]
	public void RecalculateRunsTotalsForEachDiscipline()
	{
		Scores scores = new() { NumSkills = 10 };
		scores.Deductions = [3, -1, 5, 0, 0, 0, 0, 0, 0, 0, 2, 0];
		// Ten skills start at 11 - 10 = 1, and each move adds 1 less its tenths: 1 - 0.3 = 0.7,
		// then 0.7 + 1 - 0.5 = 1.2, and seven clean moves reach 8.2.
		scores.Recalculate();
		Assert.Equal(0.7, scores.Totals[0], 6);
		Assert.Equal(0.7, scores.Totals[1], 6);        // a blank move carries the total
		Assert.Equal(1.2, scores.Totals[2], 6);
		Assert.Equal(8.0, scores.Totals[10], 6);       // 8.2 less the landing's 0.2

		scores.Deductions[10] = 90;
		scores.Recalculate();
		Assert.Equal(0.0, scores.Totals[10], 6);       // floored at zero

		scores.Discipline = "TUM";
		scores.NumSkills = 8;
		scores.Deductions = [4, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, 0];
		scores.Recalculate();
		Assert.Equal(2.6, scores.Totals[0], 6);        // the first skill carries the skills not done
		Assert.Equal(2.6, scores.Totals[10], 6);

		scores.Discipline = "DMT";
		scores.DMTOneSkill = 8;
		scores.Deductions = [3, 5, -1, -1, -1, -1, -1, -1, -1, -1, 2, 0];
		// DMTOneSkill sets the first total, 8 - 0.3 = 7.7, the second move adds 1.5 after its 0.5,
		// and the landing's 0.2 leaves 9.0.
		scores.Recalculate();
		Assert.Equal(7.7, scores.Totals[0], 6);
		Assert.Equal(9.2, scores.Totals[1], 6);
		Assert.Equal(9.0, scores.Totals[10], 6);
	}

	[Fact]
	public void NextDeductionFindsTheFirstBlankMoveWithinTheDiscipline()
	{
		Scores scores = new();
		scores.Deductions = [1, 1, 1, -1, -1, -1, -1, -1, -1, -1, -1, 0];
		Assert.Equal(2, scores.NextDeduction());

		scores.Deductions = [1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0];
		Assert.Equal(11, scores.NextDeduction());

		scores.Discipline = "DMT";
		scores.Deductions = [1, 1, -1, -1, -1, -1, -1, -1, -1, -1, -1, 0];
		// Two filled moves already end a DMT pass here, and eight end a TUM pass, so both return
		// 11, as a full pass does.
		Assert.Equal(11, scores.NextDeduction());

		scores.Discipline = "TUM";
		scores.Deductions = [1, 1, 1, 1, 1, 1, 1, 1, -1, -1, -1, 0];
		Assert.Equal(11, scores.NextDeduction());
	}
}
