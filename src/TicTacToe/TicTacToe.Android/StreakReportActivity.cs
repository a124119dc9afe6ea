/*
 * Shows the result of a finished draw streak: two text lines passed in the intent, two banner ads
 * and, when the intent asks for it, a full-screen interstitial ad. The interstitial is requested
 * in OnCreate; when it has not loaded yet, TryAgain keeps polling on the main thread until it can
 * be shown.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Gms.Ads;
using System;

namespace TicTacToe
{
    [Activity(Label = "StreakReportActivity")]
    public class StreakReportActivity : Activity
    {
        private InterstitialAd _interstitialAd;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Restore theme from settings
            string theme = Intent.GetStringExtra("settings_theme");
            if (theme == "Dark")
                SetTheme(Resource.Style.Theme_TicTacToeDark);
            else if (theme == "Light")
                SetTheme(Resource.Style.Theme_TicTacToeLight);

            base.OnCreate(savedInstanceState);

            // The layout is set only after the theme and base.OnCreate, so its views pick up the
            // chosen theme.
            SetContentView(Resource.Layout.activity_streakreport);

            // Update UI with result
            FindViewById<TextView>(Resource.Id.textView_line1).Text = Intent.GetStringExtra("line1");
            FindViewById<TextView>(Resource.Id.textView_line2).Text = Intent.GetStringExtra("line2");

            // Close button
            FindViewById<Button>(Resource.Id.buttonContinue).Click += (sender, e) => Finish();

            FindViewById<AdView>(Resource.Id.adview1).LoadAd(new AdRequest.Builder().Build());
            FindViewById<AdView>(Resource.Id.adview2).LoadAd(new AdRequest.Builder().Build());

            if (Intent.GetBooleanExtra("show_interstitial_ad", false))
            {
                _interstitialAd = new InterstitialAd(this);
                _interstitialAd.AdUnitId = Resources.GetString(Resource.String.admob_interstitial_id);
                _interstitialAd.LoadAd(new AdRequest.Builder().Build());

                // LoadAd works asynchronously, so right after the request the ad is usually not
                // loaded yet.
                if (_interstitialAd.IsLoaded)
                    _interstitialAd.Show();
                else
                    TryAgain();
            }
        }

        /// <summary>
        /// Checks every 10 ms on the main looper and reposts itself until the ad reports loaded,
        /// then shows it; each round creates its own handler and disposes it afterwards.
        /// </summary>
        private void TryAgain()
        {
            var handler = new Handler(Looper.MainLooper);
            handler.PostDelayed(new Action(() =>
            {
                if (_interstitialAd.IsLoaded)
                    _interstitialAd.Show();
                else
                    TryAgain();
                handler.Dispose();
            }), 10);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The interstitial exists only when the intent requested it, hence the
            // null-conditional call.
            _interstitialAd?.Dispose();
        }
    }
}
