/*
 * Drives the scoring screen's display from the shared scores and settings objects and the
 * CurrentMove cursor. Cursor values 0 to 9 select a skill slot and 10 selects the slot shown as
 * D10. Value 11 selects no slot and, for judges up to 6, hides every score button. NextMove moves
 * the cursor between UnHighlightCurrentMove and HighlightCurrentMove. Highlighting then refreshes
 * the running total and the score buttons, so CurrentMove should change only between those two
 * calls. Judges numbered above 6 get no slot 10 and a smaller set of wider score buttons.
 */
using System;
using Microsoft.Maui.Controls;

namespace T_Judge;

public partial class MainPage
{
	/// <summary>
	/// Slot n and its label show only when there are more than n skills, so D0 and L0 always show;
	/// slot 10 depends on the judge number, not the skill count, and is hidden from judge 7 up.
	/// </summary>
	public void ShowHideScoreBoxes()
	{
		D0.IsVisible = true;
		D1.IsVisible = scores.NumSkills > 1;
		D2.IsVisible = scores.NumSkills > 2;
		D3.IsVisible = scores.NumSkills > 3;
		D4.IsVisible = scores.NumSkills > 4;
		D5.IsVisible = scores.NumSkills > 5;
		D6.IsVisible = scores.NumSkills > 6;
		D7.IsVisible = scores.NumSkills > 7;
		D8.IsVisible = scores.NumSkills > 8;
		D9.IsVisible = scores.NumSkills > 9;
		D10.IsVisible = settings.JudgeNumber < 7;
		L0.IsVisible = true;
		L1.IsVisible = scores.NumSkills > 1;
		L2.IsVisible = scores.NumSkills > 2;
		L3.IsVisible = scores.NumSkills > 3;
		L4.IsVisible = scores.NumSkills > 4;
		L5.IsVisible = scores.NumSkills > 5;
		L6.IsVisible = scores.NumSkills > 6;
		L7.IsVisible = scores.NumSkills > 7;
		L8.IsVisible = scores.NumSkills > 8;
		L9.IsVisible = scores.NumSkills > 9;
		L10.IsVisible = settings.JudgeNumber < 7;
	}

	private void ShowTotal()
	{
		string movesText = "";
		string totalText = "";
		int moves = CurrentMove;
		bool noneScored = true;
		// Counts the current slot as done only when it already holds a score (a deduction of 0 or
		// more); e.g. CurrentMove 3 with Deductions[3] = 2 gives 4 moves, while an unscored slot 3
		// gives 3.
		if (moves >= 0 && moves < 11 && scores.Deductions[moves] >= 0)
		{
			moves++;
		}
		// Cursor 11 reaches 11 here, so the count is capped at the ten skill slots and the loop
		// below checks only slots 0 to 9.
		if (moves > 10)
		{
			moves = 10;
		}
		// If no slot inside the count holds a score, the count drops to 0 and the Clear button is
		// hidden at the end.
		for (int i = 0; i < moves; i++)
		{
			if (scores.Deductions[i] >= 0)
			{
				noneScored = false;
			}
		}
		if (noneScored)
		{
			moves = 0;
		}
		if (moves >= 0)
		{
			// Caps the count at the number of skills; e.g. with 8 skills and the cursor on slot 10
			// the count is 10 either way, so the text reads "8 moves".
			moves = Math.Min(moves, scores.NumSkills);
			// With no slot selected (cursor 11) the move count is left blank while the total still
			// shows.
			if (CurrentMove < 11)
			{
				movesText = moves.ToString() + " move" + (moves != 1 ? "s" : "");
			}
			// Cursor 10 and 11 both show Totals[10]; slots 0 to 9 show their own entry.
			totalText = Utils.TotalToText(scores.Totals[CurrentMove > 9 ? 10 : CurrentMove]);
		}
		scores.TotalScoreText = totalText;
		eTotal.Text = totalText;
		eMoves.Text = movesText;
		// Cursor 10 or 11 shows the total in the second total colour, any skill slot in the first.
		eTotal.TextColor = CurrentMove > 9 ? settings.TextTot2Color : settings.TextTot1Color;
		btnClear.IsVisible = !noneScored;
	}

	private void HighlightCurrentMove()
	{
		Brush highlight = settings.ScoreFGColor;
		// Cursor 11 matches no case, so no slot is highlighted, but the total and buttons are
		// still refreshed below.
		switch (CurrentMove)
		{
			case 0:
				D0.Background = highlight;
				break;
			case 1:
				D1.Background = highlight;
				break;
			case 2:
				D2.Background = highlight;
				break;
			case 3:
				D3.Background = highlight;
				break;
			case 4:
				D4.Background = highlight;
				break;
			case 5:
				D5.Background = highlight;
				break;
			case 6:
				D6.Background = highlight;
				break;
			case 7:
				D7.Background = highlight;
				break;
			case 8:
				D8.Background = highlight;
				break;
			case 9:
				D9.Background = highlight;
				break;
			case 10:
				D10.Background = highlight;
				break;
		}
		ShowTotal();
		ShowScoreButtons();
	}

