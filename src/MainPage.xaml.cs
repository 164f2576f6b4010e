/*
 * Runs a judge's scoring screen: the shared Scores, Settings and Data objects come from the
 * running App, number and move buttons write deductions into Scores.Deductions, and the page
 * recalculates, redisplays and saves them through Data. Messages from WeakReferenceMessenger
 * trigger refreshes or a save, and their handlers move the work onto the main thread first. A
 * background loop started in the constructor flashes the confirm button while it is visible. Wi-Fi
 * locking and the SSID label go through the injected WifiLockService, after location permission is
 * checked, because reading the SSID depends on it.
 */
using Android.Content;
using Android.Locations;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace T_Judge;

public partial class MainPage : ContentPage
{
	private readonly WifiLockService _wifiLockService;

	/// <summary>
	/// Index of the deduction slot the next number press writes to; 0 to 10 match buttons D0 to
	/// D10, and Number_Clicked ignores presses when it is 11 or more.
	/// </summary>
	private int CurrentMove;

	/// <summary>
	/// The same Scores, Settings and Data instances held by App; if Application.Current is not an
	/// App, these initialisers throw when the page is created.
	/// </summary>
	private readonly Scores scores = (Application.Current as App)!.scores;
	private readonly Settings settings = (Application.Current as App)!.settings;
	private readonly Data data = (Application.Current as App)!.data;
	/// <summary>
	/// Cancelling this token ends the FlashButton loop, which checks it once per 2-second cycle.
	/// </summary>
	private readonly CancellationTokenSource flasher = new();

	public MainPage(WifiLockService wifiLockService)
	{
		InitializeComponent();

		_wifiLockService = wifiLockService;

		// XAML bindings on this page read from the shared Scores object.
		BindingContext = scores;

		btnConfirm.Clicked += Confirm_Clicked;
		btnNext.Clicked += Next_Clicked;
		btnClear.Clicked += Clear_Clicked;

		MenuSettings.Clicked += async (sender, args) => await Navigation.PushAsync(new SettingsPage());
		MenuScoreCard.Clicked += async (sender, args) => await Navigation.PushAsync(new ScoreCard());
		MenuNetwork.Clicked += Reconnect_Clicked;

		SSID.Clicked += SSID_Clicked;

		No10.Clicked += No10_Clicked;
		// Both No5a and No5 enter a deduction of 5.
		No5a.Clicked += No5_Clicked;
		No5.Clicked += No5_Clicked;
		No4.Clicked += No4_Clicked;
		No3.Clicked += No3_Clicked;
		No2.Clicked += No2_Clicked;
		No1.Clicked += No1_Clicked;
		No0.Clicked += No0_Clicked;
		NoX.Clicked += NoX_Clicked;
		Ext.Clicked += Ext_Clicked;

		D0.Clicked += D0_Clicked;
		D1.Clicked += D1_Clicked;
		D2.Clicked += D2_Clicked;
		D3.Clicked += D3_Clicked;
		D4.Clicked += D4_Clicked;
		D5.Clicked += D5_Clicked;
		D6.Clicked += D6_Clicked;
		D7.Clicked += D7_Clicked;
		D8.Clicked += D8_Clicked;
		D9.Clicked += D9_Clicked;
		D10.Clicked += D10_Clicked;

		CurrentMove = 0;

		// Settings must be loaded before the colour, scale and score calls below read them.
		settings.LoadSettings();
		SetColours();
		SetMoveBackgrounds();
		ScaleText(settings.TextScale);
		ShowScores();
		ShowCompInfo();
		ShowVersionInfo();
		UpdateCurrentSSID();
		// Not awaited: the async void loop keeps running in the background for the life of the
		// page.
		FlashButton();

		// -------- Prepare for messages --------

		WeakReferenceMessenger.Default.Register<JoinMessage>(this, async (recipient, message) => await AwaitShowCompInfo());
		// Messages can arrive off the UI thread, so each handler calls an Await wrapper that runs
		// the real work on the main thread.
		WeakReferenceMessenger.Default.Register<ReloadMessage>(this, async (recipient, message) => await AwaitShowNextEntrant());
		WeakReferenceMessenger.Default.Register<ScoresMessage>(this, async (recipient, message) => await AwaitShowScores());
		WeakReferenceMessenger.Default.Register<ConfirmMessage>(this, async (recipient, message) => await AwaitConfirm());
		WeakReferenceMessenger.Default.Register<SendItemMessage>(this, async (r, m) => await AwaitShowCompInfo());

	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();

		// The server fetch is skipped when no DB server is set or the address equals the literal
		// "192.168.1.?"; the display is then refreshed from local state.
		if (settings.DBServer != "" && settings.MyIPAddr != "192.168.1.?")
		{
			// One 6-second token covers both fetches together, not each call separately.
			using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(6));

			if (!await data.GetCompInfoAsync(cts.Token))
			{
				if (Application.Current != null && Application.Current.MainPage != null)
				{
					await Application.Current.MainPage.DisplayAlert(data.LastFriendlyError, string.IsNullOrEmpty(data.LastSQLError) ? data.LastInfoMessage : data.LastSQLError, "OK");
				}
				// On a failed fetch the refresh below is skipped, so the page keeps what the
				// constructor showed.
				return;

			}
			else
			{
				await data.GetCompSettingsAsync(cts.Token);
			}
		}

