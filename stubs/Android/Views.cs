// Stand-in for Android.Views (Mono.Android): views built from the app's layouts, measured against
// the 1080 × 1920 screen, drawn by the phone host on a character canvas. Written from the app's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        internal const int ScreenWidth = 1080;
        internal const int ScreenHeight = 1920;
        internal readonly Context Context;
        internal readonly List<View> Children = new List<View>();
        internal int Id;
        internal int Width;
        internal int Height;
        internal bool Dirty = true;
        internal char[,] Picture;

        internal View(Context context) => Context = context;

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyle) : this(context)
        {
        }

        public void Invalidate() => Dirty = true;

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            Width = measuredWidth;
            Height = measuredHeight;
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        internal void Layout()
        {
            foreach (View view in All())
            {
                // Each view is measured alone against the whole screen with AtMost, unlike
                // Android, where parents pass specs derived from their own size and layout
                // parameters.
                view.OnMeasure(MeasureSpec.Make(ScreenWidth, MeasureSpecMode.AtMost), MeasureSpec.Make(ScreenHeight, MeasureSpecMode.AtMost));
                // Android calls OnSizeChanged only when the size changes and passes the previous
                // size; here it runs on every Layout with old sizes of zero.
                view.OnSizeChanged(view.Width, view.Height, 0, 0);
            }
        }

        internal char[,] Draw()
        {
            if (Dirty || Picture == null)
            {
                var canvas = new Canvas(Width, Height);
                OnDraw(canvas);
                Picture = canvas.Grid;
                Dirty = false;
            }
            return Picture;
        }

        internal IEnumerable<View> All() => Children.SelectMany(c => c.All()).Prepend(this);

        internal View Find(int id) => All().FirstOrDefault(v => v.Id == id);

        public static class MeasureSpec
        {
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));

            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;

            internal static int Make(int size, MeasureSpecMode mode) => size | (int)mode;
        }
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1 << 30,
        AtMost = unchecked((int)0x80000000)
    }

    public class ViewGroup : View
    {
        internal ViewGroup(Context context) : base(context)
        {
        }
    }

    public enum MotionEventActions
    {
        Down = 0
    }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float _x;
        readonly float _y;

        internal MotionEvent(float x, float y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Every event reports Down, whereas Android also sends Move and Up for a gesture.
        /// </summary>
        public MotionEventActions Action => MotionEventActions.Down;

        public float GetX() => _x;

        public float GetY() => _y;
    }

    /// <summary>Builds the views of Resources/layout/NAME.xml: the element's last name part names the view class.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly App.Activity _activity;

        internal LayoutInflater(App.Activity activity) => _activity = activity;

        public View Inflate(int resource, ViewGroup root) =>
            Build(_activity.Phone.Package.Load("layout." + _activity.Phone.Package.NameOf("Layout", resource) + ".xml"));

        View Build(XElement element)
        {
            Package package = _activity.Phone.Package;
            string name = element.Name.LocalName.Split('.').Last();
            Type type = typeof(View).Assembly.GetTypes().Concat(package.Assembly.GetTypes())
                .Single(t => t.Name == name && typeof(View).IsAssignableFrom(t));
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            ConstructorInfo plain = type.GetConstructor(any, new[] { typeof(Context) });
            View view = (View)(plain != null
                ? plain.Invoke(new object[] { _activity })
                : type.GetConstructor(any, new[] { typeof(Context), typeof(IAttributeSet) }).Invoke(new object[] { _activity, null }));

            // Only android:id and android:text are read, and root is ignored; Android also applies
            // the other attributes and can attach the views to root.
            string id = (string)element.Attribute(Package.AndroidNs + "id");
            if (id != null)
                view.Id = package.IdOf("Id", id.Split('/').Last());
            string text = (string)element.Attribute(Package.AndroidNs + "text");
            if (text != null && view is TextView textView)
                textView.Text = text.StartsWith("@string/") ? package.String(text.Substring(8)) : text;
            view.Children.AddRange(element.Elements().Select(Build));
            return view;
        }
    }
}
