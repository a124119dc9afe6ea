/*
 * Holds a 3 by 3 tic-tac-toe position in Cells, where 0 is empty and 1 or 2 marks a player,
 * together with whose turn it is, the winner and whether play has ended. Move places the current
 * player's mark, rechecks the lines through CheckIsWinner and flips the turn; the private cell
 * constructor rebuilds the same state from raw cells for ImportRawJSON. Equality and hashing use
 * the move count and cells so boards can key a dictionary, and Read and Write share one binary
 * layout.
 */
using System;
using System.IO;

namespace TicTacToeLogic
{
    public class Board : IEquatable<Board>
    {
        public const int Width = 3;
        public const int Height = 3;
        public const byte NoPlayer = 0;
        public const byte Player1 = 1;

        public enum Owner
        {
            X = 1,
            O = 2
        }

        /// <summary>
        /// Indexed [y, x], row first.
        /// </summary>
        public byte[,] Cells;
        public bool IsFinished { get; private set; }
        public byte PlayerToMove { get; private set; }
        public byte Winner { get; private set; }
        /// <summary>
        /// Number of marks placed; the game is declared finished when it reaches 9 without a
        /// winner.
        /// </summary>
        int _moves = 0;

        public Board(byte playerToMove = 1)
        {
            Cells = new byte[Height, Width];
            PlayerToMove = playerToMove;
        }

        /// <summary>
        /// Derives the turn by toggling once per filled cell, assuming player 1 started: three
        /// filled cells toggle 1 to 2 to 1 to 2, so player 2 moves next.
        /// </summary>
        private Board(byte[,] cells)
        {
            Cells = cells;
            PlayerToMove = 1;

            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    if (Cells[y, x] != 0)
                    {
                        _moves++;
                        PlayerToMove = PlayerToMove == 1 ? (byte)2 : (byte)1;
                    }
                }
            }

            Winner = CheckIsWinner();
            IsFinished = Winner != 0 || _moves == 9;
        }

        /// <summary>
        /// Accepts text like [1,0,2,0,1,0,0,0,2]: exactly nine comma-separated values in row-major
        /// order, so index 4 lands in cells[1, 1]. Returns null for empty text, missing brackets or
        /// a different count, while byte.Parse throws on a value it cannot parse.
        /// </summary>
        public static Board ImportRawJSON(string content)
        {
            if (string.IsNullOrEmpty(content))
                return null;

            if (content[0] == '[' && content[content.Length - 1] == ']')
            {
                content = content.Substring(1, content.Length - 2); //remove [ and ]
                string[] split = content.Split(',');
                if (split.Length != 9)
                    return null;

                byte[,] cells = new byte[Height, Width];
                for (int i = 0; i < split.Length; ++i)
                {
                    cells[i / Width, i % Width] = byte.Parse(split[i]);
                }

                return new Board(cells);
            }
            return null;
        }

        public Board Clone()
        {
            Board clone = new Board();
            // Copies all nine cells; Array.Copy walks the two-dimensional array in row-major
            // order, so the layout is kept.
            Array.Copy(Cells, clone.Cells, Cells.Length);

            clone.IsFinished = IsFinished;
            clone.PlayerToMove = PlayerToMove;
            clone.Winner = Winner;
            clone._moves = _moves;

            return clone;
        }

        /// <summary>
        /// Returns false without changing anything if the game is over or the cell is taken; after
        /// a winning or final move the turn still flips.
        /// </summary>
        public bool Move(int y, int x)
        {
            if (IsFinished || Cells[y, x] != 0)
                return false;

            Cells[y, x] = PlayerToMove;
            _moves++;

            byte res = CheckIsWinner();

            if (res != 0)
            {
                Winner = res;
                IsFinished = true;
            }
            else if (_moves == 9)
            {
                IsFinished = true;
            }

            PlayerToMove = PlayerToMove == 1 ? (byte)2 : (byte)1;

            return true;
        }

        /// <summary>
        /// Returns the mark shared by a full row, column or diagonal, checked in that order, or 0
        /// if there is none.
        /// </summary>
        byte CheckIsWinner()
        {
            for (int y = 0; y < Height; ++y)
            {
                if (Cells[y, 0] != 0 && Cells[y, 0] == Cells[y, 1] && Cells[y, 1] == Cells[y, 2])
                    return Cells[y,1];
            }

            for (int x = 0; x < Width; ++x)
            {
                if (Cells[0, x] != 0 && Cells[0, x] == Cells[1, x] && Cells[1, x] == Cells[2, x])
                    return Cells[1, x];
            }

            if (Cells[0, 0] != 0 && Cells[0, 0] == Cells[1, 1] && Cells[1, 1] == Cells[2, 2])
                return Cells[1, 1];

            if (Cells[0, 2] != 0 && Cells[0, 2] == Cells[1, 1] && Cells[1, 1] == Cells[2, 0])
                return Cells[1, 1];

            return 0;
        }

        /// <summary>
        /// Compares the move count first as a quick rejection, then every cell; turn, winner and
        /// finished state are not compared.
        /// </summary>
        public bool Equals(Board other)
        {
            if (_moves != other._moves)
                return false;

            for (int y = 0; y < Height; ++y)
                for (int x = 0; x < Width; ++x)
                {
                    if (Cells[y, x] != other.Cells[y, x])
                        return false;
                }

            return true;
        }

        /// <summary>
        /// Uses only the move count, corner [0, 0] and centre, all of which Equals also compares,
        /// so equal boards hash alike; e.g. 3 moves, corner 1 and centre 2 give 3 + 11 + 242 = 256.
        /// </summary>
        public override int GetHashCode()
        {
            return _moves + (Cells[0, 0] * 11) + (Cells[1, 1] * 121);
        }

        /// <summary>
        /// Reads the layout written by Write: Int32 move count, nine cell bytes row by row, then
        /// finished flag, player to move and winner.
        /// </summary>
        public static Board Read(BinaryReader br)
        {
            Board result = new Board();

            result._moves = br.ReadInt32();

            for (int y = 0; y < Height; ++y)
                for (int x = 0; x < Width; ++x)
                    result.Cells[y, x] = br.ReadByte();

            result.IsFinished = br.ReadBoolean();
            result.PlayerToMove = br.ReadByte();
            result.Winner = br.ReadByte();

            return result;
        }

        /// <summary>
        /// Field order here must match Read.
        /// </summary>
        public void Write(BinaryWriter bw)
        {
            bw.Write(_moves);
            for (int y = 0; y < Height; ++y)
                for (int x = 0; x < Width; ++x)
                    bw.Write(Cells[y, x]);

            bw.Write(IsFinished);
            bw.Write(PlayerToMove);
            bw.Write(Winner);
        }
    }
}
