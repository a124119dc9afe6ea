/*
 * Runs a two-player tic-tac-toe match either on one device or between two devices linked through
 * Nearby Connections, and keeps win, draw and per-move timing tallies. In networked mode the
 * creator advertises and confirms each incoming request through a dialog. The joiner discovers
 * endpoints, picks one from a list and accepts it at once. Both sides then enter Presetup and swap
 * nicknames, after which the creator plays as player 1 and the joiner as player 2. Each local move
 * is animated and then sent as a byte payload, and the turn passes only once both the animation
 * and the send have completed. The nested listener classes write straight into the activity's
 * private fields, so the state, sending state and counters form one state machine driven by UI
 * events, Nearby callbacks and animation callbacks.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Widget;
using Android.Gms.Nearby;
using Android.Gms.Nearby.Connection;
using Android.Gms.Tasks;
using TicTacToeLogic;

namespace TicTacToe
{
    /// <summary>
    /// The screen is locked to portrait and implements both dialog listener interfaces, so
    /// NearbyDevicesFragment and NearbyDeviceAcceptFragment report the user's choice back through
    /// the public callback methods below.
    /// </summary>
    [Activity(Label = "2 players",ScreenOrientation = ScreenOrientation.Portrait)]
    public class TicTacToe2PActivity : AppCompatActivity, NearbyDevicesFragment.NearbyDevicesListener, NearbyDeviceAcceptFragment.NearbyDeviceAcceptListener
    {
        /// <summary>
        /// Undefined lasts until a connection succeeds and Presetup covers the nickname exchange.
        /// WaitingForP1 and WaitingForP2 mark whose turn it is, UserMoving covers a move animation
        /// for either side, and UserMoved follows once it ends, before the end states. Only the two
        /// Waiting states accept board clicks.
        /// </summary>
        private enum StateType { Undefined, Presetup, WaitingForP1, WaitingForP2, UserMoving, UserMoved, GameFinished, GameDisconnected, GameQuit, GameOtherQuit }
        /// <summary>
        /// Tracks the outgoing payload: Sending is set just before SendPayload and Sent once a
        /// Success transfer update arrives, so the turn switch can wait for delivery.
        /// </summary>
        private enum SendingState { Undefined, Sending, Sent }
        private Board _board;
        /// <summary>
        /// The player this device controls, set by SetupGame to 1 on the creator and 2 on the
        /// joiner; it keeps its default 0 in same-device mode.
        /// </summary>
        private int _me;
        /// <summary>
        /// Flipped by every NewGame call, so seeding it with 2 gives player 1 the first game, and
        /// later games alternate.
        /// </summary>
        private int _startingPlayer;
        private int _P1won;
        private int _P2won;
        private int _draws;
        private TicTacToeView _ticTacToeView;
        private TextView _textViewP1;
        private TextView _textViewP2;
        private TextView _textViewWinsP1;
        private TextView _drawTextView;
        private TextView _textViewWinsP2;
        private TextView _messageTextView;
        private P2Mode _p2mode;
        private StateType _state;
        private SendingState _sendingState;
        /// <summary>
        /// Local player's summed thinking time over finished games; the current game's time stays
        /// in _stopwatch until that game ends.
        /// </summary>
        private TimeSpan _timeTotal;
        /// <summary>
        /// Opponent's summed time as last reported in a move payload, increased by _timeGameOther
        /// when a game ends.
        /// </summary>
        private TimeSpan _timeTotalOther;
        /// <summary>
        /// Opponent's thinking time in the current game, taken from the latest move payload.
        /// </summary>
        private TimeSpan _timeGameOther;
        /// <summary>
        /// Moves this device made in the current game, added to _totalMoves and zeroed when a game
        /// finishes.
        /// </summary>
        private int _gameMoves;
        private int _totalMoves;
        /// <summary>
        /// Opponent moves counted locally, checked against the *Recv values the opponent reports so
        /// that diverging counters end the session.
        /// </summary>
        private int _gameMovesOther;
        private int _totalMovesOther;
        /// <summary>
        /// Counts as the opponent reported them in its last move payload.
        /// </summary>
        private int _gameMovesOtherRecv;
        private int _totalMovesOtherRecv;
        /// <summary>
        /// Runs only while it is this device's turn and is not reset between moves, so Elapsed
        /// holds this device's accumulated time in the current game.
        /// </summary>
        private Stopwatch _stopwatch;
        private Android.OS.Handler _handler;
        private string _p1Name;
        private string _p2Name;
        private ArrayAdapter _adapter;
        /// <summary>
        /// Maps each discovered endpointId to the name shown in _adapter, so a selected list row
        /// can be turned back into an id.
        /// </summary>
        private Dictionary<string, string> _adapterNames;
        /// <summary>
        /// The single peer endpoint, set by PreSetupGame and used for every later send and
        /// disconnect.
        /// </summary>
        private string _connectedEndpointId;
        /// <summary>
        /// Joiner-side store for the creator's nickname, held from its arrival until the joiner's
        /// own nickname has been delivered.
        /// </summary>
        private string _discoveryOtherNickName;
        /// <summary>
        /// Request code that lets OnRequestPermissionsResult recognise the location permission
        /// request.
        /// </summary>
        private const int My_Request_AccessLocation = 1;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The theme has to be applied before base.OnCreate and SetContentView so the inflated
            // views use it; any other value keeps the default theme.
            string theme = Intent.GetStringExtra("settings_theme");

            if (theme == "Dark")
            {
                SetTheme(Resource.Style.Theme_TicTacToeDark);
            }
            else if (theme == "Light")
            {
                SetTheme(Resource.Style.Theme_TicTacToeLight);
            }

            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_tictactoe);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // A missing extra yields 0, which is cast to P2Mode as is.
            _p2mode = (P2Mode)Intent.GetIntExtra("p2_mode", 0);

            _ticTacToeView = FindViewById<TicTacToeView>(Resource.Id.ticTacToeView);
            _ticTacToeView.UserClickedBoard += TicTacToeView_UserClickedBoard;
            _ticTacToeView.AnimateFinished += TicTacToeView_AnimateFinished;
            _ticTacToeView.AnimationEnabled = Intent.GetBooleanExtra("settings_animation", true);

            _textViewP1 = FindViewById<TextView>(Resource.Id.textViewP1);
            _textViewP2 = FindViewById<TextView>(Resource.Id.textViewP2);
            _textViewWinsP1 = FindViewById<TextView>(Resource.Id.textViewWinsP1);
            _drawTextView = FindViewById<TextView>(Resource.Id.drawTextView);
            _textViewWinsP2 = FindViewById<TextView>(Resource.Id.textViewWinsP2);
            _messageTextView = FindViewById<TextView>(Resource.Id.messageTextView);

            _stopwatch = new Stopwatch();
            _handler = new Android.OS.Handler();

            // Same-device play needs no connection and starts at once. The other modes first need
            // permission and a Nearby connection, and their first game starts from SetupGame after
            // the nicknames are swapped.
            if (_p2mode == P2Mode.SameDevice)
            {
                _startingPlayer = 2;
                _p1Name = "Player1";
                _p2Name = "Player2";

                NewGame();
            }
            else
            {
                // When permission is missing, a request is raised and OnRequestPermissionsResult
                // starts advertising or discovery once it is granted.
                if (CheckPermissions())
                {
                    if (_p2mode == P2Mode.CreateGame)
                    {
                        StartAdvertising();
                    }
                    else if (_p2mode == P2Mode.JoinGame)
                    {
                        StartDiscovery();
                    }
                }
                else
                {
                    _messageTextView.Text = "Communication permissions required";
                }

            }
        }

        /// <summary>
        /// Alternates the starting player, creates a fresh board and sets the Waiting state for
        /// whoever moves first. Example: after SetupGame sets _startingPlayer to 2, the first call
        /// makes it 1, the next game 2, and so on. Both devices flip in step because each runs
        /// NewGame when its own game-end animation completes.
        /// </summary>
        private void NewGame()
        {
            _startingPlayer = _startingPlayer == 1 ? 2 : 1;
            _board = new Board((byte)_startingPlayer);
            _ticTacToeView.Board = _board;

            if (_board.PlayerToMove == Board.Player1)
            {
                _state = StateType.WaitingForP1;
                _messageTextView.Text = $"{_p1Name} to move";
            }
            else
            {
                _state = StateType.WaitingForP2;
                _messageTextView.Text = $"{_p2Name} to move";
            }

            // Only this device's own thinking time is measured; Start resumes the stopwatch,
            // adding to the time already spent in this game.
            if (_board.PlayerToMove == _me)
            {
                _stopwatch.Start();
            }

            _ticTacToeView.Invalidate();
        }

        /// <summary>
        /// Records the peer and sends this device's nickname. The creator calls it right after the
        /// connection succeeds and the joiner calls it when the creator's nickname arrives, so the
        /// names always cross in that order.
        /// </summary>
        private void PreSetupGame(string endpointId)
        {
            _connectedEndpointId = endpointId;

            //PayloadType.Nickname(1)  +  Nickname(1..n)

            MemoryStream bytesStream = new MemoryStream();
            // BinaryWriter writes the string with a length prefix, which BinaryReader.ReadString
            // reads back on the receiving side.
            BinaryWriter writer = new BinaryWriter(bytesStream);

            writer.Write((byte)PayloadType.Nickname);

            writer.Write(Intent.GetStringExtra("settings_nickname"));
            writer.Flush();

            Payload bytesPayload = Payload.FromBytes(bytesStream.ToArray());
            // Marked Sending so that OnPayloadTransferUpdate acts on this transfer's Success while
            // in Presetup.
            _sendingState = SendingState.Sending;
            NearbyClass.GetConnectionsClient(this).SendPayload(endpointId, bytesPayload);
        }

        /// <summary>
        /// Fills in both names and this device's player number, then starts the first game.
        /// _startingPlayer is set to 2 so that NewGame's flip gives player 1 the opening move on
        /// both devices.
        /// </summary>
        private void SetupGame(string p1, string p2, int me)
        {
            _textViewP1.Text = _p1Name = p1;
            _textViewP2.Text = _p2Name = p2;
            _startingPlayer = 2;
            _me = me;

            NewGame();
        }

        /// <summary>
        /// Applies a move made on this device and starts its animation. In networked mode it also
        /// sends the move together with this device's move and time counters for the peer to check.
        /// </summary>
        private void UserMove(int x, int y)
        {
            // The board is indexed with y first and then x. A false result leaves the state
            // unchanged and sends nothing.
            if (_board.Move(y, x))
            {
                _state = StateType.UserMoving;

                // Pausing the stopwatch before the counters are read makes the sent elapsed time
                // cover exactly this device's turns so far.
                _stopwatch.Stop();
                _gameMoves++;

                _ticTacToeView.AnimateMove(x, y);

                // On the final move the per-game counters of both sides are added to the totals
                // and zeroed before sending. The payload therefore carries the updated total with
                // zero game moves and zero elapsed time.
                if (_board.IsFinished)
                {
                    _timeTotal += _stopwatch.Elapsed;
                    _stopwatch.Reset();
                    _totalMoves += _gameMoves;
                    _gameMoves = 0;
                    _timeTotalOther += _timeGameOther;
                    _timeGameOther = TimeSpan.Zero;
                    _totalMovesOther += _gameMovesOther;
                    _gameMovesOther = 0;
                }

                if (_p2mode != P2Mode.SameDevice)
                {
                    //send move to connected device
                    MemoryStream bytesStream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(bytesStream);

                    // Payload layout: a type byte, then x, y and total moves as Int32, total time
                    // as Int64 ticks, game moves as Int32 and current-game time as Int64 ticks, 33
                    // bytes in all. PayloadListener.OnPayloadReceived reads the fields in this
                    // same order.
                    writer.Write((byte)PayloadType.GameMove);
                    writer.Write(x);
                    writer.Write(y);
                    writer.Write(_totalMoves);
                    writer.Write(_timeTotal.Ticks);
                    writer.Write(_gameMoves);
                    writer.Write(_stopwatch.Elapsed.Ticks);
                    writer.Flush();

                    Payload bytesPayload = Payload.FromBytes(bytesStream.ToArray());
                    // From here the turn passes only after both the animation end and the Success
                    // transfer update, which may arrive in either order.
                    _sendingState = SendingState.Sending;
                    NearbyClass.GetConnectionsClient(this).SendPayload(_connectedEndpointId, bytesPayload);
                }
            }
        }

        /// <summary>
        /// Applies a move received from the peer and cross-checks its counters. Example: with 5
        /// moves from earlier games and 2 moves this game, the peer's third move arrives as total
        /// 5, game 3. The local count rises to 3 and the total stays 5, so both match. If that move
        /// ends the game, the peer sends total 8, game 0, and the block below adds 3 to 5, which
        /// again matches.
        /// </summary>
        private void OtherPlayerMove(int x, int y)
        {
            if (_board.Move(y, x))
            {
                // UserMoving is reused for the peer's move so that TicTacToeView_AnimateFinished
                // handles both kinds of move the same way.
                _state = StateType.UserMoving;
                _gameMovesOther++;

                _ticTacToeView.AnimateMove(x, y);

                // Uses the same end-of-game update as UserMove, so the totals on both devices stay
                // equal.
                if (_board.IsFinished)
                {
                    _timeTotal += _stopwatch.Elapsed;
                    _stopwatch.Reset();
                    _totalMoves += _gameMoves;
                    _gameMoves = 0;
                    _timeTotalOther += _timeGameOther;
                    _timeGameOther = TimeSpan.Zero;
                    _totalMovesOther += _gameMovesOther;
                    _gameMovesOther = 0;
                }

                //validate time and moves made by other device
                if (_totalMovesOther != _totalMovesOtherRecv || _gameMovesOther != _gameMovesOtherRecv)
                {
                    // Any mismatch ends the session. The endpoint is dropped and the state becomes
                    // GameDisconnected, which blocks all further clicks and incoming moves.
                    NearbyClass.GetConnectionsClient(this).DisconnectFromEndpoint(_connectedEndpointId);
                    Toast.MakeText(this, "Game Error", ToastLength.Long).Show();
                    _state = StateType.GameDisconnected;
                }
            }
        }

        /// <summary>
        /// Runs once a move has been animated and, in networked mode, delivered. It either hands
        /// the turn to the other player or records the result and starts the game-end animation,
        /// whose completion starts the next game.
        /// </summary>
        private void CheckBoardAfterMove()
        {
            if (!_board.IsFinished)
            {
                if (_board.PlayerToMove == Board.Player1)
                {
                    _state = StateType.WaitingForP1;
                    _messageTextView.Text = $"{_p1Name} to move";
                }
                else
                {
                    _state = StateType.WaitingForP2;
                    _messageTextView.Text = $"{_p2Name} to move";
                }

                // Timing resumes only when the turn comes back to this device.
                if (_board.PlayerToMove == _me)
                {
                    _stopwatch.Start();
                }
            }
            else
            {
                byte winner = _board.Winner;
                // A finished board whose Winner is NoPlayer counts as a draw; the tally views show
                // the running counts.
                if (winner == Board.NoPlayer)
                {
                    _draws++;
                    _drawTextView.Text = _draws.ToString();
                    _messageTextView.Text = "Draw";
                }
                else if (winner == Board.Player1)
                {
                    _P1won++;
                    _textViewWinsP1.Text = _P1won.ToString();
                    _messageTextView.Text = $"{_p1Name} won";
                }
                else
                {
                    _P2won++;
                    _textViewWinsP2.Text = _P2won.ToString();
                    _messageTextView.Text = $"{_p2Name} won";
                }
                _state = StateType.GameFinished;
                _ticTacToeView.AnimateGameFinished();
            }
        }

        /// <summary>
        /// Second half of the move handshake. When a move animation ends, the state becomes
        /// UserMoved and the turn switches now only if the transfer has already reported Sent;
        /// otherwise OnPayloadTransferUpdate switches it when the Success update arrives. When the
        /// game-end animation ends, the next game starts instead.
        /// </summary>
        private void TicTacToeView_AnimateFinished(object sender, EventArgs e)
        {
            if (_state == StateType.UserMoving)
            {
                _state = StateType.UserMoved;

                if (_p2mode == P2Mode.SameDevice || _sendingState == SendingState.Sent)
                {
                    CheckBoardAfterMove();
                }
            }
            else if (_state == StateType.GameFinished)
            {
                NewGame();
            }
        }

        /// <summary>
        /// Clicks count only on an existing board during a Waiting state. In networked mode the
        /// waiting player must also equal _me, so a device cannot move for its peer.
        /// </summary>
        private void TicTacToeView_UserClickedBoard(object sender, UserClickedBoardEventArgs e)
        {
            if (_board == null || !(_state == StateType.WaitingForP1 || _state == StateType.WaitingForP2)) return;

            if (_p2mode == P2Mode.SameDevice ||
               (_state == StateType.WaitingForP1 && _me == 1 ||
                _state == StateType.WaitingForP2 && _me == 2))
            {
                UserMove(e.X, e.Y);
            }
            else
            {
                Toast.MakeText(this, "Wait your turn!", ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Creator side: advertises under the nickname with the P2pCluster strategy. One
        /// AdvertisingListener receives both the connection lifecycle callbacks and the success or
        /// failure of the start task.
        /// </summary>
        private void StartAdvertising()
        {
            AdvertisingOptions advertisingOptions =
                    new AdvertisingOptions.Builder().SetStrategy(Strategy.P2pCluster).Build();

            AdvertisingListener advertisingListener = new AdvertisingListener(this);

            NearbyClass.GetConnectionsClient(this).StartAdvertising(
                            Intent.GetStringExtra("settings_nickname"), //nickname
                            "com.fentario.TicTacToe", //serviceId
                            advertisingListener,
                            advertisingOptions
            )
            .AddOnSuccessListener(advertisingListener)
            .AddOnFailureListener(advertisingListener);

            _messageTextView.Text = "Creating game";
        }

        /// <summary>
        /// Joiner side: the list starts with the searching placeholder strings, which
        /// OnEndpointFound clears when the first real endpoint appears. The device list dialog
        /// opens only after discovery has started successfully.
        /// </summary>
        private void StartDiscovery()
        {
            List<string> deviceNames = new List<string>(Resources.GetStringArray(Resource.Array.nearby_devices_searching));
            _adapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleListItem1, deviceNames);
            _adapterNames = new Dictionary<string, string>();

            DiscoveryOptions discoveryOptions =
                    new DiscoveryOptions.Builder().SetStrategy(Strategy.P2pCluster).Build();

            DiscoveryListener discoveryListener = new DiscoveryListener(this);

            NearbyClass.GetConnectionsClient(this).StartDiscovery(
                        "com.fentario.TicTacToe",
                        discoveryListener,
                        discoveryOptions
            )
            .AddOnSuccessListener(discoveryListener)
            .AddOnFailureListener(discoveryListener);

            _messageTextView.Text = "Discovering nearby devices";
        }

        /// <summary>
        /// The dialog is bound to the same _adapter that the discovery callbacks edit, so found and
        /// lost endpoints show up in it as they happen.
        /// </summary>
        private void ShowNearbyDevices()
        {
            NearbyDevicesFragment nearbyDevicesFragment = new NearbyDevicesFragment(_adapter);
            nearbyDevicesFragment.Show(SupportFragmentManager, "NearbyDevices");
        }

        /// <summary>
        /// Cancelling the device list stops discovery and closes the activity.
        /// </summary>
        public void OnNearbyDevicesCancel()
        {
            CloseAllConnections();
            Finish();
        }

        /// <summary>
        /// Turns the tapped row back into an endpointId by searching _adapterNames for that name.
        /// The row's text must match a value in the map, otherwise First throws.
        /// </summary>
        public void OnNearbyDevicesSelect(int index)
        {
            string endpointName = _adapter.GetItem(index).ToString();
            string endpointId = _adapterNames.First(x => x.Value == endpointName).Key;

            // The joiner's request uses DiscoveryConnectionLifecycle, which accepts the connection
            // without asking the user.
            NearbyClass.GetConnectionsClient(this).RequestConnection(
                        Intent.GetStringExtra("settings_nickname"), //nickname
                        endpointId,
                        new DiscoveryConnectionLifecycle(this)
            );

            _messageTextView.Text = "Joining game";
        }

        /// <summary>
        /// Called by the accept dialog on the creator; declining rejects this peer without stopping
        /// advertising.
        /// </summary>
        public void OnNearbyDeviceAcceptCancel(string endpointId)
        {
            NearbyClass.GetConnectionsClient(this).RejectConnection(endpointId);
        }

        /// <summary>
        /// Accepting attaches a PayloadListener to the connection, and OnConnectionResult then
        /// reports the outcome.
        /// </summary>
        public void OnNearbyDeviceAccept(string endpointId)
        {
            NearbyClass.GetConnectionsClient(this).AcceptConnection(endpointId, new PayloadListener(this));
        }

        /// <summary>
        /// Devices above API level 28 are asked for fine location and older ones for coarse
        /// location. A missing permission raises a request and returns false, which leaves the
        /// start to OnRequestPermissionsResult.
        /// </summary>
        private bool CheckPermissions()
        {
            if ((int)Build.VERSION.SdkInt > 28)
            {
                if (this.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
                {
                    RequestPermissions(new String[] { Android.Manifest.Permission.AccessFineLocation }, My_Request_AccessLocation);
                    return false;
                }
                return true;
            }
            else
            {
                if (this.CheckSelfPermission(Android.Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
                {
                    RequestPermissions(new String[] { Android.Manifest.Permission.AccessCoarseLocation }, My_Request_AccessLocation);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Only the first grant result is checked because a single permission is requested. An
        /// empty result array or a denial closes the activity.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == My_Request_AccessLocation)
            {
                if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                {
                    if (_p2mode == P2Mode.CreateGame)
                    {
                        StartAdvertising();
                    }
                    else if (_p2mode == P2Mode.JoinGame)
                    {
                        StartDiscovery();
                    }
                }
                else
                {
                    Finish();
                }
            }
        }

        /// <summary>
        /// Leaving with the up button sends a one-byte GameQuit payload to a connected peer unless
        /// no connection was made or the session has already ended. The GameQuit state set here
        /// keeps OnStop from sending a second one.
        /// </summary>
        public override bool OnSupportNavigateUp()
        {
            if (_p2mode != P2Mode.SameDevice && _state != StateType.Undefined &&
                _state != StateType.GameDisconnected &&_state != StateType.GameQuit &&_state != StateType.GameOtherQuit)
            {
                _state = StateType.GameQuit;
                Payload bytesPayload = Payload.FromBytes(new byte[] { (byte)PayloadType.GameQuit });
                NearbyClass.GetConnectionsClient(this).SendPayload(_connectedEndpointId, bytesPayload);
            }
            Intent gameStat = new Intent();
            // A result is returned to the caller only when at least one game has ended; otherwise
            // the activity finishes without setting one.
            int gamesPlayed = _P1won + _P2won + _draws;
            if (gamesPlayed > 0)
            {
                if (_p2mode == P2Mode.SameDevice)
                {
                    gameStat.PutExtra("line1", $"{_p1Name} wins:{_P1won}");
                    gameStat.PutExtra("line2", $"{_p2Name} wins:{_P2won}");
                }
                else
                {
                    // Average seconds per move for each side, assigned to P1 or P2 by _me.
                    // Example: 12 s over 8 moves gives 1.5, shown as 1.50s by the N2 format.
                    double handleTime = _timeTotal.TotalSeconds / _totalMoves;
                    double handleTimeOther = _timeTotalOther.TotalSeconds / _totalMovesOther;
                    double avgTimeP1 = _me == 1 ? handleTime : handleTimeOther;
                    double avgTimeP2 = _me == 2 ? handleTime : handleTimeOther;
                    gameStat.PutExtra("line1", $"{_p1Name} wins:{_P1won} avgTime:{avgTimeP1:N2}s");
                    gameStat.PutExtra("line2", $"{_p2Name} wins:{_P2won} avgTime:{avgTimeP2:N2}s");
                }
                gameStat.PutExtra("games_played", gamesPlayed);
                SetResult(Result.Ok, gameStat);
            }
            Finish();
            return true;
        }

        /// <summary>
        /// Leaving the screen ends a networked session: GameQuit is sent to the peer and the
        /// endpoint is dropped. After that, advertising or discovery and all endpoints are stopped
        /// in every mode.
        /// </summary>
        protected override void OnStop()
        {
            if (_p2mode != P2Mode.SameDevice && _state != StateType.Undefined &&
                _state != StateType.GameDisconnected &&_state != StateType.GameQuit &&_state != StateType.GameOtherQuit)
            {
                _state = StateType.GameQuit;
                Payload bytesPayload = Payload.FromBytes(new byte[] { (byte)PayloadType.GameQuit });
                NearbyClass.GetConnectionsClient(this).SendPayload(_connectedEndpointId, bytesPayload);
                _messageTextView.Text = "You have left the game";
                NearbyClass.GetConnectionsClient(this).DisconnectFromEndpoint(_connectedEndpointId);
            }
            CloseAllConnections();

            base.OnStop();
        }

        /// <summary>
        /// Advertising or discovery restarts only for a networked activity that never reached a
        /// connection; a connected session has already been ended by OnStop.
        /// </summary>
        protected override void OnRestart()
        {
            base.OnRestart();

            if (_p2mode != P2Mode.SameDevice && _state == StateType.Undefined)
            {
                if (CheckPermissions())
                {
                    if (_p2mode == P2Mode.CreateGame)
                    {
                        StartAdvertising();
                    }
                    else if (_p2mode == P2Mode.JoinGame)
                    {
                        StartDiscovery();
                    }
                }
                else
                {
                    _messageTextView.Text = "Communication permissions required";
                }
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Only the joiner can have the device list open before any connection exists, and the
            // dialog is found by the tag that ShowNearbyDevices gave it.
            if (_p2mode == P2Mode.JoinGame && _state == StateType.Undefined)
            {
                //dismiss fragment devices while not selected when resume activity
                Android.Support.V4.App.Fragment frag = SupportFragmentManager.FindFragmentByTag("NearbyDevices");
                if (frag != null)
                {
                    SupportFragmentManager.BeginTransaction().Remove(frag).Commit();
                }
            }
        }

        /// <summary>
        /// Releases the view and handler wrappers after the base disposal; _adapter is null-checked
        /// because only discovery creates it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _textViewP1.Dispose();
            _textViewP2.Dispose();
            _textViewWinsP1.Dispose();
            _drawTextView.Dispose();
            _textViewWinsP2.Dispose();
            _messageTextView.Dispose();
            _ticTacToeView.Dispose();
            _handler.Dispose();
            _adapter?.Dispose();
        }

        /// <summary>
        /// Stops whichever of advertising or discovery this mode started, then stops all endpoints;
        /// in same-device mode only the endpoint stop runs.
        /// </summary>
        private void CloseAllConnections()
        {
            if (_p2mode == P2Mode.CreateGame)
            {
                NearbyClass.GetConnectionsClient(this).StopAdvertising();
            }
            else if (_p2mode == P2Mode.JoinGame)
            {
                NearbyClass.GetConnectionsClient(this).StopDiscovery();
            }
            NearbyClass.GetConnectionsClient(this).StopAllEndpoints();
        }

        /// <summary>
        /// Receives the peer's payloads and the transfer progress for both roles, and drives the
        /// activity's state directly. Any payload that is unexpected in the current state is
        /// treated as a protocol error that ends the session.
        /// </summary>
        private class PayloadListener : Android.Gms.Nearby.Connection.PayloadCallback
        {
            private TicTacToe2PActivity _activity;

            public PayloadListener(TicTacToe2PActivity activity) : base()
            {
                this._activity = activity;
            }

            public override void OnPayloadReceived(string endpointId, Payload payload)
            {
                // The first byte selects the payload type, and the rest is read in the order the
                // sender wrote it.
                BinaryReader reader = new BinaryReader(new MemoryStream(payload.AsBytes()));
                byte payloadType = reader.ReadByte();

                // A nickname is accepted only during Presetup. The creator has already sent its
                // own name, so it starts the game as player 1. The joiner replies with its own
                // name and keeps the creator's until that reply is delivered.
                if (payloadType == (byte)PayloadType.Nickname && _activity._state == StateType.Presetup)
                {
                    string nickname = reader.ReadString();

                    if (_activity._p2mode == P2Mode.CreateGame)
                    {
                        _activity.SetupGame(_activity.Intent.GetStringExtra("settings_nickname"), nickname, 1);
                    }
                    else if (_activity._p2mode == P2Mode.JoinGame)
                    {
                        _activity.PreSetupGame(endpointId);
                        _activity._discoveryOtherNickName = nickname;
                    }
                }
                else if (payloadType == (byte)PayloadType.GameMove && ((_activity._state == StateType.WaitingForP1 && _activity._me == 2) ||
                        (_activity._state == StateType.WaitingForP2 && _activity._me == 1)))
                {
                    // A move is accepted only while the peer is the player to move: WaitingForP1
                    // when this device is player 2, or WaitingForP2 when it is player 1.
                    int x = reader.ReadInt32();
                    int y = reader.ReadInt32();
                    int totalMovesOther = reader.ReadInt32();
                    TimeSpan timeTotalOther = new TimeSpan(reader.ReadInt64());
                    // The per-game values are stored before the range check, while the totals are
                    // stored only after the check passes.
                    _activity._gameMovesOtherRecv = reader.ReadInt32();
                    _activity._timeGameOther = new TimeSpan(reader.ReadInt64());


                    // Coordinates must lie on the board and the reported totals may never
                    // decrease; anything else ends the session. Example: a report of 5 total moves
                    // followed by one of 4 fails the check.
                    if (x >= 0 && x < Board.Width && y >= 0 && y < Board.Height && totalMovesOther >= _activity._totalMovesOtherRecv && timeTotalOther >= _activity._timeTotalOther)
                    {
                        _activity._totalMovesOtherRecv = totalMovesOther;
                        _activity._timeTotalOther = timeTotalOther;
                        _activity.OtherPlayerMove(x, y);
                    }
                    else
                    {
                        NearbyClass.GetConnectionsClient(_activity).DisconnectFromEndpoint(_activity._connectedEndpointId);
                        Toast.MakeText(_activity, "Game Error", ToastLength.Long).Show();
                        _activity._state = StateType.GameDisconnected;
                    }
                }
                else if (payloadType == (byte)PayloadType.GameQuit)
                {
                    // GameQuit is accepted in any state. The message names the opponent: player 2
                    // when this device is player 1, and player 1 otherwise.
                    NearbyClass.GetConnectionsClient(_activity).DisconnectFromEndpoint(_activity._connectedEndpointId);
                    string msg = _activity._me == Board.Player1 ? $"{_activity._p2Name} has left the game" : $"{_activity._p1Name} has left the game";
                    Toast.MakeText(_activity, msg, ToastLength.Long).Show();
                    _activity._messageTextView.Text = msg;
                    _activity._state = StateType.GameOtherQuit;
                }
                else
                {
                    // Everything else, including a move out of turn or a nickname outside
                    // Presetup, is a protocol error.
                    NearbyClass.GetConnectionsClient(_activity).DisconnectFromEndpoint(_activity._connectedEndpointId);
                    Toast.MakeText(_activity, "Game Error", ToastLength.Long).Show();
                    _activity._state = StateType.GameDisconnected;
                }
            }

            /// <summary>
            /// Completes the sending half of the handshakes; Success counts only while a send is
            /// pending. In Presetup the creator just marks Sent, while the joiner, whose reply has
            /// now been delivered, starts the game as player 2. After a move it marks Sent, and if
            /// the animation has already ended (UserMoved) it also switches the turn.
            /// </summary>
            public override void OnPayloadTransferUpdate(string endpointId, PayloadTransferUpdate update)
            {
                if (update.TransferStatus == PayloadTransferUpdate.Status.Success && _activity._sendingState == SendingState.Sending)
                {
                    if (_activity._state == StateType.Presetup)
                    {
                        if (_activity._p2mode == P2Mode.CreateGame)
                        {
                            _activity._sendingState = SendingState.Sent;
                        }
                        else if (_activity._p2mode == P2Mode.JoinGame)
                        {
                            _activity.SetupGame(_activity._discoveryOtherNickName, _activity.Intent.GetStringExtra("settings_nickname"), 2);
                        }
                    }
                    else if (_activity._state == StateType.UserMoving)
                    {
                        _activity._sendingState = SendingState.Sent;
                    }
                    else if (_activity._state == StateType.UserMoved)
                    {
                        _activity._sendingState = SendingState.Sent;
                        _activity.CheckBoardAfterMove();
                    }
                }
                else if (update.TransferStatus == PayloadTransferUpdate.Status.Failure ||
                         update.TransferStatus == PayloadTransferUpdate.Status.Canceled)
                {
                    // Failures after either side has quit are ignored; in any other state the
                    // session ends.
                    if (_activity._state != StateType.GameOtherQuit  &&_activity._state != StateType.GameQuit)
                    {
                        NearbyClass.GetConnectionsClient(_activity).DisconnectFromEndpoint(_activity._connectedEndpointId);
                        Toast.MakeText(_activity, $"Communication Error - {update.TransferStatus.ToString()}", ToastLength.Short).Show();
                        _activity._state = StateType.GameDisconnected;
                    }
                }
            }
        }

        /// <summary>
        /// Maintains the joiner's device list from discovery events and reacts to the result of the
        /// discovery start task.
        /// </summary>
        private class DiscoveryListener : EndpointDiscoveryCallback, IOnSuccessListener, IOnFailureListener
        {
            private TicTacToe2PActivity _activity;

            public DiscoveryListener(TicTacToe2PActivity activity) : base()
            {
                this._activity = activity;
            }

            public override void OnEndpointFound(string endpointId, DiscoveredEndpointInfo info)
            {
                // Only the first placeholder string is compared with the first row, to tell
                // whether the list still shows placeholders.
                string searching = _activity.Resources.GetStringArray(Resource.Array.nearby_devices_searching)[0];

                if (_activity._adapter.GetItem(0).ToString() == searching)
                {
                    _activity._adapter.Clear();
                }

                _activity._adapter.Add(info.EndpointName);
                // Dictionary.Add throws if the same endpointId is reported twice without being
                // lost in between.
                _activity._adapterNames.Add(endpointId, info.EndpointName);
            }

            /// <summary>
            /// Removes the first row carrying the lost endpoint's name, along with its map entry;
            /// the indexer throws for an id that was never found. An emptied list gets the first
            /// placeholder back, so the first-row check in OnEndpointFound always has a row to
            /// read.
            /// </summary>
            public override void OnEndpointLost(string endpointId)
            {
                string searching = _activity.Resources.GetStringArray(Resource.Array.nearby_devices_searching)[0];
                int count = _activity._adapter.Count;
                string adapterName = _activity._adapterNames[endpointId];

                for (int i = 0; i < count; i++)
                {
                    Java.Lang.Object item = _activity._adapter.GetItem(i);
                    if (item.ToString() == adapterName)
                    {
                        _activity._adapter.Remove(item);
                        _activity._adapterNames.Remove(endpointId);
                        break;
                    }
                }

                if (_activity._adapter.Count == 0)
                {
                    _activity._adapter.Add(searching);
                }
            }

            public void OnSuccess(Java.Lang.Object result)
            {
                // Discovery has started, so the device list dialog can open.
                _activity.ShowNearbyDevices();
            }

            public void OnFailure(Java.Lang.Exception e)
            {
                // The failure text is shown both as a toast and in the message line.
                Toast.MakeText(_activity, e.Message, ToastLength.Short).Show();
                _activity._messageTextView.Text = e.Message;
            }
        }

        /// <summary>
        /// Joiner-side connection callbacks; the joiner has already chosen the peer, so the
        /// connection is accepted without a dialog.
        /// </summary>
        private class DiscoveryConnectionLifecycle : ConnectionLifecycleCallback
        {
            private TicTacToe2PActivity _activity;

            public DiscoveryConnectionLifecycle(TicTacToe2PActivity activity) : base()
            {
                this._activity = activity;
            }

            public override void OnConnectionInitiated(string endpointId, ConnectionInfo connectionInfo)
            {
                NearbyClass.GetConnectionsClient(_activity).AcceptConnection(endpointId, new PayloadListener(_activity));
            }

            /// <summary>
            /// On success discovery stops and the joiner waits in Presetup for the creator's
            /// nickname. _sendingState is cleared so that only the nickname reply sent from
            /// PreSetupGame can trigger the Presetup handling. Error codes only report the failure,
            /// and codes outside the three cases are ignored.
            /// </summary>
            public override void OnConnectionResult(string endpointId, ConnectionResolution result)
            {
                switch (result.Status.StatusCode)
                {
                    case 0:          //SUCCESS
                        NearbyClass.GetConnectionsClient(_activity).StopDiscovery();
                        _activity._messageTextView.Text = "Joined game";
                        _activity._state = StateType.Presetup;
                        _activity._sendingState = SendingState.Undefined;
                        break;
                    case 13:         //ERROR
                        Toast.MakeText(_activity, result.Status.StatusMessage, ToastLength.Short).Show();
                        _activity._messageTextView.Text = "Connection Error";
                        break;
                    case 8004:       //CONNECTION_REJECTED
                        Toast.MakeText(_activity, result.Status.StatusMessage, ToastLength.Short).Show();
                        _activity._messageTextView.Text = "Connection Rejected";
                        break;
                }
            }

            /// <summary>
            /// A disconnect is reported only during play or the game-end animation; in Undefined,
            /// Presetup, UserMoved or an end state the state is left as it is.
            /// </summary>
            public override void OnDisconnected(string endpointId)
            {
                if (_activity._state == StateType.WaitingForP1 ||
                    _activity._state == StateType.WaitingForP2 ||
                    _activity._state == StateType.UserMoving ||
                    _activity._state == StateType.GameFinished)
                {
                    _activity._messageTextView.Text = "Game Disconnected";
                    _activity._state = StateType.GameDisconnected;
                }
            }
        }

        /// <summary>
        /// Creator-side callbacks: the result of starting advertising, plus the connection
        /// lifecycle of each joiner.
        /// </summary>
        private class AdvertisingListener : ConnectionLifecycleCallback, IOnSuccessListener, IOnFailureListener
        {
            private TicTacToe2PActivity _activity;

            public AdvertisingListener(TicTacToe2PActivity activity) : base()
            {
                this._activity = activity;
            }

            /// <summary>
            /// Each incoming request goes to the user through the accept dialog, which answers
            /// through OnNearbyDeviceAccept or OnNearbyDeviceAcceptCancel.
            /// </summary>
            public override void OnConnectionInitiated(string endpointId, ConnectionInfo connectionInfo)
            {
                NearbyDeviceAcceptFragment nearbyDeviceAcceptFragment = new NearbyDeviceAcceptFragment(endpointId, connectionInfo.EndpointName);
                nearbyDeviceAcceptFragment.Show(_activity.SupportFragmentManager, "NearbyDeviceAccept");
            }

            /// <summary>
            /// On success advertising stops, which keeps the connection to a single joiner. The
            /// creator then sends its nickname first, opening the exchange that PayloadListener
            /// completes.
            /// </summary>
            public override void OnConnectionResult(string endpointId, ConnectionResolution result)
            {
                switch (result.Status.StatusCode)
                {
                    case 0:          //SUCCESS
                        NearbyClass.GetConnectionsClient(_activity).StopAdvertising();
                        _activity._messageTextView.Text = "Connected";
                        _activity._state = StateType.Presetup;
                        _activity.PreSetupGame(endpointId);
                        break;
                    case 13:         //ERROR
                        Toast.MakeText(_activity, result.Status.StatusMessage, ToastLength.Short).Show();
                        _activity._messageTextView.Text = "Connection Error";
                        break;
                    case 8004:       //CONNECTION_REJECTED
                        Toast.MakeText(_activity, result.Status.StatusMessage, ToastLength.Short).Show();
                        _activity._messageTextView.Text = "Connection Rejected";
                        break;
                }
            }

            /// <summary>
            /// Handled the same way as on the joiner side.
            /// </summary>
            public override void OnDisconnected(string endpointId)
            {
                if (_activity._state == StateType.WaitingForP1 ||
                    _activity._state == StateType.WaitingForP2 ||
                    _activity._state == StateType.UserMoving ||
                    _activity._state == StateType.GameFinished)
                {
                    _activity._messageTextView.Text = "Game Disconnected";
                    _activity._state = StateType.GameDisconnected;
                }
            }

            public void OnSuccess(Java.Lang.Object result)
            {
                // Advertising has started, and the game waits for a joiner's request.
                _activity._messageTextView.Text = "Waiting for player to Join";
            }

            public void OnFailure(Java.Lang.Exception e)
            {
                Toast.MakeText(_activity, e.Message, ToastLength.Short).Show();
                _activity._messageTextView.Text = e.Message;
            }
        }
    }
}
