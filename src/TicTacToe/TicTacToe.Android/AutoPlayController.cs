using System;
using TicTacToeLogic;

namespace TicTacToe
{
	/// <summary>
	/// Triggers the AI players who play against each other.
	/// </summary>
	class AutoPlayController
	{
		Board _board;
		TicTacToeView _ticTacToeView;
		StateType _state;
		Android.OS.Handler _handler;
		bool _paused;

		
		public AutoPlayController(TicTacToeView view)
		{
			_ticTacToeView = view;
			_ticTacToeView.AnimateFinished += TicTacToeView_AnimateFinished;

			// queue the computer moves to be done slowly:
			_ticTacToeView.AnimationEnabled = true;
			TicTacToeLogic.AiPlayer.LoadPreTrain();
		}

		/// <summary>
		/// Dropping the handler is the pause signal: every delayed callback and CheckBoardAfterMove
		/// tests it for null and sets _paused instead of going on.
		/// </summary>
		public void Pause()
		{
			_handler?.Dispose();
			_handler = null;
		}

		/// <summary>
		/// Only a step cut short by Pause, or the very first game, is restarted here; otherwise a
		/// running animation's AnimateFinished event drives the next step.
		/// </summary>
		public void Resume()
		{
			_handler = new Android.OS.Handler();
			if (_paused)
			{
				_paused = false;
				CheckBoardAfterMove();
			}
			else if (_board == null)
			{
				CheckBoardAfterMove();
			}
		}

		private void NewGame()
		{
			// start new game automatically:
			_board = new Board(Board.Player1);
			_ticTacToeView.Board = _board;
			AIPlayerMove();
		}

		private void TicTacToeView_AnimateFinished(object sender, EventArgs e)
		{
			switch (_state)
			{
				case StateType.AIMove:
					CheckBoardAfterMove();
					break;
				case StateType.GameFinished:
					// wait a bit more to show the winning gameboard, and then start a new game automatically:
					if (_handler == null)
					{
						_paused = true;
					}
					else
					{
						_handler.PostDelayed(delegate
						{
							if (_handler == null)
							{
								_paused = true;
							}
							else
							{
								NewGame();
							}
						}, 1500);
					}
					break;
			}
		}

		/// <summary>
		/// Reached only while _handler is set; the move is posted 500 ms later, and AnimateFinished
		/// continues the loop once the move has been drawn.
		/// </summary>
		private void AIPlayerMove()
		{
			// imitate a bit of thinking:
			_handler.PostDelayed(delegate
			{
				if (_handler == null)
				{
					_paused = true;
				}
				else
				{
					MoveWithResult playerMove = AiPlayer.GetMove(_board);
					// Board.Move takes the row first, so Y is passed before X.
					if (_board.Move(playerMove.Y, playerMove.X))
					{
						_state = StateType.AIMove;
						_ticTacToeView.AnimateMove(playerMove.X, playerMove.Y);
					}
				}
			}, 500);
		}

		private void CheckBoardAfterMove()
		{
			if (_handler == null)
			{
				_paused = true;
			}
			else if (_board == null)
			{
				NewGame();
			}
			else if (!_board.IsFinished)
			{
				AIPlayerMove();
			}
			else
			{
				_state = StateType.GameFinished;
				_ticTacToeView.AnimateGameFinished();
			}
		}

		private enum StateType
		{
			AIMove,
			GameFinished,
		}
	}
}
