/*
 * Chooses a move for the side to play by scoring every empty cell through an exhaustive game-tree
 * search, or by looking up precomputed scores loaded from an embedded resource. GetAllMoves plays
 * each empty cell on a cloned board and, for unfinished results, recurses into the opponent's
 * replies, folding them back through GetInverseSum so counts stay from the original mover's view.
 * GetMove sorts those scored moves with MoveWithResult's ordering and picks randomly among the
 * tied best. LoadPreTrain fills the shared static PreTrainDict, which GetMove consults first
 * whenever it is not null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace TicTacToeLogic
{
    public class AiPlayer
    {
        /// <summary>
        /// Maps a position to its scored moves and resulting boards; stays null until LoadPreTrain
        /// has read the whole resource, and lookups rely on Board's Equals and GetHashCode.
        /// </summary>
        public static Dictionary<Board, List<(MoveWithResult, Board)>> PreTrainDict = null;
        public static MoveWithResult GetMove(Board board)
        {
            List<(MoveWithResult, Board)> list;
            if (PreTrainDict == null || !PreTrainDict.TryGetValue(board, out list))
                list = GetAllMoves(board);

            // Sorts in place, so a list taken from PreTrainDict is reordered there too; afterwards
            // index 0 holds the most preferred move under MoveWithResult.CompareTo.
            list.Sort(Compare);

            MoveWithResult result = list[0].Item1;

            // Counts the leading run of moves that compare equal to the best, e.g. if the first
            // three tie, count is 3 and one of list[0], list[1] or list[2] is chosen at random.
            int count = 0;
            for (int i = 0; i < list.Count && result.CompareTo(list[i].Item1) == 0; ++i)
            {
                count++;
            }

            if (count > 1)
            {
                Random random = new Random();
                result = list[random.Next(count)].Item1;
            }

            return result;
        }

        /// <summary>
        /// Returns one entry per empty cell, row by row, each scored by summing over every finished
        /// game reachable from that move; a move that ends the game scores one win or, since a move
        /// cannot lose for the player making it, one draw.
        /// </summary>
        static internal List<(MoveWithResult, Board)> GetAllMoves(Board board)
        {
            List<(MoveWithResult, Board)> result = new List<(MoveWithResult, Board)>();
            byte playerToMove = board.PlayerToMove;
            bool anyUnfinished = false;

            for (int y = 0; y < Board.Height; ++y)
            {
                for (int x = 0; x < Board.Width; ++x)
                {
                    if (board.Cells[y, x] == 0)
                    {
                        Board newBoard = board.Clone();
                        newBoard.Move(y, x);

                        MoveWithResult item = new MoveWithResult { X = x, Y = y };

                        if (newBoard.IsFinished)
                        {
                            if (newBoard.Winner == playerToMove)
                            {
                                item.Wins = 1;
                                item.SureWin = true;
                            }             
                            else
                                item.Draws = 1;
                        }
                        else
                            anyUnfinished = true;

                        result.Add((item, newBoard));
                    }
                }
            }

            // This second pass runs only after all immediate outcomes are set; each unfinished
            // child is expanded from the opponent's side and its inverted totals are added to the
            // move that led there.
            if (anyUnfinished)
                foreach (var (res, b) in result)
                {
                    if (!b.IsFinished)
                    {
                        MoveWithResult add = GetInverseSum(GetAllMoves(b));
                        res.Add(add);
                    }
                }

            return result;
        }

        /// <summary>
        /// Turns the opponent's scored replies into scores for the player who moved before them:
        /// their wins become our losses and vice versa, while draws carry over. Any reply that is a
        /// sure win for them marks a sure loss; all replies being sure losses for them marks a sure
        /// win.
        /// </summary>
        static MoveWithResult GetInverseSum(List<(MoveWithResult, Board)> moves)
        {
            MoveWithResult result = new MoveWithResult();
            uint count = 0;

            uint countSureWin = 0;
            uint countSureLoss = 0;

            foreach ((MoveWithResult res, _) in moves)
            {
                result.Wins += res.Losses;
                result.Losses += res.Wins;
                result.Draws += res.Draws;

                count++;

                if (res.SureWin) countSureWin++;
                if (res.SureLoss) countSureLoss++;
            }

            if (countSureWin > 0)
                result.SureLoss = true;

            if (countSureLoss == count)
                result.SureWin = true;

            return result;
        }

        static int Compare((MoveWithResult, Board) a, (MoveWithResult, Board) b)
            => a.Item1.CompareTo(b.Item1);

        /// <summary>
        /// Returns null on success or when already loaded, otherwise the exception text;
        /// PreTrainDict is assigned only after the whole stream is read, so a failure such as a
        /// duplicate board in dict.Add leaves it null.
        /// </summary>
        public static string LoadPreTrain()
        {
            if (PreTrainDict != null)
                return null;

            try
            {
                Dictionary<Board, List<(MoveWithResult, Board)>> dict = new Dictionary<Board, List<(MoveWithResult, Board)>>();
                using (BinaryReader br = new BinaryReader(typeof(AiPlayer).GetTypeInfo().Assembly.GetManifestResourceStream("TicTacToe.TicTacToe.bin")))
                {
                    long streamLength = br.BaseStream.Length;

                    while (br.BaseStream.Position < streamLength)
                    {
                        var (board, moves) = ReadBoardMoves(br);
                        dict.Add(board, moves);
                    }
                }
                PreTrainDict = dict;
            
                return null;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
         }

        /// <summary>
        /// Reads one record: a board, an Int32 count, then count pairs of MoveWithResult and
        /// resulting Board, in the order their Read methods expect.
        /// </summary>
        static (Board, List<(MoveWithResult, Board)>) ReadBoardMoves(BinaryReader br)
        {
            Board board = Board.Read(br);

            int count = br.ReadInt32();

            List<(MoveWithResult, Board)> result = new List<(MoveWithResult, Board)>(count);

            for (int i = 0; i < count; ++i)
            {
                var res = MoveWithResult.Read(br);
               
                var b = Board.Read(br);

                result.Add((res, b));
            }

            return (board, result);
        }
    }
}