	private void UnHighlightCurrentMove()
	{
		Brush normal = settings.ScoreBGColor;
		Brush error = settings.ScoreERColor;
		// A slot showing "-" returns to the error colour rather than the normal one, so unscored
		// slots stay marked after the cursor leaves.
		switch (CurrentMove)
		{
			case 0:
				D0.Background = D0.Text == "-" ? error : normal;
				break;
			case 1:
				D1.Background = D1.Text == "-" ? error : normal;
				break;
			case 2:
				D2.Background = D2.Text == "-" ? error : normal;
				break;
			case 3:
				D3.Background = D3.Text == "-" ? error : normal;
				break;
			case 4:
				D4.Background = D4.Text == "-" ? error : normal;
				break;
			case 5:
				D5.Background = D5.Text == "-" ? error : normal;
				break;
			case 6:
				D6.Background = D6.Text == "-" ? error : normal;
				break;
			case 7:
				D7.Background = D7.Text == "-" ? error : normal;
				break;
			case 8:
				D8.Background = D8.Text == "-" ? error : normal;
				break;
			case 9:
				D9.Background = D9.Text == "-" ? error : normal;
				break;
			case 10:
				D10.Background = D10.Text == "-" ? error : normal;
				break;
		}
	}

	private void SetColours()
	{
		Brush scoreButton = settings.ScoreDDColor;
		Brush button = settings.ButtonBGColor;
		Brush buttonError = settings.ButtonERColor;
		D0.Background = scoreButton;
		NoX.Background = scoreButton;
		No0.Background = scoreButton;
		No1.Background = scoreButton;
		No2.Background = scoreButton;
		No3.Background = scoreButton;
		No4.Background = scoreButton;
		No5.Background = scoreButton;
		No5a.Background = scoreButton;
		No10.Background = scoreButton;
		Ext.Background = scoreButton;
		btnNext.Background = button;
		btnClear.Background = button;
		btnConfirm.Background = buttonError;
		// The round label switches to the attention colour whenever PassNumber is above 0.
		eRound.TextColor = settings.PassNumber > 0 ? settings.AttentionColor : settings.ContentColor;
	}

	/// <summary>
	/// Recolours all eleven slots at once, so any highlight is lost and every "-" slot gets the
	/// error colour.
	/// </summary>
	private void SetMoveBackgrounds()
	{
		Brush normal = settings.ScoreBGColor;
		Brush error = settings.ScoreERColor;
		D0.Background = D0.Text == "-" ? error : normal;
		D1.Background = D1.Text == "-" ? error : normal;
		D2.Background = D2.Text == "-" ? error : normal;
		D3.Background = D3.Text == "-" ? error : normal;
		D4.Background = D4.Text == "-" ? error : normal;
		D5.Background = D5.Text == "-" ? error : normal;
		D6.Background = D6.Text == "-" ? error : normal;
		D7.Background = D7.Text == "-" ? error : normal;
		D8.Background = D8.Text == "-" ? error : normal;
		D9.Background = D9.Text == "-" ? error : normal;
		D10.Background = D10.Text == "-" ? error : normal;
	}

	private void NextMove()
	{
		UnHighlightCurrentMove();
		// Modulo 12 lets the cursor step 10 to 11 and wrap 11 back to 0. Any move index from
		// NumSkills up to 9 jumps straight to slot 10.
		CurrentMove = (CurrentMove + 1) % 12;
		if (CurrentMove >= scores.NumSkills && CurrentMove < 10)
		{
			CurrentMove = 10;
		}
		// With judge 7 and 8 skills, slot 7 steps to 8, jumps to 10, then is capped to 9; from 9
		// each call goes to 10 and back to 9, so the cursor stays there.
		if (settings.JudgeNumber > 6 && CurrentMove > 9)
		{
			CurrentMove = 9;
		}
		HighlightCurrentMove();
	}