		ScaleText(settings.TextScale);
		SetColours();
		ShowScores();
		ShowCompInfo();
		ShowVersionInfo();
		UpdateCurrentSSID();
	}

	private async void Confirm_Clicked(object? Sender, EventArgs e) { await Do_ConfirmAsync(); }
	public async Task AwaitConfirm()
	{
		await MainThread.InvokeOnMainThreadAsync(Do_ConfirmAsync);
	}

	/// <summary>
	/// Gives the save 10 seconds; success hides the confirm button, and failure shows the SQL
	/// error, or the info message when the SQL error is empty.
	/// </summary>
	private async Task Do_ConfirmAsync()
	{
		using var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10));

		if (await data.SaveScoresAsync(cancellationTokenSource.Token))
		{
			Utils.ShowToast("The scores have been saved");
			btnConfirm.IsVisible = false;
		}
		else
		{
			await DisplayAlert("Unable to save these scores", data.LastSQLError == "" ? data.LastInfoMessage : data.LastSQLError, "OK");
		}
	}

	/// <summary>
	/// Every 2 seconds looks at the last move's slot for the discipline (9 by default, 1 for DMT,
	/// NumSkills - 1 for TUM, e.g. 7 when NumSkills is 8) and, once it holds a value of 0 or more,
	/// toggles the confirm colours on the UI thread.
	/// </summary>
	private async void FlashButton()
	{
		bool Flash = false;

		while (flasher.IsCancellationRequested == false)
		{
			int Pos = 9;

			if (scores.Discipline == "DMT")		
				Pos = 1;		
			
			if (scores.Discipline == "TUM")		
				Pos = scores.NumSkills - 1;	

			if (scores.Deductions![Pos] >= 0)
			{
				// Ensure the toggling of the button background and the change of the fore colour
				// in this THREAD is handled in the correct (UI) THREAD.

				MainThread.BeginInvokeOnMainThread(() => { SetConfirmButtonColour(Flash); });
				Flash = !Flash;
			}
			await Task.Delay(2000);
		}
	}

	/// <summary>
	/// Highlighted shows ConfirmBGColor with black text, otherwise ButtonERColor with white; a
	/// hidden button is left alone.
	/// </summary>
	private void SetConfirmButtonColour(bool Highlight)
	{
		if (btnConfirm.IsVisible)
		{
			btnConfirm.Background = Highlight ? settings.ConfirmBGColor : settings.ButtonERColor;
			btnConfirm.TextColor = Highlight ? Colors.Black : Colors.White;
		}
	}

	private void Next_Clicked(object? Sender, EventArgs e)
	{
		Utils.ShowToast("Loading entrant");
		LoadNextEntrant();
	}

	/// <summary>
	/// Asks for permission, prompts the user to pick a network, waits 2 seconds, then renews the
	/// Wi-Fi lock and shows the SSID with a trailing space.
	/// </summary>
	private async void Reconnect_Clicked(object? Sender, EventArgs e)
	{
		await GetPermissionForSSID();

		Utils.ShowToast("Pick the Network to connect to");
		Utils.PromptReconnect();

		await Task.Delay(2000);

		_wifiLockService.ReleaseWifiLock();
		_wifiLockService.AcquireWifiLock();

		SSID.Text = _wifiLockService.GetWifiSSID()! + " ";
	}

	/// <summary>
	/// Renews the Wi-Fi lock without prompting for a network, then refreshes the SSID label.
	/// </summary>
	private async void SSID_Clicked(object? Sender, EventArgs e)
	{
		await GetPermissionForSSID();

		Utils.ShowToast("Repairing Network");

		_wifiLockService.ReleaseWifiLock();
		_wifiLockService.AcquireWifiLock();

		UpdateCurrentSSID();
	}

	public void UpdateCurrentSSID()
	{
		SSID.Text = _wifiLockService.GetWifiSSID();
	}

	/// <summary>
	/// If both GPS and network location providers are off, offers to open location settings; then
	/// checks and, if needed, requests LocationWhenInUse. The returned value is always null, so
	/// callers await it only for these effects.
	/// </summary>
	public static async Task<string?> GetPermissionForSSID()
	{
		LocationManager? locationManager = (LocationManager?)Android.App.Application.Context.GetSystemService(Android.App.Application.LocationService);

		// Check for location services
		if (locationManager?.IsProviderEnabled(LocationManager.GpsProvider) == false &&
			locationManager.IsProviderEnabled(LocationManager.NetworkProvider) == false)
		{
			await MainThread.InvokeOnMainThreadAsync(async () =>
			{
				if (await Application.Current!.MainPage!.DisplayAlert("Location Required", "Please enable Location Services so TScore can access Wi-Fi information.", "Open Settings", "Cancel"))
				{
					// Open location settings
					Intent intent = new(Android.Provider.Settings.ActionLocationSourceSettings);
					// Starting an activity from the application context rather than an Activity
					// requires the NewTask flag on Android.
					intent.AddFlags(ActivityFlags.NewTask);
					Android.App.Application.Context.StartActivity(intent);
				}
			});
		}

		var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

		if (status != PermissionStatus.Granted)
			status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

		return null;
	}

	/// <summary>
	/// Wipes all deductions, redisplays, selects move 0 and hides confirm.
	/// </summary>
	private void Clear_Clicked(object? Sender, EventArgs e)
	{
		scores.ClearScores();
		ShowScores();
		Move_Clicked(0);

		btnConfirm.IsVisible = false;
	}

	/// <summary>
	/// Fetches the current entrant with a 6-second timeout; on success it picks the first move to
	/// fill from scores.NextDeduction and redisplays, on failure it shows the error on the main
	/// thread.
	/// </summary>
	public async void LoadNextEntrant()
	{
		Utils.ShowToast("Loading the next competitor");

		btnNext.Text = "Loading...";

		UnHighlightCurrentMove();

		Console.WriteLine("=======================>Loading next entrant for display");

		// Set a timeout to 6 seconds

		using var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(6));

		if (await data.GetCurrentEntrantAsync(cancellationTokenSource.Token))
		{
			Console.WriteLine("=======================>Got next entrant for display - " + scores.GymnastName);

			ShowHideScoreBoxes();

			CurrentMove = scores.NextDeduction();

			ShowScores();

			btnConfirm.IsVisible = false;

			btnNext.Text = "Next";
		}
		else
		{
			ShowScores();

			await MainThread.InvokeOnMainThreadAsync(async () =>
			{
				if (Application.Current?.MainPage != null)
					await Application.Current.MainPage.DisplayAlert("Unable to get the next competitor", string.IsNullOrEmpty(data.LastSQLError) ? data.LastInfoMessage : data.LastSQLError, "OK");
			});
		}

		// Whichever branch ran, the label ends as Refresh when an entrant is loaded (GymnastID >
		// 0) and Start otherwise, replacing the Next set above.
		btnNext.Text = scores.GymnastID > 0 ? "Refresh" : "Start";

		HighlightCurrentMove();
	}

	/// <summary>
	/// Same display steps as a successful LoadNextEntrant but with no fetch; reached through
	/// AwaitShowNextEntrant when a ReloadMessage arrives.
	/// </summary>
	public void ShowNextEntrant()
	{
		Console.WriteLine("=======================>Showing next entrant - " + scores.GymnastName + "\n");

		UnHighlightCurrentMove();

		Utils.ShowToast("Next competitor loaded");

		ShowHideScoreBoxes();

		CurrentMove = scores.NextDeduction();

		ShowScores();

		btnConfirm.IsVisible = false;

		btnNext.Text = scores.GymnastID > 0 ? "Refresh" : "Start";

		HighlightCurrentMove();
	}
	public async Task AwaitShowNextEntrant()
	{
		await MainThread.InvokeOnMainThreadAsync(ShowNextEntrant);
	}

	public void ShowCompInfo()
	{
		string sMsg = "waiting for connection...";
		// With no competition name the message reads "waiting for connection...".
		if (scores.Competition != "")
		{
			sMsg = scores.Competition + " at " + scores.Venue + " on " + scores.TheDate;
		}

		Message.Text = sMsg;
		Console.WriteLine("=======================>ShowCompInfo: " + sMsg);
		ShowScores();
	}
	public async Task AwaitShowCompInfo()
	{
		Console.WriteLine("=======================>AwaitShowCompInfo");
		await MainThread.InvokeOnMainThreadAsync(ShowCompInfo);
	}

	private void No10_Clicked(object? Sender, EventArgs e) { Number_Clicked(10); }
	private void No5_Clicked(object? Sender, EventArgs e) { Number_Clicked(5); }
	private void No4_Clicked(object? Sender, EventArgs e) { Number_Clicked(4); }
	private void No3_Clicked(object? Sender, EventArgs e) { Number_Clicked(3); }
	private void No2_Clicked(object? Sender, EventArgs e) { Number_Clicked(2); }
	private void No1_Clicked(object? Sender, EventArgs e) { Number_Clicked(1); }
	private void No0_Clicked(object? Sender, EventArgs e) { Number_Clicked(0); }
	private void NoX_Clicked(object? Sender, EventArgs e) { Number_Clicked(-1); }
	private void Ext_Clicked(object? Sender, EventArgs e)
	{
		/*  The Extension button allows a NoEx to be deducted from two judges.
			The extra 10 is held in slot [11]. This is managed by Number_Clicked().
			The ((Max of 10,0) + 10 (if extension clicked)) is stored in slot [10]. */

		Number_Clicked(-2);
	}

	private void D0_Clicked(object? Sender, EventArgs e) { Move_Clicked(0); }
	private void D1_Clicked(object? Sender, EventArgs e) { Move_Clicked(1); }
	private void D2_Clicked(object? Sender, EventArgs e) { Move_Clicked(2); }
	private void D3_Clicked(object? Sender, EventArgs e) { Move_Clicked(3); }
	private void D4_Clicked(object? Sender, EventArgs e) { Move_Clicked(4); }
	private void D5_Clicked(object? Sender, EventArgs e) { Move_Clicked(5); }
	private void D6_Clicked(object? Sender, EventArgs e) { Move_Clicked(6); }
	private void D7_Clicked(object? Sender, EventArgs e) { Move_Clicked(7); }
	private void D8_Clicked(object? Sender, EventArgs e) { Move_Clicked(8); }
	private void D9_Clicked(object? Sender, EventArgs e) { Move_Clicked(9); }
	private void D10_Clicked(object? Sender, EventArgs e) { Move_Clicked(10); }

	/// <summary>
	/// Value is a points deduction, -1 for X or -2 for the extension toggle. Example at move 10
	/// with slot 10 = 7: the extension sets slot 11 to 10, and slot 10 becomes 7 + 10 = 17;
	/// pressing it again clears slot 11, and 17 &gt; 10 gives back 7. From X (-1), the first press
	/// gives 0 + 10 = 10 and the second, since 10 is not above 10, restores -1.
	/// </summary>
	private void Number_Clicked(int Value)
	{
		int NoVal = Value;

		if (CurrentMove < 11)
		{
			if (Value == -2)
			{
				if (scores.Deductions![11] == 0)              // move to right hand judge
				{
					scores.Deductions[11] = 10;
					if (scores.Deductions[10] < 11 && scores.Deductions[10] > 0)
						NoVal = scores.Deductions[10];
					else
						NoVal = 0;
				}
				else                                      // move from right hand judge
				{
					scores.Deductions![11] = 0;
					if (scores.Deductions[10] > 10)
						NoVal = scores.Deductions[10] - 10;
					else
						NoVal = -1;
				}
			}
			else
			{
				// While the extension is set, X is stored as 0 rather than -1, so at move 10 the
				// slot becomes 10.
				if (Value < 0 && scores.Deductions![11] > 0)
					NoVal = 0;
			}

			// Slot 11's extra 10 is added only when the current move is 10; at other moves the
			// slot gets NoVal alone.
			scores.Deductions![CurrentMove] = NoVal + ((CurrentMove == 10) ? scores.Deductions[11] : 0);

			scores.Recalculate();
			ShowScores();

			// The extension toggle stays on the same move and redraws the score buttons; any other
			// value advances through NextMove.
			if (Value == -2)
				ShowScoreButtons();
			else
				NextMove();

			SetConfirmButtonColour(false);
			// Confirm appears only once an entrant is loaded.
			btnConfirm.IsVisible = scores.GymnastID > 0;
		}
	}

	private void Move_Clicked(int Move)
	{
		UnHighlightCurrentMove();
		CurrentMove = Move;
		HighlightCurrentMove();
	}

	public async Task AwaitShowScores()
	{
		await MainThread.InvokeOnMainThreadAsync(ShowScoresAndSubmitAsync);
	}

	/// <summary>
	/// Shows the confirm button, steps Move_Clicked through moves 0 to 10, which leaves CurrentMove
	/// at 10, then saves at once.
	/// </summary>
	public async Task ShowScoresAndSubmitAsync()
	{
		ShowScores();
		ShowTotal();

		btnConfirm.IsVisible = true;

		for (int i = 0; i < 11; i++)
			Move_Clicked(i);

		ShowScoreButtons();

		await Do_ConfirmAsync();
	}

	public void ShowSettingsMain()
	{
		// A PassNumber of 0 or less shows the entrant's round instead; judge numbers 7 and 8 are
		// shown as HD1 and HD2.
		eRound.Text = (settings.PassNumber <= 0) ? "" + scores.Round : "" + settings.PassNumber;
		ePanel.Text = "" + settings.Panel;
		eJudge.Text = (settings.JudgeNumber == 7) ? "HD1" : (settings.JudgeNumber == 8) ? "HD2" : "" + settings.JudgeNumber;
	}

	public void ShowScores()
	{
		ShowSettingsMain();

		eName.Text = scores!.GymnastName;
		eLabel.Text = scores.GymnastLabel;
		eClub.Text = scores.ClubName;

		eRound.Text = (settings.PassNumber <= 0) ? "" + scores.Round : "" + settings.PassNumber;
		ePanel.Text = "" + settings.Panel;
		eJudge.Text = (settings.JudgeNumber == 7) ? "HD1" : (settings.JudgeNumber == 8) ? "HD2" : "" + settings.JudgeNumber;

		eClass.Text = scores.ClassName;
		eDisc.Text = scores.Discipline;

		// DMT entries with DMTOneSkill 7 show as "DMT-" and with 9 as "DMT+".
		if (scores.Discipline == "DMT" && scores.DMTOneSkill == 7)
			eDisc.Text = scores.Discipline + "-";

		if (scores.Discipline == "DMT" && scores.DMTOneSkill == 9)
			eDisc.Text = scores.Discipline + "+";

		// Slots 0 to 10 each get their own button text; slot 11 is never shown directly, since its
		// extra 10 is already folded into slot 10.
		D0.Text = Utils.ScoreToText(scores.Deductions![0]);
		D1.Text = Utils.ScoreToText(scores.Deductions[1]);
		D2.Text = Utils.ScoreToText(scores.Deductions[2]);
		D3.Text = Utils.ScoreToText(scores.Deductions[3]);
		D4.Text = Utils.ScoreToText(scores.Deductions[4]);
		D5.Text = Utils.ScoreToText(scores.Deductions[5]);
		D6.Text = Utils.ScoreToText(scores.Deductions[6]);
		D7.Text = Utils.ScoreToText(scores.Deductions[7]);
		D8.Text = Utils.ScoreToText(scores.Deductions[8]);
		D9.Text = Utils.ScoreToText(scores.Deductions[9]);
		D10.Text = Utils.ScoreToText(scores.Deductions[10]);

		SetMoveBackgrounds();
		ShowTotal();
	}
}
