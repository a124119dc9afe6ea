// Stand-in for the Android support libraries (Xamarin.Android.Support.v4, v7.AppCompat):
// AppCompatActivity, SwitchCompat, DialogFragment and its fragment manager. Written from the app's calls.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        internal FragmentManager Manager;

        public Android.App.Activity Activity => Manager?.Activity;

        public Bundle Arguments { get; set; }

        public Android.Content.Res.Resources Resources => Activity.Resources;

        public Android.App.Activity RequireActivity() => Activity;

        public virtual void OnAttach(Context context)
        {
        }
    }

    public class DialogFragment : Fragment
    {
        public Android.App.Dialog Dialog { get; private set; }

        public virtual Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new Android.App.Dialog(Activity);

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        /// <summary>
        /// Attaches, builds and shows the dialog at once, whereas Android's show only commits a
        /// transaction that runs later.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            manager.Fragments[tag] = this;
            Manager = manager;
            OnAttach(manager.Activity);
            Dialog = OnCreateDialog(null);
            Dialog.Fragment = this;
            Dialog.Show();
        }

        /// <summary>
        /// Closes the dialog but leaves the fragment registered under its tag, whereas Android's
        /// dismiss also removes the fragment.
        /// </summary>
        public void Dismiss() => Dialog.Dismiss();
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly Android.App.Activity Activity;
        internal readonly Dictionary<string, Fragment> Fragments = new Dictionary<string, Fragment>();

        internal FragmentManager(Android.App.Activity activity) => Activity = activity;

        public Fragment FindFragmentByTag(string tag) => Fragments.GetValueOrDefault(tag);

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal void Remove(Fragment fragment)
        {
            foreach (string tag in Fragments.Where(f => f.Value == fragment).Select(f => f.Key).ToList())
                Fragments.Remove(tag);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager _manager;
        readonly List<Fragment> _removed = new List<Fragment>();

        internal FragmentTransaction(FragmentManager manager) => _manager = manager;

        public FragmentTransaction Remove(Fragment fragment)
        {
            _removed.Add(fragment);
            return this;
        }

        public int Commit()
        {
            foreach (Fragment fragment in _removed)
            {
                _manager.Remove(fragment);
                (fragment as DialogFragment)?.Dialog?.Dismiss();
            }
            // Always 0 here, whereas Android returns a negative number when the transaction was
            // not added to the back stack.
            return 0;
        }
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        internal bool HomeAsUp;

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
    }

    public class AppCompatActivity : Android.App.Activity
    {
        V4.App.FragmentManager _fragmentManager;

        public ActionBar SupportActionBar { get; } = new ActionBar();

        public V4.App.FragmentManager SupportFragmentManager => _fragmentManager ??= new V4.App.FragmentManager(this);

        public virtual bool OnSupportNavigateUp() => false;
    }
}

namespace Android.Support.V7.Widget
{
    public class SwitchCompat : Android.Widget.CompoundButton
    {
        internal SwitchCompat(Context context) : base(context)
        {
        }
    }
}
