// Stand-in for Android.App (Mono.Android): activities and dialogs, run by the phone in
// Android.Runtime. Written from the app's calls.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public bool MainLauncher { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Activity : Context
    {
        internal Life Life;
        internal int Theme;
        internal View Content;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;

        public Intent Intent { get; set; }

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnRestart()
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public void SetContentView(int layoutResID)
        {
            Content = LayoutInflater.Inflate(layoutResID, null);
            Content.Layout();
        }

        public T FindViewById<T>(int id) where T : View => (T)Content?.Find(id);

        /// <summary>
        /// This stub only stores the id, unlike Android, where the theme also styles the views
        /// inflated afterwards.
        /// </summary>
        public void SetTheme(int resid) => Theme = resid;

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish() => Phone.Finish(this);

        public void StartActivityForResult(Intent intent, int requestCode) => Phone.Start(this, intent, requestCode);

        /// <summary>Like Android, the new instance is made after the current callback returns.</summary>
        public void Recreate() => Clock.Post(0, () => Phone.Recreate(this));

        public Permission CheckSelfPermission(string permission) => Phone.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        public void RequestPermissions(string[] permissions, int requestCode) => Phone.RequestPermissions(this, permissions, requestCode);
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal readonly Activity Owner;
        internal string Title;
        internal View Content;
        internal Support.V4.App.DialogFragment Fragment;

        public Dialog(Context context) => Owner = (Activity)context;

        public void SetTitle(string title) => Title = title;

        public void SetContentView(View view) => Content = view;

        public void Show() => Owner.Phone.Dialogs.Add(this);

        public void Dismiss()
        {
            Owner.Phone.Dialogs.Remove(this);
            Fragment?.Manager.Remove(Fragment);
        }

        public T FindViewById<T>(int id) where T : View => (T)Content?.Find(id);
    }

    public class AlertDialog : Dialog
    {
        internal string Message;
        internal readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons =
            new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

        AlertDialog(Context context) : base(context)
        {
        }

        public ListView ListView { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog;

            public Builder(Context context) => _dialog = new AlertDialog(context);

            public Builder SetTitle(int titleId)
            {
                _dialog.Title = _dialog.Owner.Resources.GetString(titleId);
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            public Builder SetView(View view)
            {
                _dialog.Content = view;
                return this;
            }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogClickEventArgs.Positive, textId, handler);

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogClickEventArgs.Negative, textId, handler);

            Builder SetButton(int which, int textId, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Buttons[which] = (_dialog.Owner.Resources.GetString(textId), handler);
                return this;
            }

            /// <summary>The list shows the adapter's items as they are; a tap raises the list's ItemClick.</summary>
            public Builder SetAdapter(IListAdapter adapter, IDialogInterfaceOnClickListener listener)
            {
                _dialog.ListView = new ListView(_dialog.Owner) { Adapter = adapter };
                return this;
            }

            public AlertDialog Create() => _dialog;
        }
    }
}
