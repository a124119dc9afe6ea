/*
 * Runs the start screen: the saved theme is applied before the layout is built, an
 * AutoPlayController tied to the board view is resumed and paused along with the activity, and
 * each button starts a game or settings activity. Game activities get the current settings copied
 * from the default shared preferences into intent extras, and streak and two-player games are
 * started for a result. A result that comes back Ok with data becomes one or two text lines for a
 * StreakReportActivity. Nearby modes first need a stored nickname, which EnterNicknameFragment
 * asks for and hands back through OnEnterNickname.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Support.V7.App;
using Android.Widget;

namespace TicTacToe
{
    [Activity(Label = "TicTacToe", MainLauncher = true)]
    public class MainActivity : AppCompatActivity, EnterNicknameFragment.EnterNicknameListener
    {
        /// <summary>
        /// Request codes tell results apart in OnActivityResult, where any code other than
        /// RequestStreak is read as a two-player result.
        /// </summary>
        private const int RequestStreak = 1;
        private const int RequestTwoPlayers = 2;
        /// <summary>
        /// Theme name applied in OnCreate; OnRestart compares the stored setting against it, and it
        /// is passed on to the report screen.
        /// </summary>
        private string _theme;
        private AutoPlayController _autoPlayController;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The theme must be chosen before base.OnCreate and SetContentView so the inflated
            // views use it; a value other than Dark or Light leaves the activity's default theme.
            using (var sharedPref = PreferenceManager.GetDefaultSharedPreferences(this))
                _theme = sharedPref.GetString("settings_theme", "Dark");
            if (_theme == "Dark")
                SetTheme(Resource.Style.Theme_TicTacToeDark);
            else if (_theme == "Light")
                SetTheme(Resource.Style.Theme_TicTacToeLight);

            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main);
            RateThisApp.OnAppLaunched(this);

            _autoPlayController = new AutoPlayController(FindViewById<TicTacToeView>(Resource.Id.ticTacToeView));

            // The argument is a time limit in minutes, and 0 means none: OnActivityResult prints
            // "in N min" only when the returned stop_after is above 0.
            FindViewById<Button>(Resource.Id.buttonPlay).Click += (sender, e) => StartStreak(0);
            FindViewById<Button>(Resource.Id.buttonPlayOneMinute).Click += (sender, e) => StartStreak(1);
            FindViewById<Button>(Resource.Id.buttonTwoPlayers).Click += (sender, e) => StartTwoPlayers(P2Mode.SameDevice);
            FindViewById<Button>(Resource.Id.buttonCreateGame).Click += (sender, e) => StartNearby(P2Mode.CreateGame);
            FindViewById<Button>(Resource.Id.buttonJoinGame).Click += (sender, e) => StartNearby(P2Mode.JoinGame);
            FindViewById<Button>(Resource.Id.buttonSettings).Click += (sender, e) => StartActivity(new Intent(this, typeof(SettingsActivity)));
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            using (var sharedPref = PreferenceManager.GetDefaultSharedPreferences(this))
            {
                // If the theme setting changed while another activity was on top, the activity is
                // rebuilt so OnCreate applies the new theme.
                if (sharedPref.GetString("settings_theme", "Dark") != _theme)
                    Recreate();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            _autoPlayController.Resume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _autoPlayController.Pause();
        }

        /// <summary>
        /// Builds the intent every game activity starts with, using defaults Dark, animation on,
        /// pause after 10 and no nickname when a setting was never saved.
        /// </summary>
        private Intent GameIntent(Type activityType)
        {
            var intent = new Intent(this, activityType);
            using (var sharedPref = PreferenceManager.GetDefaultSharedPreferences(this))
            {
                intent.PutExtra("settings_theme", sharedPref.GetString("settings_theme", "Dark"));
                intent.PutExtra("settings_animation", sharedPref.GetBoolean("settings_animation", true));
                intent.PutExtra("settings_pause_after", sharedPref.GetInt("settings_pause_after", 10));
                intent.PutExtra("settings_nickname", sharedPref.GetString("settings_nickname", null));
            }
            return intent;
        }

        private void StartStreak(int minutes) =>
            StartActivityForResult(GameIntent(typeof(TicTacToeActivity)).PutExtra("stop_after", minutes), RequestStreak);

        private void StartTwoPlayers(P2Mode mode) =>
            StartActivityForResult(GameIntent(typeof(TicTacToe2PActivity)).PutExtra("p2_mode", (int)mode), RequestTwoPlayers);

        /// <summary>
        /// Nearby modes need a nickname; with none saved, the fragment asks for one and the game
        /// starts later from OnEnterNickname instead of here.
        /// </summary>
        private void StartNearby(P2Mode mode)
        {
            using (var sharedPref = PreferenceManager.GetDefaultSharedPreferences(this))
            {
                if (string.IsNullOrEmpty(sharedPref.GetString("settings_nickname", null)))
                    new EnterNicknameFragment(mode).Show(SupportFragmentManager, "EnterNickname");
                else
                    StartTwoPlayers(mode);
            }
        }

        /// <summary>
        /// An empty or null nickname does nothing, so the game is not started; otherwise the name
        /// is committed before StartTwoPlayers, so GameIntent reads it into the settings_nickname
        /// extra.
        /// </summary>
        public void OnEnterNickname(string nickname, P2Mode mode)
        {
            if (string.IsNullOrEmpty(nickname))
                return;
            using (var sharedPref = PreferenceManager.GetDefaultSharedPreferences(this))
            {
                var editor = sharedPref.Edit();
                editor.PutString("settings_nickname", nickname);
                editor.Commit();
            }
            StartTwoPlayers(mode);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // A cancelled game (for example left with Back) or one that returns no data shows no
            // report.
            if (resultCode != Result.Ok || data == null)
                return;

            var report = new Intent(this, typeof(StreakReportActivity));
            report.PutExtra("settings_theme", _theme);
            int games;
            if (requestCode == RequestStreak)
            {
                games = data.GetIntExtra("draws_count", 0);
                int minutes = data.GetIntExtra("stop_after", 0);
                // For example 7 draws with stop_after 1 gives "Draw streak: 7 in 1 min", and with
                // stop_after 0 gives "Draw streak: 7".
                report.PutExtra("line1", minutes > 0 ? $"Draw streak: {games} in {minutes} min" : $"Draw streak: {games}");
                // The average is shown only when at least one draw happened; N2 prints 1.5 as
                // "1.50s".
                if (games > 0)
                    report.PutExtra("line2", $"Average time per move: {data.GetFloatExtra("avg_time", 0):N2}s");
            }
            else
            {
                // Two-player activities supply their own report lines, which are passed through
                // unchanged.
                games = data.GetIntExtra("games_played", 0);
                report.PutExtra("line1", data.GetStringExtra("line1"));
                report.PutExtra("line2", data.GetStringExtra("line2"));
            }
            // The interstitial ad is requested only after 5 or more games; for example 4 draws
            // gives false.
            report.PutExtra("show_interstitial_ad", games >= 5);
            StartActivity(report);
        }
    }
}
