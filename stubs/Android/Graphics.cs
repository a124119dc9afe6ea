// Stand-in for Android.Graphics (Mono.Android): a canvas that plots lines and arcs into a
// character grid, one character for 30 × 60 pixels. Written from the app's calls.
using System;

namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object
    {
        const int CellWidth = 30;
        const int CellHeight = 60;
        internal readonly char[,] Grid;

        internal Canvas(int width, int height)
        {
            Grid = new char[Math.Max(1, height / CellHeight), Math.Max(1, width / CellWidth)];
            for (int row = 0; row < Grid.GetLength(0); ++row)
                for (int column = 0; column < Grid.GetLength(1); ++column)
                    Grid[row, column] = ' ';
        }

        void Plot(double x, double y, char c)
        {
            int row = (int)Math.Floor(y / CellHeight), column = (int)Math.Floor(x / CellWidth);
            if (row >= 0 && column >= 0 && row < Grid.GetLength(0) && column < Grid.GetLength(1))
                Grid[row, column] = c;
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            float dx = stopX - startX, dy = stopY - startY;
            // The paint's color and stroke width are ignored, unlike Android; each line is plotted
            // as one character chosen by its slope.
            char c = Math.Abs(dy) * 2 < Math.Abs(dx) ? '-' : Math.Abs(dx) * 2 < Math.Abs(dy) ? '|' : dx * dy > 0 ? '\\' : '/';
            int steps = (int)(Math.Max(Math.Abs(dx), Math.Abs(dy)) / 5) + 1;
            for (int i = 0; i <= steps; ++i)
                Plot(startX + dx * i / steps, startY + dy * i / steps, c);
        }

        public void DrawArc(float left, float top, float right, float bottom, float startAngle, float sweepAngle, bool useCenter, Paint paint)
        {
            // Paint and useCenter are ignored, unlike Android, which joins the arc's ends to the
            // center as a wedge when useCenter is true.
            for (float angle = startAngle; angle <= startAngle + sweepAngle; angle += 3)
            {
                double radians = angle * Math.PI / 180;
                Plot((left + right) / 2 + (right - left) / 2 * Math.Cos(radians), (top + bottom) / 2 + (bottom - top) / 2 * Math.Sin(radians), 'o');
            }
        }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }

        public float StrokeWidth { get; set; }

        /// <summary>The character grid draws every style alike.</summary>
        public void SetStyle(Style style)
        {
        }

        public class Style : Java.Lang.Object
        {
            public static readonly Style Stroke = new Style();
        }
    }

    public struct Color
    {
        readonly uint _argb;

        Color(uint argb) => _argb = argb;

        public static Color Gray => new Color(0xFF808080);

        public static Color CadetBlue => new Color(0xFF5F9EA0);

        public static Color IndianRed => new Color(0xFFCD5C5C);
    }
}