	private void ShowScoreButtons()
	{
		// Level 5 shows NoX to No5, level 3 shows NoX to No3, and -2 hides all seven.
		int buttonLevel = 5;
		bool showExt = CurrentMove == 10 && (scores.Discipline == "TRI" || scores.Discipline == "SYN" || scores.Discipline == "TUM");
		if (CurrentMove == 10)
		{
			buttonLevel = 3;
		}
		if (CurrentMove > 10)
		{
			buttonLevel = -2;
		}
		// Judges above 6 always get level 3, even at cursor 11, with No0 to No3 spanning three
		// columns and No1 to No3 at columns 6, 9 and 12; otherwise each spans two at 5, 7 and 9.
		// Both branches set every span and column because the layout is rewritten on every call.
		if (settings.JudgeNumber > 6)
		{
			buttonLevel = 3;
			Grid.SetColumnSpan(No0, 3);
			Grid.SetColumnSpan(No1, 3);
			Grid.SetColumnSpan(No2, 3);
			Grid.SetColumnSpan(No3, 3);
			Grid.SetColumn(No1, 6);
			Grid.SetColumn(No2, 9);
			Grid.SetColumn(No3, 12);
			showExt = false;
		}
		else
		{
			Grid.SetColumnSpan(No0, 2);
			Grid.SetColumnSpan(No1, 2);
			Grid.SetColumnSpan(No2, 2);
			Grid.SetColumnSpan(No3, 2);
			Grid.SetColumn(No1, 5);
			Grid.SetColumn(No2, 7);
			Grid.SetColumn(No3, 9);
		}
		NoX.IsVisible = buttonLevel > -2;
		No0.IsVisible = buttonLevel > -1;
		No1.IsVisible = buttonLevel > 0;
		No2.IsVisible = buttonLevel > 1;
		No3.IsVisible = buttonLevel > 2;
		No4.IsVisible = buttonLevel > 3;
		No5.IsVisible = buttonLevel > 4;
		// No5a and No10 appear only on slot 10 for judges up to 6.
		No5a.IsVisible = CurrentMove == 10 && !(settings.JudgeNumber > 6);
		No10.IsVisible = CurrentMove == 10 && !(settings.JudgeNumber > 6);
		Ext.IsVisible = showExt;
		// Ext is drawn highlighted once Deductions[11] is 1 or more, otherwise in the score-button
		// colour.
		Ext.Background = scores.Deductions[11] < 1 ? settings.ScoreDDColor : settings.ScoreFGColor;
	}

	private void ShowVersionInfo()
	{
		// Casts Application.Current to App, so this throws if the running application is another
		// type.
		tsVersion.Text = "v" + ((App)Application.Current).currentVersion;
	}

	/// <summary>
	/// Each group of controls gets its own base size through settings.ActualTextScale with the same
	/// TScale: 60 for score buttons, 48 for slots and total, down to 16 for the status line.
	/// </summary>
	private void ScaleText(int TScale)
	{
		double size = settings.ActualTextScale(60, TScale);
		NoX.FontSize = size;
		No0.FontSize = size;
		No1.FontSize = size;
		No2.FontSize = size;
		No3.FontSize = size;
		No4.FontSize = size;
		No5.FontSize = size;
		No5a.FontSize = size;
		No10.FontSize = size;
		Ext.FontSize = size;
		Spacer.FontSize = size;
		size = settings.ActualTextScale(48, TScale);
		D0.FontSize = size;
		D1.FontSize = size;
		D2.FontSize = size;
		D3.FontSize = size;
		D4.FontSize = size;
		D5.FontSize = size;
		D6.FontSize = size;
		D7.FontSize = size;
		D8.FontSize = size;
		D9.FontSize = size;
		D10.FontSize = size;
		eTotal.FontSize = size;
		size = settings.ActualTextScale(28, TScale);
		eJudge.FontSize = size;
		ePanel.FontSize = size;
		eRound.FontSize = size;
		eLabel.FontSize = size;
		size = settings.ActualTextScale(32, TScale);
		eName.FontSize = size;
		size = settings.ActualTextScale(24, TScale);
		eClub.FontSize = size;
		eClass.FontSize = size;
		size = settings.ActualTextScale(28, TScale);
		btnNext.FontSize = size;
		btnClear.FontSize = size;
		btnConfirm.FontSize = size;
		size = settings.ActualTextScale(24, TScale);
		L0.FontSize = size;
		L1.FontSize = size;
		L2.FontSize = size;
		L3.FontSize = size;
		L4.FontSize = size;
		L5.FontSize = size;
		L6.FontSize = size;
		L7.FontSize = size;
		L8.FontSize = size;
		L9.FontSize = size;
		L10.FontSize = size;
		eDisc.FontSize = size;
		MenuLeft.FontSize = size;
		eMoves.FontSize = size;
		size = settings.ActualTextScale(20, TScale);
		lRound.FontSize = size;
		lPanel.FontSize = size;
		lJudge.FontSize = size;
		lTotal.FontSize = size;
		MenuScoreCard.FontSize = size;
		MenuSettings.FontSize = size;
		MenuNetwork.FontSize = size;
		size = settings.ActualTextScale(16, TScale);
		Message.FontSize = size;
		tsVersion.FontSize = size;
		SSID.FontSize = size;
	}
}
