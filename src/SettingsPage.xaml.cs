/*
 * Shows the tablet's settings for editing and, on Save, stores them and then checks the
 * competition database with them. The fields are refilled from the shared Settings object each
 * time the page appears, and again on the main thread whenever an UpdateSettingsMessage arrives.
 * Saving writes every field to Settings and its file first, so a failed check still leaves the new
 * values stored. Only a successful competition read sends SendItemMessage and returns to the
 * previous page; a failure shows the data layer's last error texts in an alert.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace T_Judge;

public partial class SettingsPage : ContentPage
{
	private readonly Settings settings = (Application.Current as App)!.settings;
	private readonly Data data = (Application.Current as App)!.data;

	public SettingsPage()
	{
		InitializeComponent();

		btnSave.Clicked += Save_Clicked;

		// A manager's Join may change the server and database while this page is open.
		WeakReferenceMessenger.Default.Register<UpdateSettingsMessage>(this, (recipient, message) => MainThread.BeginInvokeOnMainThread(ShowSettings));
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		ShowSettings();
	}

	private void ShowSettings()
	{
		DBServer.Text = settings.DBServer;
		DBName.Text = settings.DBName;
		DBUser.Text = settings.DBUser;
		DBPass.Text = settings.DBPass;
		Panel.Text = settings.Panel.ToString();
		JudgeNumber.Text = settings.JudgeNumber.ToString();
		PassNumber.Text = settings.PassNumber.ToString();
		TextScale.Text = settings.TextScale.ToString();
	}

	private async void Save_Clicked(object? Sender, EventArgs e)
	{
		settings.DBServer = DBServer.Text ?? "";
		settings.DBName = DBName.Text ?? "";
		settings.DBUser = DBUser.Text ?? "";
		settings.DBPass = DBPass.Text ?? "";
		// A text that is not a number keeps the value it had.
		settings.Panel = Utils.SafeStringToInt(Panel.Text, settings.Panel);
		settings.JudgeNumber = Utils.SafeStringToInt(JudgeNumber.Text, settings.JudgeNumber);
		settings.PassNumber = Utils.SafeStringToInt(PassNumber.Text, settings.PassNumber);
		settings.TextScale = Utils.SafeStringToInt(TextScale.Text, settings.TextScale);
		settings.SaveSettings();

		// The competition is read as MainPage.OnAppearing does, within one 6 second budget.
		using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(6));
		if (await data.GetCompInfoAsync(cts.Token))
		{
			await data.GetCompSettingsAsync(cts.Token);
			WeakReferenceMessenger.Default.Send(new SendItemMessage(nameof(SettingsPage)));
			await Navigation.PopAsync();
		}
		else
		{
			// The friendly text is the alert's title and the database error is its message.
			await DisplayAlert(data.LastFriendlyError, data.LastSQLError, "OK");
		}
	}
}
