/*
 * Counts app launches in the default shared preferences. Once both a launch count and a day count
 * are reached, it shows a one-time dialog that can open the app's store page. The rate_app_noshow
 * flag stops all counting; the dialog's buttons either set it, or clear it and restart the day
 * count.
 */
using Android.Content;
using Android.Widget;
using System;

namespace TicTacToe
{
	class RateThisApp
	{
		const int DAYS_UNTIL_PROMPT = 3;
		const int LAUNCHES_UNTIL_PROMPT = 3;

		public static void OnAppLaunched(Context context)
		{
			using (var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context))
			{
				// Once the flag is set, launches are no longer counted either.
				if (prefs.GetBoolean("rate_app_noshow", false))
				{
					return;
				}

				var editor = prefs.Edit();

				// Increment launch counter
				var launchCount = prefs.GetInt("rate_app_launch_count", 0) + 1;
				editor.PutInt("rate_app_launch_count", launchCount);

				// Get date of first launch
				var dateFirstLaunch = prefs.GetLong("rate_app_date_firstlaunch", 0);
				// Zero marks an unset date, both on the very first launch and after "Remind me
				// later" resets it.
				if (dateFirstLaunch == 0)
				{
					dateFirstLaunch = DateTime.Today.ToBinary();
					editor.PutLong("rate_app_date_firstlaunch", dateFirstLaunch);
				}

				// Wait at least n days before opening
				if (launchCount >= LAUNCHES_UNTIL_PROMPT)
				{
					// Both thresholds must hold. With a first launch on day D, a third launch on
					// D+1 shows nothing, while any launch from D+3 on, with at least three counted
					// launches, shows the dialog.
					if (DateTime.Today >= DateTime.FromBinary(dateFirstLaunch).AddDays(DAYS_UNTIL_PROMPT))
					{
						// The flag is stored before the dialog appears, so closing the dialog
						// without pressing a button also stops further prompts.
						editor.PutBoolean("rate_app_noshow", true);

						ShowRateDialog(context);
					}
				}

				editor.Commit();
			}
		}

		private static void ShowRateDialog(Context context)
		{
			Android.App.Dialog dialog = new Android.App.Dialog(context);
			dialog.SetTitle("Rate this app");

			var layoutParent = new LinearLayout(context);
			layoutParent.Orientation = Orientation.Vertical;

			var message = new TextView(context);
			message.Text = "If you enjoy using this app, please take a moment to rate it.\nThank you for your support!";
			// Xdpi / 12 gives about one twelfth of an inch in pixels. At 420 dpi the padding is 35
			// px.
			int paddingdp = (int)(Android.Content.Res.Resources.System.DisplayMetrics.Xdpi / 12);
			message.SetPadding(paddingdp, paddingdp, paddingdp, paddingdp);
			layoutParent.AddView(message);

			var buttonRate = new Button(context);
			buttonRate.Text = "Rate it now";
			buttonRate.Click += delegate
			{
				RateApp(context);
				dialog.Dismiss();
			};
			layoutParent.AddView(buttonRate);

			var buttonRemindLater = new Button(context);
			buttonRemindLater.Text = "Remind me later";
			buttonRemindLater.Click += delegate
			{
				using (var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context))
				{
					var editor = prefs.Edit();
					// The launch count is kept, so the dialog shows again on the first launch at
					// least three days after the next launch.
					editor.PutLong("rate_app_date_firstlaunch", 0);
					editor.PutBoolean("rate_app_noshow", false);
					editor.Commit();
				}
				dialog.Dismiss();
			};
			layoutParent.AddView(buttonRemindLater);

			var buttonNo = new Button(context);
			buttonNo.Text = "No, thanks";
			buttonNo.Click += delegate
			{
				using (var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context))
				{
					var editor = prefs.Edit();
					editor.PutBoolean("rate_app_noshow", true);
					editor.Commit();
				}
				dialog.Dismiss();
			};
			layoutParent.AddView(buttonNo);

			dialog.SetContentView(layoutParent);
			dialog.Show();
		}

		private static void RateApp(Context context)
		{
			try
			{
				// The market: scheme opens the store app. When no activity handles it, the web
				// address is tried instead, and a failure there is ignored.
				Intent rateIntent = RateIntentForUrl("market://details", context.PackageName);
				context.StartActivity(rateIntent);
			}
			catch (ActivityNotFoundException)
			{
				try
				{
					Intent rateIntent = RateIntentForUrl("https://play.google.com/store/apps/details", context.PackageName);
					context.StartActivity(rateIntent);
				}
				catch
				{
					// do nothing
				}
			}
		}

		private static Intent RateIntentForUrl(string url, string appName)
		{
			Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(string.Format("{0}?id={1}", url, appName)));
			ActivityFlags flags = ActivityFlags.NoHistory | ActivityFlags.MultipleTask;
			// NewDocument is only available from Lollipop on, so earlier versions get
			// ClearWhenTaskReset instead.
			if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
			{
				flags |= ActivityFlags.NewDocument;
			}
			else
			{
				flags |= ActivityFlags.ClearWhenTaskReset;
			}
			intent.AddFlags(flags);

			return intent;
		}
	}
}
