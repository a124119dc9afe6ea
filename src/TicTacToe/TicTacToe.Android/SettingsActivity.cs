/*
 * Shows a settings screen for theme, move animation, pause interval and nickname, all kept in the
 * app's default shared preferences. OnCreate reads the stored values first, so the theme can be
 * applied before the base call and before the layout is inflated. It then fills each control and
 * only afterwards attaches that control's change handler. Each handler reads the current stored
 * value and writes and commits only when the new value differs; the theme handler also recreates
 * the activity so the new theme takes effect.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Preferences;
using Android.Support.V7.App;
using Android.Text;
using Android.Content;
using Android.Support.V7.Widget;

namespace TicTacToe
{
    [Activity(Label = "Settings")]
    public class SettingsActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The values are copied out of the preferences here so the preferences object can be
            // disposed before any view exists.
            string theme;
            string nickname;
            bool switchAnimationValue;
            int pauseAfterValue;
            using (var sharedPref = PreferenceManager.GetDefaultSharedPreferences(this))
            {
                // These are the defaults used when nothing is stored yet: the "Dark" theme,
                // animation on, a pause every 10 draws, and no nickname.
                theme = sharedPref.GetString("settings_theme", "Dark");
                switchAnimationValue = sharedPref.GetBoolean("settings_animation", true);
                pauseAfterValue = sharedPref.GetInt("settings_pause_after", 10);
                nickname = sharedPref.GetString("settings_nickname", null);
            }
            // SetTheme must run before base.OnCreate and SetContentView, or the inflated views
            // keep the default theme; any value other than "Dark" or "Light" leaves the default
            // theme.
            if (theme == "Dark")
                SetTheme(Resource.Style.Theme_TicTacToeDark);
            else if (theme == "Light")
                SetTheme(Resource.Style.Theme_TicTacToeLight);

            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.settings_layout);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            var spinnerTheme = FindViewById<Spinner>(Resource.Id.spinnerTheme);
            var adapterTheme = ArrayAdapter.CreateFromResource(this, Resource.Array.currentTheme, Android.Resource.Layout.SimpleListItem1);
            adapterTheme.SetDropDownViewResource(Android.Resource.Layout.SimpleExpandableListItem1);
            spinnerTheme.Adapter = adapterTheme;
            // The spinner is positioned on the stored theme; an unknown or missing value selects
            // the first entry.
            spinnerTheme.SetSelection(GetPositionInAdapter(adapterTheme, theme));
            spinnerTheme.ItemSelected += ThemeSpinner_ItemSelected;

            var switchAnimation = FindViewById<SwitchCompat>(Resource.Id.switchAnimation);
            switchAnimation.Checked = switchAnimationValue;
            switchAnimation.CheckedChange += SwitchAnimation_CheckedChange;

            var spinnerPauseAfter = FindViewById<Spinner>(Resource.Id.spinnerPauseAfter);
            var adapterPauseAfter = ArrayAdapter.CreateFromResource(this, Resource.Array.pauseAfterDraws, Android.Resource.Layout.SimpleListItem1);
            adapterPauseAfter.SetDropDownViewResource(Android.Resource.Layout.SimpleExpandableListItem1);
            spinnerPauseAfter.Adapter = adapterPauseAfter;
            // The stored number is matched as text against the pauseAfterDraws entries, so 10
            // selects the entry whose text is "10".
            spinnerPauseAfter.SetSelection(GetPositionInAdapter(adapterPauseAfter, pauseAfterValue));
            spinnerPauseAfter.ItemSelected += PauseAfterSpinner_ItemSelected;

            var editText = FindViewById<EditText>(Resource.Id.editTextNickname);
            editText.Text = nickname;
            editText.TextChanged += EditTextNickname_TextChanged;
        }

        /// <summary>
        /// Handles the up arrow enabled in OnCreate by closing the screen; returning true marks the
        /// navigation as handled.
        /// </summary>
        public override bool OnSupportNavigateUp()
        {
            Finish();
            return true;
        }

        /// <summary>
        /// Stores the chosen theme name and recreates the activity so that OnCreate applies it.
        /// </summary>
        void ThemeSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var spinner = FindViewById<Spinner>(Resource.Id.spinnerTheme);
            var value = spinner.Adapter.GetItem(e.Position).ToString();
            using (var sharedPref = PreferenceManager.GetDefaultSharedPreferences(this))
            {
                // Comparing with the stored value stops the selection event that follows each
                // recreate from recreating again. With nothing stored, the default here is null,
                // so the first selection event writes the value and recreates once.
                if (sharedPref.GetString("settings_theme", null) != value)
                {
                    var editor = sharedPref.Edit();
                    editor.PutString("settings_theme", value);
                    // Commit writes synchronously, so the recreated activity reads the new theme.
                    editor.Commit();
                    Recreate();
                }
            }
        }

        void SwitchAnimation_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            bool value = e.IsChecked;
            using (var sharedPref = PreferenceManager.GetDefaultSharedPreferences(this))
            {
                if (sharedPref.GetBoolean("settings_animation", true) != value)
                {
                    var editor = sharedPref.Edit();
                    editor.PutBoolean("settings_animation", value);
                    editor.Commit();
                }
            }
        }

        /// <summary>
        /// Entries are parsed as integers, so the pauseAfterDraws array must hold only numeric text
        /// or int.Parse throws.
        /// </summary>
        void PauseAfterSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var spinner = FindViewById<Spinner>(Resource.Id.spinnerPauseAfter);
            var value = int.Parse(spinner.Adapter.GetItem(e.Position).ToString());
            using (var sharedPref = PreferenceManager.GetDefaultSharedPreferences(this))
            {
                if (sharedPref.GetInt("settings_pause_after", 10) != value)
                {
                    var editor = sharedPref.Edit();
                    editor.PutInt("settings_pause_after", value);
                    editor.Commit();
                }
            }
        }

        /// <summary>
        /// Searches the entries in order for one whose text equals value; it returns 0 when none
        /// matches, so the spinner falls back to its first entry.
        /// </summary>
        int GetPositionInAdapter(ArrayAdapter adapter, string value)
        {
            var count = adapter.Count;
            for (int i = 0; i < count; i++)
                if (adapter.GetItem(i).ToString() == value)
                    return i;
            return 0;
        }

        /// <summary>
        /// Compares the value's decimal text, so 5 matches an entry "5" but not "05".
        /// </summary>
        int GetPositionInAdapter(ArrayAdapter adapter, int value)
        {
            var count = adapter.Count;
            var valueString = value.ToString();
            for (int i = 0; i < count; i++)
                if (adapter.GetItem(i).ToString() == valueString)
                    return i;
            return 0;
        }

        /// <summary>
        /// Saves the nickname on every text change, so each keystroke commits; clearing the field
        /// stores an empty string rather than removing the key.
        /// </summary>
        void EditTextNickname_TextChanged(object sender, TextChangedEventArgs e)
        {
            var value = e.Text.ToString();
            using (var sharedPref = PreferenceManager.GetDefaultSharedPreferences(this))
            {
                if (sharedPref.GetString("settings_nickname", null) != value)
                {
                    var editor = sharedPref.Edit();
                    editor.PutString("settings_nickname", value);
                    editor.Commit();
                }
            }

        }

    }
}
