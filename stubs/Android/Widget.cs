// Stand-in for Android.Widget (Mono.Android): the widgets that the app's layouts and code use.
// Written from the app's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        string _text;

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                OnTextSet();
            }
        }

        internal virtual void OnTextSet()
        {
        }

        /// <summary>The character screen lays no padding out.</summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public event EventHandler Click;

        internal virtual void Tap() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class CompoundButton : Button
    {
        bool _checked;

        internal CompoundButton(Context context) : base(context)
        {
        }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        internal override void Tap() => Checked = !Checked;

        public class CheckedChangeEventArgs : EventArgs
        {
            internal CheckedChangeEventArgs(bool isChecked) => IsChecked = isChecked;

            public bool IsChecked { get; }
        }
    }

    public class EditText : TextView
    {
        internal EditText(Context context) : base(context)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        internal override void OnTextSet() => TextChanged?.Invoke(this, new TextChangedEventArgs(Text));
    }

    public enum Orientation
    {
        Vertical = 1
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        public void AddView(View child) => Children.Add(child);
    }

    public interface IListAdapter
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);
    }

    public class ArrayAdapter : Java.Lang.Object, IListAdapter
    {
        readonly List<Java.Lang.Object> _items;

        public ArrayAdapter(Context context, int textViewResourceId, IList objects) =>
            _items = objects.Cast<object>().Select(o => (Java.Lang.Object)o.ToString()).ToList();

        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId) =>
            new ArrayAdapter(context, textViewResId, context.Resources.GetStringArray(textArrayResId));

        /// <summary>The character screen shows the items the same way in the list and the drop-down.</summary>
        public void SetDropDownViewResource(int resource)
        {
        }

        public int Count => _items.Count;

        public Java.Lang.Object GetItem(int position) => _items[position];

        public void Add(Java.Lang.Object @object) => _items.Add(@object);

        public void Remove(Java.Lang.Object @object) => _items.Remove(@object);

        public void Clear() => _items.Clear();
    }

    public class AdapterView : ViewGroup
    {
        internal AdapterView(Context context) : base(context)
        {
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            internal ItemSelectedEventArgs(int position) => Position = position;

            public int Position { get; }
        }

        public class ItemClickEventArgs : EventArgs
        {
            internal ItemClickEventArgs(int position) => Position = position;

            public int Position { get; }
        }
    }

    public class Spinner : AdapterView
    {
        internal int Selection;

        internal Spinner(Context context) : base(context)
        {
        }

        public IListAdapter Adapter { get; set; }

        /// <summary>
        /// Unlike Android, where a changed selection is reported to the ItemSelected listener,
        /// setting it here raises no event; only Pick does.
        /// </summary>
        public void SetSelection(int position) => Selection = position;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        internal void Pick(int position)
        {
            SetSelection(position);
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }
    }

    public class ListView : AdapterView
    {
        internal ListView(Context context) : base(context)
        {
        }

        internal IListAdapter Adapter;

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal void Tap(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        readonly Context _context;
        readonly string _text;

        Toast(Context context, string text)
        {
            _context = context;
            _text = text;
        }

        /// <summary>
        /// The duration is ignored.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text);

        /// <summary>
        /// Nothing is drawn, unlike on Android; the text is added to the phone's shown lines, which
        /// the host prints under the next screen.
        /// </summary>
        public void Show() => _context.Phone.Shown.Add("toast: " + _text);
    }
}
