// Stand-in host, not Android or MAUI's platform: it starts the app on this machine as a tablet
// would, with a UI thread, a dispatcher on it, stand-in handlers so that navigation and alerts
// complete, and a text screen read and tapped through standard input.
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace T_Judge.Host;

public static class StandInHost
{
	private const string Help = "commands: show, tap NAME, type NAME TEXT, back, resume, quit\n";
	private static readonly UiThread ui = new();
	private static App? app;

	public static void Main()
	{
		Start();
		Console.Write(Help);
		string? line;
		while ((line = Console.ReadLine()) != null)
		{
			if (line.Trim() == "quit") return;
			Console.Write(Run(line));
		}
		// With standard input closed the app goes on, so the UDP listener keeps working.
		Thread.Sleep(Timeout.Infinite);
	}

	/// <summary>
	/// Builds the app as MAUI's platform does, once, and sends Appearing to the page on top.
	/// </summary>
	public static App Start()
	{
		return app ??= OnUi(() =>
		{
			DispatcherProvider.SetCurrent(new StandInDispatcher(ui));
			MauiApp mauiApp = MauiProgram.CreateMauiApp();
			MauiContext context = new(new HostServices(mauiApp.Services));
			App started = (App)mauiApp.Services.GetRequiredService<IApplication>();
			Window window = (Window)((IApplication)started).CreateWindow(new ActivationState(context));
			StandInWindowHandler windowHandler = new();
			windowHandler.SetMauiContext(context);
			windowHandler.SetVirtualView(window);
			StandInHandler.Attach(window.Page!, context);
			((IPageController)TopPage(started)).SendAppearing();
			return started;
		}).Result;
	}

	/// <summary>
	/// Runs one of the screen's commands on the UI thread and returns what it prints.
	/// </summary>
	public static string Run(string command)
	{
		string[] words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return "";
		return OnUi(() =>
		{
			Page top = TopPage(app!);
			switch (words[0])
			{
				case "show":
					return Show(top);
				case "tap" when words.Length > 1:
					if (top.FindByName(words[1]) is not Button button) return "no button " + words[1] + " here\n";
					if (!IsShown(button) || !button.IsEnabled) return words[1] + " is not shown\n";
					((IButtonController)button).SendClicked();
					return "";
				case "type" when words.Length > 1:
					if (top.FindByName(words[1]) is not Entry entry) return "no entry " + words[1] + " here\n";
					entry.Text = words.Length > 2 ? words[2] : "";
					return "";
				case "back":
					if (top.Navigation.NavigationStack.Count < 2) return "already on the main page\n";
					_ = top.Navigation.PopAsync();
					return "";
				case "resume":
					((IWindow)app!.Windows[0]).Resumed();
					return "";
				default:
					return Help;
			}
		}).Result;
	}

	public static Task<T> OnUi<T>(Func<T> work)
	{
		TaskCompletionSource<T> done = new();
		ui.Post(_ =>
		{
			try { done.SetResult(work()); }
			catch (Exception e) { done.SetException(e); }
		}, null);
		return done.Task;
	}

	private static Page TopPage(App started)
	{
		Page page = started.Windows[0].Page!;
		return page is NavigationPage navigation ? navigation.CurrentPage : page;
	}

	/// <summary>
	/// Each visible named element of the page, with its text.
	/// </summary>
	private static string Show(Page page)
	{
		string screen = "== " + (page.Title ?? page.GetType().Name) + " ==\n";
		foreach (VisualElement element in page.GetVisualTreeDescendants().OfType<VisualElement>())
		{
			if (string.IsNullOrEmpty(element.StyleId) || !IsShown(element)) continue;
			string text = element switch
			{
				Button button => "[" + button.Text + "]",
				Label label => label.Text,
				Entry { IsPassword: true } entry => new string('*', entry.Text?.Length ?? 0),
				Entry entry => "<" + entry.Text + ">",
				_ => ""
			};
			screen += element.StyleId + ": " + text + "\n";
		}
		return screen;
	}

