/*
 * Reuses StreakReportActivity as a pause screen by writing fixed lines, and an ad flag taken from
 * odd_pause, into its own intent before the base OnCreate runs.
 */
using Android.App;
using Android.OS;

namespace TicTacToe
{
    [Activity(Label = "Pause")]
    public class PauseActivity : StreakReportActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Intent.PutExtra("line1", "Pause");
            Intent.PutExtra("line2", "Take a breath, then continue the streak");
            Intent.PutExtra("show_interstitial_ad", Intent.GetBooleanExtra("odd_pause", false));
            base.OnCreate(savedInstanceState);
        }
    }
}
