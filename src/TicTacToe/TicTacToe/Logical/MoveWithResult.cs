/*
 * Stores a candidate move's cell with counts of reachable won, lost and drawn games and flags for
 * a forced win or loss, all from the moving player's view. CompareTo orders moves so the preferred
 * one sorts first, Add merges subtree totals, and Read and Write share one binary layout.
 */
using System;
using System.IO;

namespace TicTacToeLogic
{
    public class MoveWithResult : IComparable<MoveWithResult>
    {
        public int Y, X;

        public uint Wins, Losses, Draws;

        public bool SureWin, SureLoss;

        /// <summary>
        /// Negative means this move is preferred. Priority: sure win, then not a sure loss, then
        /// fewer wins among sure wins, more losses among sure losses, then having any wins, then
        /// having no losses; two moves with 5 and 3 wins and the same flags compare equal.
        /// </summary>
        public int CompareTo(MoveWithResult other)
        {
            if (SureWin && !other.SureWin)
                return -1;

            if (!SureWin && other.SureWin)
                return 1;

            if (!SureLoss && other.SureLoss)
                return -1;

            if (SureLoss && !other.SureLoss)
                return 1;

            if (SureWin && Wins < other.Wins)
                return -1;

            if (SureWin && Wins > other.Wins)
                return 1;

            if (SureLoss && Losses > other.Losses)
                return -1;

            if (SureLoss && Losses < other.Losses)
                return 1;

            if (Wins > 0 && other.Wins == 0)
                return -1;

            if (Wins == 0 && 0 < other.Wins)
                return 1;

            if (Losses == 0 && 0 < other.Losses)
                return -1;

            if (Losses > 0 && other.Losses == 0)
                return 1;

            return 0;
        }

        /// <summary>
        /// Counts add up and each flag ends up set if either side had it.
        /// </summary>
        public void Add(MoveWithResult other)
        {
            Wins += other.Wins;
            Losses += other.Losses;
            Draws += other.Draws;

            SureWin |= other.SureWin;
            SureLoss |= other.SureLoss;
        }

        /// <summary>
        /// Reads fields in the same order Write emits them.
        /// </summary>
        public static MoveWithResult Read(BinaryReader br)
        {
            return new MoveWithResult
            {
                Y = br.ReadInt32(),
                X = br.ReadInt32(),
                Wins = br.ReadUInt32(),
                Losses = br.ReadUInt32(),
                Draws = br.ReadUInt32(),
                SureWin = br.ReadBoolean(),
                SureLoss = br.ReadBoolean()
            };
        }

        public void Write(BinaryWriter bw)
        {
            bw.Write(Y);
            bw.Write(X);
            bw.Write(Wins);
            bw.Write(Losses);
            bw.Write(Draws);
            bw.Write(SureWin);
            bw.Write(SureLoss);
        }
    }
}
