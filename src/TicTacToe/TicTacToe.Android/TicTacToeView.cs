/*
 * Draws a 3 by 3 board from a Board, turns taps into cell coordinates, and animates moves and game
 * ends. The owning activity sets Board, calls AnimateMove or AnimateGameFinished, and waits for
 * AnimateFinished. That event fires once per call after its delays elapse, or right away when
 * animation is off. Drawing reads _animationStep and the animated cell to draw the newest mark in
 * stages. Paints and sizes are set up in OnSizeChanged before any drawing.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Util;
using TicTacToeLogic;

namespace TicTacToe
{
    public class TicTacToeView : View
    {
        /// <summary>
        /// Milliseconds between animation frames.
        /// </summary>
        private const int AnimationDelay = 40;
        /// <summary>
        /// Frames per move; step 4 draws the complete mark.
        /// </summary>
        private const int AnimationMoveSteps = 4;
        private Paint _paintBoardLine;
        private Paint _paintX;
        private Paint _paintO;
        private float _squareSize;
        private float _boardWidth;
        private float _boardHeight;
        /// <summary>
        /// -1 means no animation is running; values 0 to 4 select how much of the mark at
        /// _animationMoveX, _animationMoveY is drawn.
        /// </summary>
        private int _animationStep;
        private int _animationMoveX;
        private int _animationMoveY;
        private Board _board;

        public event EventHandler<UserClickedBoardEventArgs> UserClickedBoard;
        public event EventHandler AnimateFinished;

        public bool AnimationEnabled { get; set; }

        /// <summary>
        /// Write-only; the view keeps the reference and reads the caller's board on every draw.
        /// </summary>
        public Board Board { set => _board = value; }

        public TicTacToeView(Context context, IAttributeSet attrs)
            : base(context, attrs) => Initialize();

        public TicTacToeView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle) => Initialize();

        private void Initialize() => _animationStep = -1;

        /// <summary>
        /// Redraws after 40 ms so the winning line appears, then raises AnimateFinished after 500
        /// ms for a draw or 3000 ms for a win.
        /// </summary>
        public void AnimateGameFinished()
        {
            var handler = new Android.OS.Handler(Android.OS.Looper.MainLooper);
            handler.PostDelayed(new Action(() =>
            {
                Invalidate();
            }), AnimationDelay);
            handler.PostDelayed(new Action(() =>
            {
                AnimateFinished?.Invoke(this, null);
                handler.Dispose();
            }), _board.Winner == Board.NoPlayer ? 500 : 3000);
        }

        /// <summary>
        /// With animation on, step 0 leaves the new mark blank, since DrawSquare has no case 0.
        /// Posts at 40, 80, 120 and 160 ms then raise the step to 4. At 200 ms the step returns to
        /// -1 and AnimateFinished fires. Without animation the event fires synchronously, before
        /// this method returns.
        /// </summary>
        public void AnimateMove(int x, int y)
        {
            if (AnimationEnabled)
            {
                var handler = new Android.OS.Handler(Android.OS.Looper.MainLooper);
                _animationMoveX = x;
                _animationMoveY = y;
                _animationStep = 0;
                for (int i = 1; i <= AnimationMoveSteps; i++)
                    handler.PostDelayed(new Action(() =>
                    {
                        // Keeps the step within 0 to 4, so a tick that runs after the step was
                        // reset to -1 changes nothing.
                        if (_animationStep > -1 && _animationStep < AnimationMoveSteps)
                            _animationStep++;
                        Invalidate();
                    }), i * AnimationDelay);
                handler.PostDelayed(new Action(() =>
                {
                    _animationStep = -1;
                    AnimateFinished?.Invoke(this, null);
                    handler.Dispose();
                }), 200);
            }
            else
            {
                Invalidate();
                AnimateFinished?.Invoke(this, null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _paintBoardLine.Dispose();
            _paintX.Dispose();
            _paintO.Dispose();
        }

        /// <summary>
        /// Keeps the view square when a dimension is only bounded. If both are AtMost, both take
        /// the smaller size; if one side is exact, the other takes the smaller of the two. Any
        /// other combination uses the default measurement.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var widthMode = MeasureSpec.GetMode(widthMeasureSpec);
            var widthSize = MeasureSpec.GetSize(widthMeasureSpec);
            var heightMode = MeasureSpec.GetMode(heightMeasureSpec);
            var heightSize = MeasureSpec.GetSize(heightMeasureSpec);

            if (widthMode == MeasureSpecMode.AtMost && heightMode == MeasureSpecMode.AtMost)
            {
                var size = Math.Min(widthSize, heightSize);
                SetMeasuredDimension(size, size);
            }
            else if (widthMode == MeasureSpecMode.Exactly && heightMode == MeasureSpecMode.AtMost)
                SetMeasuredDimension(widthSize, Math.Min(widthSize, heightSize));
            else if (widthMode == MeasureSpecMode.AtMost && heightMode == MeasureSpecMode.Exactly)
                SetMeasuredDimension(Math.Min(widthSize, heightSize), heightSize);
            else
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            // Cells are sized from the width only; for example, a width of 900 gives squares of
            // 300 pixels.
            _squareSize = w / Board.Width;
            _boardWidth = w;
            _boardHeight = h;
            // The paints are created here, so drawing relies on a size change having happened
            // first.
            _paintBoardLine = new Paint
            {
                Color = Color.Gray
            };
            _paintX = new Paint
            {
                Color = Color.CadetBlue
            };
            _paintO = new Paint
            {
                Color = Color.IndianRed
            };
            _paintO.SetStyle(Paint.Style.Stroke);
            // Widths above 300 pixels get strokes twice as thick.
            if (w > 300)
            {
                _paintBoardLine.StrokeWidth = 6;
                _paintX.StrokeWidth = 20;
                _paintO.StrokeWidth = 20;
            }
            else
            {
                _paintBoardLine.StrokeWidth = 3;
                _paintX.StrokeWidth = 10;
                _paintO.StrokeWidth = 10;
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            DrawBoard(canvas);
            if (_board != null)
            {
                // Cells are visited row by row, and DrawSquare takes the column first.
                for (int i = 0; i < Board.Height; i++)
                    for (int j = 0; j < Board.Width; j++)
                        DrawSquare(canvas, j, i);

                if (_board.IsFinished)
                    DrawFinished(canvas);
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Only a touch-down picks a cell. Touches outside the 3 by 3 area, such as below the
            // board on a taller view, raise nothing.
            if (e.Action == MotionEventActions.Down)
            {
                // Example: with 300 pixel squares, a tap at (450, 130) gives column 1, row 0.
                int x = (int)Math.Floor(e.GetX() / _squareSize);
                int y = (int)Math.Floor(e.GetY() / _squareSize);
                if (x >= 0 && y >= 0 && x < Board.Width && y < Board.Height)
                    UserClickedBoard?.Invoke(this, new UserClickedBoardEventArgs(x, y));
            }
            // Returning true claims the whole gesture, so its later events still reach this view.
            return true;
        }

        private void DrawBoard(Canvas canvas)
        {
            // The grid lines sit at one and two square sizes, splitting the view into three
            // columns and three rows.
            var size = _squareSize * 2;
            canvas.DrawLine(_squareSize, 0, _squareSize, _boardHeight, _paintBoardLine);
            canvas.DrawLine(size, 0, size, _boardHeight, _paintBoardLine);
            canvas.DrawLine(0, _squareSize, _boardWidth, _squareSize, _paintBoardLine);
            canvas.DrawLine(0, size, _boardWidth, size, _paintBoardLine);
        }

        private void DrawSquare(Canvas canvas, int x, int y)
        {
            var size = _squareSize;

            // Cells is indexed [row, column]. Only the animated cell is drawn partially; every
            // other mark is drawn whole.
            if (_board.Cells[y, x] == (int)Board.Owner.X)
                if (_animationStep != -1 && x == _animationMoveX && y == _animationMoveY)
                    switch (_animationStep)
                    {
                        case 1:
                            DrawXStep1(canvas, x, y, size);
                            break;
                        case 2:
                            DrawXStep2(canvas, x, y, size);
                            break;
                        case 3:
                            DrawXStep3(canvas, x, y, size);
                            break;
                        case 4:
                            DrawX(canvas, x, y, size);
                            break;
                    }
                else
                    DrawX(canvas, x, y, size);
            else if (_board.Cells[y, x] == (int)Board.Owner.O)
                if (_animationStep != -1 && x == _animationMoveX && y == _animationMoveY)
                    switch (_animationStep)
                    {
                        case 1:
                            DrawOStep1(canvas, x, y, size);
                            break;
                        case 2:
                            DrawOStep2(canvas, x, y, size);
                            break;
                        case 3:
                            DrawOStep3(canvas, x, y, size);
                            break;
                        case 4:
                            DrawO(canvas, x, y, size);
                            break;
                    }
                else
                    DrawO(canvas, x, y, size);
        }

        /// <summary>
        /// Each mark is inset by a fifth of the square on every side; with w at 300 in cell (0, 0),
        /// the first stroke goes from (60, 60) to (240, 240).
        /// </summary>
        private void DrawX(Canvas canvas, int x, int y, float w)
        {
            canvas.DrawLine(x * w + w / 5, y * w + w / 5, x * w + w - w / 5, y * w + w - w / 5, _paintX);
            canvas.DrawLine(x * w + w - w / 5, y * w + w / 5, x * w + w / 5, y * w + w - w / 5, _paintX);
        }

        /// <summary>
        /// Stage 1 draws the first stroke from the top-left inset corner to the cell centre.
        /// </summary>
        private void DrawXStep1(Canvas canvas, int x, int y, float w) => canvas.DrawLine(x * w + w / 5, y * w + w / 5, x * w + w / 2, y * w + w / 2, _paintX);

        private void DrawXStep2(Canvas canvas, int x, int y, float w) => canvas.DrawLine(x * w + w / 5, y * w + w / 5, x * w + w - w / 5, y * w + w - w / 5, _paintX);

        private void DrawXStep3(Canvas canvas, int x, int y, float w)
        {
            canvas.DrawLine(x * w + w / 5, y * w + w / 5, x * w + w - w / 5, y * w + w - w / 5, _paintX);
            // Stage 3 adds the second stroke from the top-right inset corner to the centre.
            canvas.DrawLine(x * w + w - w / 5, y * w + w / 5, x * w + w / 2, y * w + w / 2, _paintX);
        }

        /// <summary>
        /// A full 360 degree circle in the same inset box as the X.
        /// </summary>
        private void DrawO(Canvas canvas, int x, int y, float w) => canvas.DrawArc(x * w + w / 5, y * w + w / 5, x * w + w - w / 5, y * w + w - w / 5, 0, 360, false, _paintO);

        /// <summary>
        /// The O stages sweep 90, 180 and 270 degrees, starting at the 3 o'clock position and
        /// running clockwise on the Android canvas.
        /// </summary>
        private void DrawOStep1(Canvas canvas, int x, int y, float w) => canvas.DrawArc(x * w + w / 5, y * w + w / 5, x * w + w - w / 5, y * w + w - w / 5, 0, 90, false, _paintO);

        private void DrawOStep2(Canvas canvas, int x, int y, float w) => canvas.DrawArc(x * w + w / 5, y * w + w / 5, x * w + w - w / 5, y * w + w - w / 5, 0, 180, false, _paintO);

        private void DrawOStep3(Canvas canvas, int x, int y, float w) => canvas.DrawArc(x * w + w / 5, y * w + w / 5, x * w + w - w / 5, y * w + w - w / 5, 0, 270, false, _paintO);

        /// <summary>
        /// Looks for a completed row, column or diagonal owned by one player and draws a line
        /// across it in that player's paint. When several lines qualify, the last one checked wins;
        /// when none is found, nothing is drawn.
        /// </summary>
        private void DrawFinished(Canvas canvas)
        {
            Paint p = null;
            float startX = 0, endX = 0, startY = 0, endY = 0;
            //HORIZONTAL
            for (int i = 0; i < Board.Height; i++)
                if (_board.Cells[i, 0] != 0 && _board.Cells[i, 0] == _board.Cells[i, 1] && _board.Cells[i, 0] == _board.Cells[i, 2])
                {
                    p = _board.Cells[i, 0] == (int)Board.Owner.X ? _paintX : _paintO;
                    // The line stops 3 pixels short of each edge of the board.
                    startX = 3;
                    startY = i * _squareSize + _squareSize / 2;
                    endX = _squareSize * 3 - 3;
                    endY = i * _squareSize + _squareSize / 2;
                }
            //VERTICAL
            for (int i = 0; i < Board.Width; i++)
                if (_board.Cells[0, i] != 0 && _board.Cells[0, i] == _board.Cells[1, i] && _board.Cells[0, i] == _board.Cells[2, i])
                {
                    p = _board.Cells[0, i] == (int)Board.Owner.X ? _paintX : _paintO;
                    startX = i * _squareSize + _squareSize / 2;
                    startY = 3;
                    endX = i * _squareSize + _squareSize / 2;
                    endY = _squareSize * 3 - 3;
                }
            //OBLIQUE 1
            if (_board.Cells[0, 0] != 0 && _board.Cells[0, 0] == _board.Cells[1, 1] && _board.Cells[0, 0] == _board.Cells[2, 2])
            {
                p = _board.Cells[0, 0] == (int)Board.Owner.X ? _paintX : _paintO;
                startX = 3;
                startY = 3;
                endX = _squareSize * 3 - 3;
                endY = _squareSize * 3 - 3;
            }
            //OBLIQUE 2
            if (_board.Cells[0, 2] != 0 && _board.Cells[0, 2] == _board.Cells[1, 1] && _board.Cells[0, 2] == _board.Cells[2, 0])
            {
                p = _board.Cells[0, 2] == (int)Board.Owner.X ? _paintX : _paintO;
                startX = _squareSize * 3 - 3;
                startY = 3;
                endX = 3;
                endY = _squareSize * 3 - 3;
            }
            if (p != null)
                canvas.DrawLine(startX, startY, endX, endY, p);
        }
    }

    /// <summary>
    /// Carries the tapped cell as column X and row Y.
    /// </summary>
    public class UserClickedBoardEventArgs : EventArgs
    {
        public readonly int X;
        public readonly int Y;

        public UserClickedBoardEventArgs(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
