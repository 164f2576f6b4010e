using CommunityToolkit.Mvvm.Messaging;

namespace T_Judge;

public partial class ScoreCard : ContentPage
{
	private readonly Scores scores = (Application.Current as App)!.scores;
	private readonly Settings settings = (Application.Current as App)!.settings;

	public ScoreCard()
	{
		InitializeComponent();

		btnConfirm.Clicked += Confirm_Clicked;
		ShowCard();
	}

	/// <summary>
	/// One line a shown move: its deduction and the running total after it; the landing (slot 10)
	/// shows for judges numbered below 7, as on the main page.
	/// </summary>
	private void ShowCard()
	{
		Competition.Text = scores.Competition;
		Gymnast.Text = scores.GymnastName;
		Club.Text = scores.ClubName;
		Class.Text = scores.ClassName + " " + scores.Discipline;
		RoundPanelJudge.Text = "Round " + scores.Round + "   Panel " + settings.Panel + "   Judge " + settings.JudgeNumber;

		string lines = "";
		for (int i = 0; i < Math.Min(scores.NumSkills, 10); i++)
		{
			lines += "Move " + (i + 1) + ":  " + Utils.ScoreToText(scores.Deductions[i]) + "   " + Utils.TotalToText(scores.Totals[i]) + "\n";
		}
		if (settings.JudgeNumber < 7)
		{
			lines += "Landing:  " + Utils.ScoreToText(scores.Deductions[10]) + "   " + Utils.TotalToText(scores.Totals[10]);
		}
		Moves.Text = lines.TrimEnd();
		Total.Text = "Total " + Utils.TotalToText(scores.Totals[10]);
	}

	/// <summary>
	/// The main page saves the scores through its own confirm.
	/// </summary>
	private async void Confirm_Clicked(object? Sender, EventArgs e)
	{
		WeakReferenceMessenger.Default.Send(new ConfirmMessage(nameof(ScoreCard)));
		await Navigation.PopAsync();
	}
}
