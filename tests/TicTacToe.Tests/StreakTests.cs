/*
 * Plays whole games against the app, using the logic's AiPlayer to choose the player's moves. Read
 * turns the drawn board back into a Board, and Choose picks a cell either as the AI would or from
 * the moves marked SureLoss. StartStreak sets pause-after to its first entry, turns the animation
 * off unless asked not to, and starts a game. The tests then follow draws to the pause screen, a
 * loss to the streak report, a bad move and the minute limit.
 */
using System.Linq;
using System.Threading;
using TicTacToeLogic;
using Xunit;

namespace TicTacToe.Tests
{
    public class StreakTests
    {
        /// <summary>The screen's board as the logic reads it: X is player 1, O player 2.</summary>
        static Board Read(PhoneScreen phone) =>
            Board.ImportRawJSON("[" + string.Join(",", phone.Board().Select(c => c == 'X' ? 1 : c == 'O' ? 2 : 0)) + "]");

        /// <summary>The player's move: the best one, or one that the AI then wins.</summary>
        static int Choose(PhoneScreen phone, bool losing)
        {
            // Read turns "X...O...." into [1,0,0,0,2,0,0,0,0] for ImportRawJSON.
            Board board = Read(phone);
            // First throws when no move is marked SureLoss, so the board must allow a losing move.
            MoveWithResult move = losing
                ? AiPlayer.GetAllMoves(board).Select(m => m.Item1).First(m => m.SureLoss)
                : AiPlayer.GetMove(board);
            // (y, x) becomes the row-major cell that Touch takes: (1, 2) is 5.
            return move.Y * 3 + move.X;
        }

        static PhoneScreen StartStreak(string button, bool animation = false)
        {
            var phone = new PhoneScreen();
            // Index 0 shows as 2 in the settings, so the pause comes after two draws.
            phone.Run("tap buttonSettings", "pick spinnerPauseAfter 0");
            if (!animation)
                phone.Run("tap switchAnimation");
            phone.Run("up", "tap " + button);
            return phone;
        }

        static void PlayDraw(PhoneScreen phone)
        {
            // Five bounds the loop, so a stuck game stops here and the assert below prints the
            // screen.
            for (int i = 0; i < 5 && phone.Board().Contains('.'); ++i)
                phone.Touch(Choose(phone, false));
            Assert.True(!phone.Board().Contains('.'), phone.Screen);
            phone.Run("wait 500");
        }

        [Fact]
        public void DrawsCountPauseAfterTheSetNumberAndALossEndsTheStreakInItsReport()
        {
            var phone = StartStreak("buttonPlay");
            PlayDraw(phone);
            Assert.Contains("drawsView TextView \"Draw streak: 1\"", phone.Screen);
            Assert.Equal(1, phone.Board().Count(c => c == 'X'));

            PlayDraw(phone);
            Assert.Contains("PauseActivity", phone.Screen);
            Assert.Contains("textView_line1 TextView \"Pause\"", phone.Screen);
            Assert.Contains("[interstitial ad]", phone.Screen);

            phone.Run("tap buttonContinue");
            Assert.Contains("TicTacToeActivity", phone.Screen);
            Assert.Contains("\"Draw streak: 2\"", phone.Screen);
            Assert.Equal(1, phone.Board().Count(c => c == 'X'));

            // a bad move, then the best ones, until the AI has won
            phone.Touch(Choose(phone, true));
            for (int i = 0; i < 3; ++i)
                phone.Touch(Choose(phone, false));
            phone.Run("wait 3000");
            Assert.Contains("StreakReportActivity", phone.Screen);
            Assert.Contains("textView_line1 TextView \"Draw streak: 2\"", phone.Screen);
            Assert.Matches("textView_line2 TextView \"Average time per move: \\d+\\.\\d\\ds\"", phone.Screen);
            // "[interstitial ad]" has no "[ad]" in it, so this counts only the two banners.
            Assert.Equal(2, phone.Screen.Split("[ad]").Length - 1);
            Assert.DoesNotContain("[interstitial ad]", phone.Screen);

            Assert.Contains("MainActivity", phone.Run("tap buttonContinue"));
        }
    
        [Fact]
        public void ABadMoveIsToldWithAVibrationAndTheBackButtonStaysInTheGame()
        {
            var phone = StartStreak("buttonPlay", animation: true);
            Assert.Equal(".........", phone.Board());
            phone.Run("wait 200");
            Assert.Contains("toast: Back button disabled while in game", phone.Run("back"));
            Assert.Contains("TicTacToeActivity", phone.Screen);

            phone.Touch(Choose(phone, true));
            phone.Run("wait 400");
            Assert.Contains("messageView TextView \"Bad move!\"", phone.Screen);
            Assert.Contains("vibration: 150 ms", phone.Screen);
        }

        [Fact]
        public void PlayOneMinuteEndsTheStreakWhenTheMinuteOfThinkingIsUp()
        {
            var phone = StartStreak("buttonPlayOneMinute");
            // Real time must pass here, not only the host's clock: after 2.1 s of sleep and a 1000
            // ms wait, the display may read 2 to 4 seconds.
            Thread.Sleep(2100);
            Assert.Matches("timeView TextView \"Time: 00:0[2-4]\"", phone.Run("wait 1000"));

            Thread.Sleep(58000);
            phone.Run("wait 1000");
            Assert.Contains("messageView TextView \"Time Up!\"", phone.Screen);
            Assert.Contains("timeView TextView \"Time: 01:00\"", phone.Screen);

            phone.Run("wait 1500");
            Assert.Contains("textView_line1 TextView \"Draw streak: 0 in 1 min\"", phone.Screen);
        }
    }
}
