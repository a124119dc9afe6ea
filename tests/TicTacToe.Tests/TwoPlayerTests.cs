/*
 * xUnit tests that script a PhoneScreen harness through two-player tic-tac-toe, first with both
 * players on one phone and then between two phones joined over a nearby connection. Run takes
 * scripted commands such as taps, typing, dialog answers, switching phones and waiting, and
 * returns the screen text; Touch taps a board cell; Board gives the nine cells as a string, with
 * '.' for an empty cell. Each test builds its own PhoneScreen, and Move and Connect wrap the
 * command sequences the tests share.
 */
using Xunit;

namespace TicTacToe.Tests
{
    public class TwoPlayerTests
    {
        /// <summary>
        /// Switches to the given phone, touches the cell, then waits 300 before the next command
        /// runs.
        /// </summary>
        static void Move(PhoneScreen phones, int phone, int cell)
        {
            phones.Run("phone " + phone);
            phones.Touch(cell);
            phones.Run("wait 300");
        }

        [Fact]
        public void TwoPlayersTakeTurnsOnOnePhoneAndTheirScoresReachTheReport()
        {
            var phone = new PhoneScreen();
            phone.Run("tap buttonTwoPlayers");
            Assert.Contains("messageTextView TextView \"Player1 to move\"", phone.Screen);
            // Both players move from phone 1; cells 0, 3, 1, 4 alternate X and O, which gives
            // "XX.OO....".
            foreach (int cell in new[] { 0, 3, 1, 4 })
                Move(phone, 1, cell);
            Assert.Equal("XX.OO....", phone.Board());
            // Cell 2 completes the top row 0, 1, 2 for Player1.
            Move(phone, 1, 2);
            Assert.Contains("messageTextView TextView \"Player1 won\"", phone.Screen);
            Assert.Contains("textViewWinsP1 TextView \"1\"", phone.Screen);

            // After waiting 3000 a new game begins with Player2 first, and the O at cell 4 shows
            // Player2 keeps the O mark.
            phone.Run("wait 3000");
            Assert.Contains("messageTextView TextView \"Player2 to move\"", phone.Screen);
            Move(phone, 1, 4);
            Assert.Equal("....O....", phone.Board());

            phone.Run("up");
            Assert.Contains("textView_line1 TextView \"Player1 wins:1\"", phone.Screen);
            Assert.Contains("textView_line2 TextView \"Player2 wins:0\"", phone.Screen);
        }

        /// <summary>Alice creates a game on phone 1, Bob joins it from phone 2.</summary>
        static PhoneScreen Connect(string answer = "ok")
        {
            var phones = new PhoneScreen();
            // Phone 1 creates the game as Alice, and the two "ok" answers clear the dialogs that
            // follow; phone 2 joins as Bob and picks the first listed game.
            phones.Run("tap buttonCreateGame", "type editNickname Alice", "ok", "ok", "wait 10");
            phones.Run("phone 2", "tap buttonJoinGame", "type editNickname Bob", "ok", "ok", "wait 10", "item 0");
            phones.Run("phone 1", "wait 10");
            Assert.Contains("-- dialog: Accept player 2? --\nBob", phones.Screen);
            // The default "ok" accepts Bob, while "cancel" rejects him, as the rejection test
            // does.
            phones.Run(answer, "wait 10");
            return phones;
        }

        [Fact]
        public void TwoGamesInARowOverNearbyShowOnBothPhones()
        {
            var phones = Connect();
            string[] screens = new string[3];
            // Both checks each phone for the expected text and both names, storing screens by
            // phone number so index 0 stays unused, then requires the text from ticTacToeView
            // onward to match on both phones.
            void Both(string expected)
            {
                for (int phone = 1; phone <= 2; ++phone)
                {
                    screens[phone] = phones.Run("phone " + phone);
                    Assert.Contains(expected, screens[phone]);
                    Assert.Contains("textViewP1 TextView \"Alice\"", screens[phone]);
                    Assert.Contains("textViewP2 TextView \"Bob\"", screens[phone]);
                }
                Assert.Equal(screens[1].Substring(screens[1].IndexOf("ticTacToeView")), screens[2].Substring(screens[2].IndexOf("ticTacToeView")));
            }

            Both("\"Alice to move\"");
            foreach (var (phone, cell) in new[] { (1, 0), (2, 3), (1, 1), (2, 4) })
                Move(phones, phone, cell);
            Both("\"Alice to move\"");
            Assert.Equal("XX.OO....", phones.Board());
            Move(phones, 1, 2);
            Both("\"Alice won\"");
            Both("textViewWinsP1 TextView \"1\"");

            phones.Run("wait 3000");
            Both("\"Bob to move\"");
            // Trace with Bob as O: O4, X0, O8, X2, O1, X7, O6, X3, O5 gives "XOXXOOOXO", which has
            // no line of three, so the game is a draw.
            foreach (var (phone, cell) in new[] { (2, 4), (1, 0), (2, 8), (1, 2), (2, 1), (1, 7), (2, 6), (1, 3), (2, 5) })
                Move(phones, phone, cell);
            Both("\"Draw\"");
            Both("drawTextView TextView \"1\"");
            Assert.Equal("XOXXOOOXO", phones.Board());
        }
    
        [Fact]
        public void OnlyThePlayerToMoveMayMoveAndUpTellsTheOtherPhoneThatThePlayerLeft()
        {
            var phones = Connect();
            phones.Run("phone 2");
            // Bob touches while it is Alice's turn, so a toast appears and the board stays empty.
            Assert.Contains("toast: Wait your turn!", phones.Touch(0));
            Assert.Equal(".........", phones.Board());

            phones.Run("phone 1", "up");
            Assert.Contains("MainActivity", phones.Screen);
            phones.Run("wait 10", "phone 2");
            Assert.Contains("messageTextView TextView \"Alice has left the game\"", phones.Screen);
        }

        [Fact]
        public void ARejectedConnectionIsToldToTheJoiningPhone()
        {
            var phones = Connect("cancel");
            Assert.Contains("messageTextView TextView \"Connection Rejected\"", phones.Run("phone 2"));
        }

        [Fact]
        public void TheSearchingLineCannotBePickedAndTheGameShowsUpOnceCreated()
        {
            var phones = new PhoneScreen();
            // Bob's nickname is set in settings first, so a single "ok" follows the join tap.
            phones.Run("tap buttonSettings", "type editTextNickname Bob", "up", "tap buttonJoinGame", "ok", "wait 10");
            Assert.Contains("item 0: Searching for nearby games", phones.Screen);
            // Picking the searching line reopens the games dialog instead of joining.
            Assert.Contains("-- dialog: Nearby games --", phones.Run("item 0"));

            phones.Run("phone 2", "tap buttonCreateGame", "type editNickname Alice", "ok", "ok", "wait 10", "phone 1");
            Assert.Contains("item 0: Alice", phones.Screen);
            Assert.DoesNotContain("Searching", phones.Screen);
        }

        [Fact]
        public void DenyingTheLocationPermissionClosesTheGameScreen()
        {
            var phones = new PhoneScreen();
            // Only one "ok" is answered here, so the location prompt is still showing, and
            // cancelling it returns to MainActivity.
            phones.Run("tap buttonCreateGame", "type editNickname Alice", "ok");
            Assert.Contains("Allow TicTacToe to access this device's location?", phones.Screen);
            Assert.Contains("MainActivity", phones.Run("cancel"));
        }
    }
}
