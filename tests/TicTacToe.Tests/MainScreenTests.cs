/*
 * Drives the whole app through PhoneScreen as a user would: the main screen's autoplay, settings
 * kept across launches, and the rate prompt. Board states are asserted after wait commands that
 * pass the host's clock, and a second PhoneScreen on the same Folder stands for the next launch,
 * reading what the first one saved.
 */
using System;
using System.IO;
using Xunit;

namespace TicTacToe.Tests
{
    public class MainScreenTests
    {
        [Fact]
        public void TheAppStartsOnTheMainScreenWhoseAutoplayPlaysGameAfterGame()
        {
            var phone = new PhoneScreen();
            Assert.Contains("MainActivity (Theme_TicTacToeDark)", phone.Screen);
            Assert.Equal(".........", phone.Board());

            // Split('X').Length - 1 counts the X cells: "X........" splits into two pieces, so one
            // X.
            phone.Run("wait 700");
            Assert.Equal(1, phone.Board().Split('X').Length - 1);

            phone.Run("wait 5600");
            Assert.DoesNotContain(".", phone.Board());

            // 2100 ms later the board is cleared, and 700 ms after that one X is down again, so
            // the autoplay repeats its opening.
            phone.Run("wait 2100");
            Assert.Equal(".........", phone.Board());
            phone.Run("wait 700");
            Assert.Equal(1, phone.Board().Split('X').Length - 1);
        }

        [Fact]
        public void SettingsAreKeptAcrossRunsAndReachTheMainScreenAndTheGames()
        {
            var phone = new PhoneScreen();
            // Spinner positions count from 0: theme 1 later shows as Dark <Light>, and pause-after
            // 0 as <2> 5.
            phone.Run("tap buttonSettings", "pick spinnerTheme 1", "tap switchAnimation", "pick spinnerPauseAfter 0", "type editTextNickname Alice");
            Assert.Contains("SettingsActivity [up] (Theme_TicTacToeLight)", phone.Screen);
            Assert.Contains("MainActivity (Theme_TicTacToeLight)", phone.Run("up"));

            var again = new PhoneScreen(phone.Folder);
            Assert.Contains("MainActivity (Theme_TicTacToeLight)", again.Screen);
            again.Run("tap buttonSettings");
            Assert.Contains("spinnerTheme Spinner Dark <Light>", again.Screen);
            Assert.Contains("[Animation: off]", again.Screen);
            Assert.Contains("spinnerPauseAfter Spinner <2> 5", again.Screen);
            Assert.Contains("editTextNickname EditText \"Alice\"", again.Screen);

            // with the animation off, the AI's first move lands at once
            again.Run("back", "tap buttonPlay");
            Assert.Contains("TicTacToeActivity (Theme_TicTacToeLight)", again.Screen);
            // No wait runs before this check, so the X must already be on the board.
            Assert.Equal(1, again.Board().Split('X').Length - 1);
        }

        static PhoneScreen ThirdLaunchThreeDaysOn()
        {
            // This launch creates the phone1 folder that WriteAllText needs; its preferences are
            // then replaced.
            var phone = new PhoneScreen();
            long threeDaysAgo = DateTime.Today.AddDays(-3).ToBinary();
            // A launch count of 2 makes the next PhoneScreen the third launch, and the
            // first-launch date is stored as DateTime.ToBinary.
            File.WriteAllText(phone.PreferencesFile(), $"<map><int name=\"rate_app_launch_count\" value=\"2\" /><long name=\"rate_app_date_firstlaunch\" value=\"{threeDaysAgo}\" /></map>");
            var third = new PhoneScreen(phone.Folder);
            Assert.Contains("-- dialog: Rate this app --", third.Screen);
            return third;
        }

        [Fact]
        public void TheRatePromptOpensOnTheThirdLaunchAfterThreeDaysAndEachButtonDoesItsPart()
        {
            Assert.DoesNotContain("Rate this app", new PhoneScreen().Screen);

            var rate = ThirdLaunchThreeDaysOn();
            Assert.Contains("browser: https://play.google.com/store/apps/details?id=com.fentario.TicTacToe", rate.Run("tap Rate it now"));
            Assert.DoesNotContain("Rate this app", rate.Screen);
            Assert.DoesNotContain("Rate this app", new PhoneScreen(rate.Folder).Screen);

            var later = ThirdLaunchThreeDaysOn();
            later.Run("tap Remind me later");
            Assert.Contains("name=\"rate_app_date_firstlaunch\" value=\"0\"", File.ReadAllText(later.PreferencesFile()));
            Assert.DoesNotContain("Rate this app", new PhoneScreen(later.Folder).Screen);

            var no = ThirdLaunchThreeDaysOn();
            Assert.DoesNotContain("Rate this app", no.Run("tap No, thanks"));
            Assert.Contains("name=\"rate_app_noshow\" value=\"true\"", File.ReadAllText(no.PreferencesFile()));
        }
    }
}
