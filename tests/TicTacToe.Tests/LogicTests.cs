/*
 * Checks the game logic without the phone host: Board's moves, wins, draws and JSON import, and
 * AiPlayer's choices. Play builds each scenario from a player-1 board and fails on any refused
 * move, so each move list must be legal. One test walks the whole game tree against every reply,
 * and another compares LoadPreTrain's table with moves computed afresh.
 */
using System.Collections.Generic;
using System.Linq;
using TicTacToeLogic;
using Xunit;

namespace TicTacToe.Tests
{
    public class LogicTests
    {
        static Board Play(params (int y, int x)[] moves)
        {
            // Player 1 moves first, so the first, third and fifth entries of moves are X and the
            // rest are O, as the scenario comments assume.
            var board = new Board(1);
            foreach (var (y, x) in moves)
                Assert.True(board.Move(y, x));
            return board;
        }

        [Fact]
        public void AiTakesTheWinAndBlocksTheOtherPlayer()
        {
            // X: (0,0) (0,1); O: (1,0) (1,1); X to move wins at (0,2)
            var win = AiPlayer.GetMove(Play((0, 0), (1, 0), (0, 1), (1, 1)));
            Assert.Equal((0, 2), (win.Y, win.X));

            // X: (0,0) (2,2); O: (1,0) (1,1); X must block O at (1,2)
            var block = AiPlayer.GetMove(Play((0, 0), (1, 0), (2, 2), (1, 1)));
            Assert.Equal((1, 2), (block.Y, block.X));
        }

        [Fact]
        public void AiNeverLosesAgainstAnyReply()
        {
            // On the AI's turn it follows only the moves tied for best, and on player 2's turn
            // every free cell; no finished board may be won by player 2.
            void Explore(Board board)
            {
                if (board.IsFinished)
                {
                    Assert.NotEqual(2, board.Winner);
                    return;
                }
                if (board.PlayerToMove == 1)
                {
                    // every move the AI may pick (it picks at random among equals) must hold
                    var best = AiPlayer.GetAllMoves(board).OrderBy(m => m.Item1, Comparer<MoveWithResult>.Default).ToList();
                    // best[0] comes first after sorting with MoveWithResult's own comparer, so
                    // this keeps every move that compares equal to it.
                    foreach (var (move, next) in best.Where(m => m.Item1.CompareTo(best[0].Item1) == 0))
                        Explore(next);
                }
                else
                {
                    for (int y = 0; y < 3; ++y)
                        for (int x = 0; x < 3; ++x)
                        {
                            // Clone keeps the board being explored unchanged, since Move alters
                            // the board it is called on.
                            var next = board.Clone();
                            if (next.Move(y, x))
                                Explore(next);
                        }
                }
            }
            Explore(new Board(1));
        }

        [Fact]
        public void PreTrainLoadsAndAgreesWithGetAllMoves()
        {
            Assert.Null(AiPlayer.LoadPreTrain());
            Assert.True(AiPlayer.PreTrainDict.Count > 4000);

            var board = Play((1, 1), (0, 0));
            // The lookup needs Board equality to match a loaded board with one built here; a
            // missing key throws.
            var loaded = AiPlayer.PreTrainDict[board];
            var computed = AiPlayer.GetAllMoves(board);
            Assert.Equal(computed.Count, loaded.Count);
            for (int i = 0; i < computed.Count; ++i)
            {
                var (a, b) = (computed[i].Item1, loaded[i].Item1);
                Assert.Equal((a.Y, a.X, a.Wins, a.Losses, a.Draws, a.SureWin, a.SureLoss),
                             (b.Y, b.X, b.Wins, b.Losses, b.Draws, b.SureWin, b.SureLoss));
                Assert.True(computed[i].Item2.Equals(loaded[i].Item2));
            }
        }

        [Theory]
        [InlineData("0,0 1,0 0,1 1,1 0,2")]      // row
        [InlineData("0,1 0,0 1,1 0,2 2,1")]      // column
        [InlineData("0,0 0,1 1,1 0,2 2,2")]      // diagonal
        [InlineData("0,2 0,1 1,1 0,0 2,0")]      // other diagonal
        public void ALineWinsAndEndsTheGame(string moves)
        {
            // Each token is 'y,x' with one digit each: m[..1] is the row and m[2..] the column, so
            // '0,2' gives (0, 2).
            var board = Play(moves.Split(' ').Select(m => (int.Parse(m[..1]), int.Parse(m[2..]))).ToArray());
            Assert.True(board.IsFinished);
            Assert.Equal(Board.Player1, board.Winner);
            // i / 3 is the row and i % 3 the column; in the row case cells 0 to 4 are taken, so i
            // = 5 gives (1, 2).
            int empty = Enumerable.Range(0, 9).First(i => board.Cells[i / 3, i % 3] == 0);
            Assert.False(board.Move(empty / 3, empty % 3)); // a finished board refuses moves
        }

        [Fact]
        public void NineMovesWithNoLineDrawAndAnOccupiedCellIsRefused()
        {
            // Eight moves leave only (1, 0) free; with X there the rows read XOX, XOO, OXX and no
            // line of three forms.
            var board = Play((0, 0), (1, 1), (2, 2), (0, 1), (2, 1), (2, 0), (0, 2), (1, 2));
            Assert.False(board.Move(1, 1));
            Assert.False(board.IsFinished);
            Assert.True(board.Move(1, 0));
            Assert.True(board.IsFinished);
            Assert.Equal(Board.NoPlayer, board.Winner);
        }

        [Fact]
        public void ImportRawJSONReadsNineCellsAndRefusesTheRest()
        {
            // Cells are read row by row, so index 4 is (1, 1) and index 8 is (2, 2); two 1s
            // against one 2 leave player 2 to move.
            var board = Board.ImportRawJSON("[1,0,0,0,2,0,0,0,1]");
            Assert.Equal(1, board.Cells[0, 0]);
            Assert.Equal(2, board.Cells[1, 1]);
            Assert.Equal(1, board.Cells[2, 2]);
            Assert.Equal(2, board.PlayerToMove);
            Assert.False(board.IsFinished);

            // a board with a line, or a full one, is finished as it is read
            var won = Board.ImportRawJSON("[1,1,1,2,2,0,0,0,0]");
            Assert.True(won.IsFinished);
            Assert.Equal(Board.Player1, won.Winner);
            // (2, 2) is empty here, so the refusal comes from the board being finished.
            Assert.False(won.Move(2, 2));
            Assert.True(Board.ImportRawJSON("[1,2,1,1,2,2,2,1,1]").IsFinished);

            Assert.Null(Board.ImportRawJSON(""));
            Assert.Null(Board.ImportRawJSON("1,0,0,0,2,0,0,0,1"));
            Assert.Null(Board.ImportRawJSON("[1,0,0,0,2,0,0,0]"));
        }
    }
}