	private static bool IsShown(Element element)
	{
		for (Element? e = element; e != null; e = e.Parent)
		{
			if (e is VisualElement { IsVisible: false }) return false;
		}
		return true;
	}

	/// <summary>
	/// Alerts print their title and message and answer their first button.
	/// </summary>
	private static Task<bool> ShowAlert(Page page, AlertArguments alert)
	{
		Console.WriteLine("[alert] " + alert.Title + ": " + alert.Message + " [" + (alert.Accept ?? alert.Cancel) + "]");
		return Task.FromResult(alert.Accept != null);
	}

	/// <summary>
	/// The app's services, with the alert back end that MAUI looks up under its key.
	/// </summary>
	private sealed class HostServices(IServiceProvider services) : IKeyedServiceProvider
	{
		private const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";

		public object? GetService(Type serviceType) => services.GetService(serviceType);

		public object? GetKeyedService(Type serviceType, object? serviceKey)
		{
			if (AlertKey.Equals(serviceKey) && serviceType == typeof(Func<Page, AlertArguments, Task<bool>>)) return new Func<Page, AlertArguments, Task<bool>>(ShowAlert);
			return ((IKeyedServiceProvider)services).GetKeyedService(serviceType, serviceKey);
		}

		public object GetRequiredKeyedService(Type serviceType, object? serviceKey)
		{
			return GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException("No service " + serviceType + " under " + serviceKey);
		}
	}

	/// <summary>
	/// A handler for pages with no platform view: pushes and pops complete at once, and each page
	/// that reaches the stack gets a handler too.
	/// </summary>
	private sealed class StandInHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, StandInHandler>(), new CommandMapper<IView, StandInHandler> { ["RequestNavigation"] = RequestNavigation })
	{
		protected override object CreatePlatformView() => new();

		public static void Attach(IView view, IMauiContext context)
		{
			if (view.Handler != null) return;
			StandInHandler handler = new();
			handler.SetMauiContext(context);
			handler.SetVirtualView(view);
		}

		private static void RequestNavigation(StandInHandler handler, IView view, object? request)
		{
			NavigationRequest navigation = (NavigationRequest)request!;
			foreach (IView page in navigation.NavigationStack) Attach(page, handler.MauiContext!);
			((IStackNavigation)view).NavigationFinished(navigation.NavigationStack);
		}
	}

	private sealed class StandInWindowHandler() : ElementHandler<IElement, object>(new PropertyMapper<IElement, StandInWindowHandler>())
	{
		protected override object CreatePlatformElement() => new();
	}

	private sealed class StandInDispatcher(UiThread ui) : IDispatcher, IDispatcherProvider
	{
		public bool IsDispatchRequired => !ui.IsCurrent;

		public bool Dispatch(Action action)
		{
			ui.Post(_ => action(), null);
			return true;
		}

		public bool DispatchDelayed(TimeSpan delay, Action action)
		{
			Task.Delay(delay).ContinueWith(_ => Dispatch(action));
			return true;
		}

		public IDispatcherTimer CreateTimer() => throw new NotSupportedException("The stand-in host has no dispatcher timers.");

		public IDispatcher? GetForCurrentThread() => ui.IsCurrent ? this : null;
	}

	/// <summary>
	/// The UI thread: runs posted work in order; an exception that escapes the app's handlers is
	/// printed, as a device log would, and the thread goes on.
	/// </summary>
	private sealed class UiThread : SynchronizationContext
	{
		private readonly BlockingCollection<(SendOrPostCallback, object?)> queue = new();
		private readonly Thread thread;

		public UiThread()
		{
			thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
			thread.Start();
		}

		public bool IsCurrent => Thread.CurrentThread == thread;

		public override void Post(SendOrPostCallback d, object? state) => queue.Add((d, state));

		private void Loop()
		{
			SetSynchronizationContext(this);
			foreach ((SendOrPostCallback work, object? state) in queue.GetConsumingEnumerable())
			{
				try { work(state); }
				catch (Exception e) { Console.WriteLine("[log] " + e); }
			}
		}
	}
}
