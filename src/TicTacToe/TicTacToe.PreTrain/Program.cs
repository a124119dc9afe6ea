using System.Collections.Generic;
using System.IO;
using TicTacToeLogic;

namespace TicTacToe.PreTrain
{
    /// <summary>
    /// Writes TicTacToe.bin, the moves of every unfinished board reachable from the first move,
    /// in the layout that AiPlayer.LoadPreTrain reads.
    /// Usage: dotnet run --project src/TicTacToe/TicTacToe.PreTrain -- OUTPUT_FILE
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Board must compare and hash by content, so a board reached by two move orders is
            // written only once.
            var seen = new HashSet<Board> { new Board(Board.Player1) };
            var queue = new Queue<Board>(seen);

            using (var bw = new BinaryWriter(File.Create(args.Length > 0 ? args[0] : "TicTacToe.bin")))
            {
                while (queue.Count > 0)
                {
                    Board board = queue.Dequeue();
                    var moves = AiPlayer.GetAllMoves(board);

                    board.Write(bw);
                    bw.Write(moves.Count);
                    foreach (var (move, next) in moves)
                    {
                        move.Write(bw);
                        next.Write(bw);
                        // Finished boards are written only as move results and get no entry of
                        // their own; Add is false for a board already queued.
                        if (!next.IsFinished && seen.Add(next))
                            queue.Enqueue(next);
                    }
                }
            }
        }
    }
}
