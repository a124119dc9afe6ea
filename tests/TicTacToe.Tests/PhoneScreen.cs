/*
 * Wraps one Phones host, keeps its latest screen and fails the test on any rejected command; Touch
 * and Board map cell numbers to touches and to drawn cells. Tests run one at a time because each
 * Phones resets the shared static Clock.
 */
using System;
using System.IO;
using System.Linq;
using Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TicTacToe.Tests
{
    /// <summary>Runs the app on the phone host, as a user would, and reads its screen.</summary>
    public class PhoneScreen
    {
        public readonly string Folder;
        public readonly Phones Phones;
        public string Screen;

        public PhoneScreen(string folder = null)
        {
            Folder = folder ?? Directory.CreateTempSubdirectory("tictactoe").FullName;
            Phones = new Phones(Folder);
            Screen = Phones.Screen();
        }

        public string PreferencesFile(int phone = 1) => Path.Combine(Folder, "phone" + phone, "com.fentario.TicTacToe_preferences.xml");

        public string Run(params string[] commands)
        {
            foreach (string command in commands)
            {
                Screen = Phones.Run(command);
                // Phones.Run appends an error line starting "! ", so a rejected command fails the
                // test here.
                Assert.DoesNotContain("\n! ", Screen);
            }
            return Screen;
        }

        /// <summary>
        /// Cells are 360 units square and numbered row by row; cell 5 is touched at (900, 540).
        /// </summary>
        public string Touch(int cell) => Run($"touch ticTacToeView {cell % 3 * 360 + 180} {cell / 3 * 360 + 180}");

        /// <summary>The board of the screen's TicTacToeView, row by row: X, O or . for each cell.</summary>
        public string Board()
        {
            string[] grid = Screen.Split('\n').SkipWhile(l => !l.Contains("TicTacToeView")).Skip(1).TakeWhile(l => l.StartsWith("  ")).Select(l => l.Substring(2)).ToArray();
            return string.Concat(Enumerable.Range(0, 9).Select(cell =>
            {
                // Each cell reads 5 rows by 11 columns inside its 6-by-12 tile; for cell 4 that is
                // rows 7 to 11 and columns 13 to 23.
                string area = string.Concat(grid.Skip(cell / 3 * 6 + 1).Take(5).Select(l => new string(l.PadRight(36).Skip(cell % 3 * 12 + 1).Take(11).ToArray())));
                return area.Contains('o') ? 'O' : area.Contains('\\') ? 'X' : '.';
            }));
        }
    }
}
