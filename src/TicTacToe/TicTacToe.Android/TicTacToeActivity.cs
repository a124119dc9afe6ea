/*
 * Runs a draw streak in which the human plays AiPlayer game after game, and the streak lasts only
 * while games end in a draw. Control moves through a state machine. Each move starts an animation
 * on TicTacToeView, whose AnimateFinished event drives CheckBoardAfterMove, then the next move or
 * the end-of-game handling. A one-second timer updates the clock and enforces the optional time
 * limit, which counts only time spent waiting for the human. When the streak ends, the draw count,
 * average thinking time and limit go back to the calling activity.
 */
using System;
using Android.App;
using Android.OS;
using System.Diagnostics;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using TicTacToeLogic;
using Android.Views;

namespace TicTacToe
{
    [Activity(Label = "TicTacToeActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class TicTacToeActivity : Activity
    {
        /// <summary>
        /// WaitingForUser is the only state that accepts taps. UserMove and AIMove mean a move
        /// animation is running. GameFinished and StreakFinished tell the end-of-game animation
        /// handler what to do next. ShowTimeUp holds the "Time Up!" message for one timer tick.
        /// </summary>
        private enum StateType { WaitingForUser, UserMove, AIMove, GameFinished, StreakFinished, ShowTimeUp }

        private Board _board;
        private int _humanPlayer;
        private int _pauseAfter;
        private int _draws;
        private TicTacToeView _ticTacToeView;
        private TextView _drawTextView;
        private TextView _timeTextView;
        private TextView _messageTextView;
        private StateType _state;
        private TimeSpan _timeTotal;
        private TimeSpan _stopAfter;
        private int _totalMoves;
        private int _gameMoves;
        /// <summary>
        /// _stopwatch times the human's thinking within one game and is added to _timeTotal only
        /// for drawn games. _streakStopwatch also runs only while waiting for the human, but it
        /// spans the whole streak and is checked against _stopAfter.
        /// </summary>
        private Stopwatch _stopwatch;
        private Stopwatch _streakStopwatch;
        private Handler _handler;
        /// <summary>
        /// Set when the time limit passes during a move, so the limit is applied once that move's
        /// animation ends.
        /// </summary>
        private bool _timeUp;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Restore theme from settings
            string theme = Intent.GetStringExtra("settings_theme");
            if (theme == "Dark")
                SetTheme(Resource.Style.Theme_TicTacToeDark);
            else if (theme == "Light")
                SetTheme(Resource.Style.Theme_TicTacToeLight);

            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.game_layout);
            _ticTacToeView = FindViewById<TicTacToeView>(Resource.Id.ticTacToeView);
            _ticTacToeView.UserClickedBoard += TicTacToeView_UserClickedBoard;
            _ticTacToeView.AnimateFinished += TicTacToeView_AnimateFinished;
            _ticTacToeView.AnimationEnabled = Intent.GetBooleanExtra("settings_animation", true);
            _humanPlayer = 2;
            _drawTextView = FindViewById<TextView>(Resource.Id.drawsView);
            _timeTextView = FindViewById<TextView>(Resource.Id.timeView);
            _messageTextView = FindViewById<TextView>(Resource.Id.messageView);
            _pauseAfter = Intent.GetIntExtra("settings_pause_after", 10);
            // The limit arrives in minutes; 0 means no limit, because CallTimer checks
            // TotalSeconds > 0.
            _stopAfter = new TimeSpan(0, Intent.GetIntExtra("stop_after", 0), 0);
            _stopwatch = new Stopwatch();
            _streakStopwatch = new Stopwatch();

            _handler = new Handler();

            CallTimer();

            // Loaded before NewGame, which can ask AiPlayer for a move at once.
            AiPlayer.LoadPreTrain();

            NewGame();
        }

        /// <summary>
        /// Reposts itself every 1000 ms until the state is StreakFinished. Once the limit is
        /// reached, the action depends on the state. While waiting for the human, it shows "Time
        /// Up!" and enters ShowTimeUp. On the next tick in ShowTimeUp, it ends the streak and
        /// stops. During any other state it only sets _timeUp.
        /// </summary>
        void CallTimer() => _handler.PostDelayed(() =>
        {
            if (_state == StateType.StreakFinished)
                return;
            if (_stopAfter.TotalSeconds > 0 && _streakStopwatch.Elapsed >= _stopAfter)
                if (_state == StateType.WaitingForUser)
                {
                    _state = StateType.ShowTimeUp;
                    _messageTextView.Text = "Time Up!";
                }
                else
                {
                    if (_state == StateType.ShowTimeUp)
                    {
                        _state = StateType.StreakFinished;
                        _ticTacToeView.AnimateGameFinished();
                        return;
                    }
                    else
                        _timeUp = true;
                }
            // Example: 95 seconds elapsed shows "Time: 01:35".
            _timeTextView.Text = "Time: " + _streakStopwatch.Elapsed.ToString(@"mm\:ss");
            CallTimer();
        }, 1000);

        void NewGame()
        {
            // Every game starts with Board.Player1 to move, so whether the AI opens depends on
            // whether that equals _humanPlayer.
            _board = new Board(Board.Player1);
            _ticTacToeView.Board = _board;
            _gameMoves = 0;

            if (_board.PlayerToMove != _humanPlayer)
            {
                // The AI opens, so the per-game stopwatch is cleared but not started until the
                // human's turn begins in CheckBoardAfterMove.
                _stopwatch.Reset();
                AIPlayerMove();
            }
            else
            {
                // Start rather than Restart on the streak stopwatch keeps its time across games.
                _state = StateType.WaitingForUser;
                _stopwatch.Restart();
                _streakStopwatch.Start();
            }
        }

        void AIPlayerMove()
        {
            var m = AiPlayer.GetMove(_board);
            // Board.Move takes the row first, so the point's Y comes first; if the move is
            // rejected, the state is left unchanged.
            if (_board.Move(m.Y, m.X))
            {
                _state = StateType.AIMove;
                _ticTacToeView.AnimateMove(m.X, m.Y);
                // The message and vibration appear only while the game is still running and the AI
                // flags its move as SureWin.
                if (!_board.IsFinished)
                    if (m.SureWin)
                    {
                        _messageTextView.Text = "Bad move!";
                        ShakeItBaby();
                    }
            }
        }

        void UserMove(int x, int y)
        {
            // Taps arrive as column x and row y; both stopwatches pause during the animation and
            // the AI's reply.
            if (_board.Move(y, x))
            {
                _state = StateType.UserMove;
                _stopwatch.Stop();
                _streakStopwatch.Stop();
                _gameMoves++;
                _ticTacToeView.AnimateMove(x, y);
            }
        }

        void CheckBoardAfterMove()
        {
            // A limit that passed during the move stops play here; the next timer tick then sees
            // ShowTimeUp and ends the streak.
            if (_timeUp)
            {
                _state = StateType.ShowTimeUp;
                _messageTextView.Text = "Time Up!";
                return;
            }

            if (!_board.IsFinished)
            {
                if (_board.PlayerToMove != _humanPlayer)
                    AIPlayerMove();
                else
                {
                    _state = StateType.WaitingForUser;
                    _stopwatch.Start();
                    _streakStopwatch.Start();
                }
            }
            else
            {
                var winner = _board.Winner;
                if (winner == Board.NoPlayer)
                {
                    // A draw extends the streak and adds this game's thinking time and human moves
                    // to the totals used for the average.
                    _draws++;
                    _timeTotal += _stopwatch.Elapsed;
                    _totalMoves += _gameMoves;
                    _drawTextView.Text = string.Format("Draw streak: {0}", _draws);
                    _state = StateType.GameFinished;
                }
                else if (winner != _humanPlayer)
                    _state = StateType.StreakFinished;
                _ticTacToeView.AnimateGameFinished();
            }
        }

        /// <summary>
        /// Advances the state machine after each animation. After a move it checks the board; after
        /// a draw it starts the next game or a pause; after the streak ends it returns the results.
        /// </summary>
        private void TicTacToeView_AnimateFinished(object sender, EventArgs e)
        {
            if (_state == StateType.UserMove || _state == StateType.AIMove)
                CheckBoardAfterMove();
            else if (_state == StateType.GameFinished)
                if (_draws > 0 && _draws % _pauseAfter == 0)
                {
                    // With _pauseAfter at 10, the pause screen opens after draws 10, 20, 30 and so
                    // on; odd_pause is true at 10 and 30 (10/10 = 1, 30/10 = 3) and false at 20.
                    var intentPause = new Intent(this, typeof(PauseActivity));
                    intentPause.PutExtra("settings_theme", Intent.GetStringExtra("settings_theme"));
                    intentPause.PutExtra("odd_pause", _draws / _pauseAfter % 2 == 1);
                    StartActivityForResult(intentPause, 1);
                }
                else NewGame();
            else if (_state == StateType.StreakFinished)
            {
                var data = new Intent();
                data.PutExtra("draws_count", _draws);
                // This is the average number of seconds per human move over drawn games; for
                // example, 24 s over 12 moves gives 2.0.
                data.PutExtra("avg_time", (float)(_timeTotal.TotalSeconds / _totalMoves));
                data.PutExtra("stop_after", _stopAfter.Minutes);
                SetResult(Result.Ok, data);
                Finish();
            }
        }

        private void TicTacToeView_UserClickedBoard(object sender, UserClickedBoardEventArgs e)
        {
            // Taps during animations, during the AI's turn or after the end are ignored.
            if (_state != StateType.WaitingForUser) return;

            UserMove(e.X, e.Y);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Request code 1 is the pause screen; the next game starts whatever result it returns.
            if (requestCode == 1)
            {
                NewGame();
            }
        }

        /// <summary>
        /// The base method is not called, so the back button never leaves the game.
        /// </summary>
        public override void OnBackPressed()
        {
            Toast.MakeText(this, "Back button disabled while in game", ToastLength.Short).Show();
        }

        void ShakeItBaby()
        {
            // API 26 and later take a VibrationEffect, while older versions use the millisecond
            // overload; both vibrate for 150 ms.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
                ((Vibrator)GetSystemService(Vibrator.VibratorService)).Vibrate(VibrationEffect.CreateOneShot(150, VibrationEffect.DefaultAmplitude));
            else
                ((Vibrator)GetSystemService(Vibrator.VibratorService)).Vibrate(150);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _drawTextView.Dispose();
            _timeTextView.Dispose();
            _ticTacToeView.Dispose();
            _messageTextView.Dispose();
            _handler.Dispose();
        }
    }
}
