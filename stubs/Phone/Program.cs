// The phone host: runs the app's launcher activity on the Android stand-in (stubs/Android), takes
// the commands listed in README.md's "Start" section from standard input and prints the screen after each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Gms.Ads;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Phone
{
    /// <summary>The phones of one run; they share one clock. Commands address the current phone.</summary>
    public class Phones
    {
        readonly string _folder;
        readonly Package _package = new Package(Assembly.Load("TicTacToe.Android"));
        readonly Dictionary<int, Android.Runtime.Phone> _phones = new Dictionary<int, Android.Runtime.Phone>();
        Android.Runtime.Phone _phone;

        public Phones(string folder)
        {
            _folder = folder;
            Clock.Reset();
            Address(1);
        }

        static void Main(string[] args)
        {
            var phones = new Phones(args.Length > 0 ? args[0] : "phone-data");
            Console.WriteLine(phones.Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    Console.WriteLine(phones.Run(line));
                }
                catch (Exception e)
                {
                    Console.WriteLine("the app crashed: " + e);
                }
            }
        }

        void Address(int number)
        {
            if (!_phones.TryGetValue(number, out _phone))
            {
                _phones[number] = _phone = new Android.Runtime.Phone(number, _package, _folder);
                _phone.Launch();
                Clock.Pass(0);
            }
        }

        /// <summary>Runs one command and returns the screen after it.</summary>
        public string Run(string command)
        {
            string[] words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string error = null;
            try
            {
                Do(words.FirstOrDefault() ?? "", words.Skip(1).ToArray());
                Clock.Pass(0);
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is FormatException || e is IndexOutOfRangeException || e is InvalidCastException)
            {
                error = $"{command}: {e.Message}";
            }
            return Screen() + (error == null ? "" : "\n! " + error);
        }

        void Do(string verb, string[] args)
        {
            Activity top = _phone.Top;
            Dialog dialog = _phone.TopDialog;
            switch (verb)
            {
                case "tap":
                    switch (View(string.Join(" ", args)))
                    {
                        case Button button:
                            button.Tap();
                            break;
                        default:
                            throw new ArgumentException("not a button");
                    }
                    break;
                case "touch":
                    View(args[0]).OnTouchEvent(new MotionEvent(float.Parse(args[1]), float.Parse(args[2])));
                    break;
                case "type":
                    ((EditText)View(args[0])).Text = string.Join(" ", args.Skip(1));
                    break;
                case "pick":
                    ((Spinner)View(args[0])).Pick(int.Parse(args[1]));
                    break;
                case "ok":
                case "cancel":
                    if (_phone.PermissionRequest != null)
                        _phone.AnswerPermissions(verb == "ok");
                    else
                    {
                        int which = verb == "ok" ? DialogClickEventArgs.Positive : DialogClickEventArgs.Negative;
                        if (!(dialog is AlertDialog alert) || !alert.Buttons.TryGetValue(which, out var button))
                            throw new ArgumentException("no such button");
                        button.Handler?.Invoke(alert, new DialogClickEventArgs());
                        alert.Dismiss();
                    }
                    break;
                case "item":
                    ((dialog as AlertDialog)?.ListView ?? throw new ArgumentException("no list")).Tap(int.Parse(args[0]));
                    break;
                case "back":
                    if (_phone.PermissionRequest != null)
                        _phone.AnswerPermissions(false);
                    else if (dialog != null)
                    {
                        dialog.Dismiss();
                        dialog.Fragment?.OnCancel(dialog);
                    }
                    else
                        top?.OnBackPressed();
                    break;
                case "up":
                    if (top is AppCompatActivity compat && compat.SupportActionBar.HomeAsUp)
                        compat.OnSupportNavigateUp();
                    break;
                case "home":
                    if (top == null)
                        _phone.Launch();
                    else
                        _phone.Home();
                    break;
                case "wait":
                    Clock.Pass(long.Parse(args[0]));
                    break;
                case "phone":
                    Address(int.Parse(args[0]));
                    break;
                case "":
                    break;
                default:
                    throw new ArgumentException("commands: tap ID, touch ID X Y, type ID TEXT, pick ID N, ok, cancel, item N, back, up, home, wait MS, phone N, quit");
            }
        }

        /// <summary>A view of the dialog on top, else of the activity, by its id name or its text.</summary>
        View View(string name)
        {
            var views = (_phone.TopDialog?.Content?.All() ?? Enumerable.Empty<View>()).Concat(_phone.Top?.Content?.All() ?? Enumerable.Empty<View>());
            return views.FirstOrDefault(v => _package.NameOf("Id", v.Id) == name)
                ?? views.FirstOrDefault(v => (v as TextView)?.Text == name)
                ?? throw new ArgumentException("no view " + name);
        }

        public string Screen()
        {
            var screen = new StringBuilder();
            Activity top = _phone.Top;
            if (top == null)
                screen.AppendLine($"== phone {_phone.Number}: the app is closed (home starts it) ==");
            else
            {
                string up = top is AppCompatActivity compat && compat.SupportActionBar.HomeAsUp ? " [up]" : "";
                screen.AppendLine($"== phone {_phone.Number}: {top.GetType().Name}{up} ({_package.NameOf("Style", top.Theme) ?? "default theme"}) ==");
                Describe(top.Content, screen);
            }
            if (_phone.PermissionRequest != null)
                screen.AppendLine("-- Allow TicTacToe to access this device's location? [Allow: ok] [Deny: cancel] --");
            else if (_phone.TopDialog is Dialog dialog)
            {
                screen.AppendLine(dialog.Title == null ? "-- dialog --" : $"-- dialog: {dialog.Title} --");
                if (dialog is AlertDialog alert)
                {
                    if (alert.Message != null)
                        screen.AppendLine(alert.Message);
                    if (alert.ListView?.Adapter is IListAdapter list)
                        for (int i = 0; i < list.Count; ++i)
                            screen.AppendLine($"item {i}: {list.GetItem(i)}");
                }
                Describe(dialog.Content, screen);
                if (dialog is AlertDialog buttons && buttons.Buttons.Count > 0)
                    screen.AppendLine(string.Join(" ", buttons.Buttons.OrderBy(b => -b.Key).Select(b => $"[{b.Value.Text}: {(b.Key == DialogClickEventArgs.Positive ? "ok" : "cancel")}]")));
                screen.AppendLine("--");
            }
            foreach (string shown in _phone.Shown)
                screen.AppendLine(shown);
            _phone.Shown.Clear();
            return screen.ToString().TrimEnd();
        }

        void Describe(View root, StringBuilder screen)
        {
            if (root == null)
                return;
            foreach (View view in root.All())
            {
                string id = _package.NameOf("Id", view.Id) ?? "-";
                string type = view.GetType().Name;
                switch (view)
                {
                    case SwitchCompat compound:
                        screen.AppendLine($"{id} {type} [{compound.Text}: {(compound.Checked ? "on" : "off")}]");
                        break;
                    case Button button:
                        screen.AppendLine($"{id} {type} [{button.Text}]");
                        break;
                    case TextView text:
                        screen.AppendLine($"{id} {type} \"{text.Text}\"");
                        break;
                    case Spinner spinner:
                        var items = Enumerable.Range(0, spinner.Adapter?.Count ?? 0).Select(i => i == spinner.Selection ? $"<{spinner.Adapter.GetItem(i)}>" : spinner.Adapter.GetItem(i).ToString());
                        screen.AppendLine($"{id} {type} {string.Join(" ", items)}");
                        break;
                    case AdView ad:
                        screen.AppendLine($"{id} {type} {(ad.Loaded ? "[ad]" : "")}");
                        break;
                    case ViewGroup:
                        break;
                    default:
                        screen.AppendLine($"{id} {type} {view.Width}x{view.Height}");
                        char[,] picture = view.Draw();
                        for (int row = 0; row < picture.GetLength(0); ++row)
                            screen.AppendLine("  " + new string(Enumerable.Range(0, picture.GetLength(1)).Select(c => picture[row, c]).ToArray()).TrimEnd());
                        break;
                }
            }
        }
    }
}
