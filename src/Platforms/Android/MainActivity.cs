/*
 * Declares the launcher activity, held in landscape, which handles the listed configuration
 * changes itself instead of being recreated.
 */
using Android.App;
using Android.Content.PM;

namespace T_Judge;

[Activity(Theme = "@style/Maui.MainTheme.NoActionBar", MainLauncher = true, ScreenOrientation = ScreenOrientation.Landscape,
	ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
public class MainActivity : MauiAppCompatActivity
{
}
