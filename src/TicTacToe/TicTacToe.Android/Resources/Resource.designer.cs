// Kept by hand to match the files under Resources/, as Xamarin.Android keeps it.
namespace TicTacToe
{
    public partial class Resource
    {
        public partial class Array
        {
            public const int currentTheme = 0x7f020000;
            public const int pauseAfterDraws = 0x7f020001;
            public const int nearby_devices_searching = 0x7f020002;
        }

        public partial class Id
        {
            public const int ticTacToeView = 0x7f080000;
            public const int buttonPlay = 0x7f080001;
            public const int buttonPlayOneMinute = 0x7f080002;
            public const int buttonTwoPlayers = 0x7f080003;
            public const int buttonCreateGame = 0x7f080004;
            public const int buttonJoinGame = 0x7f080005;
            public const int buttonSettings = 0x7f080006;
            public const int adview1 = 0x7f080007;
            public const int textView_line1 = 0x7f080008;
            public const int textView_line2 = 0x7f080009;
            public const int buttonContinue = 0x7f08000a;
            public const int adview2 = 0x7f08000b;
            public const int textViewP1 = 0x7f08000c;
            public const int textViewWinsP1 = 0x7f08000d;
            public const int drawTextView = 0x7f08000e;
            public const int textViewWinsP2 = 0x7f08000f;
            public const int textViewP2 = 0x7f080010;
            public const int messageTextView = 0x7f080011;
            public const int editNickname = 0x7f080012;
            public const int drawsView = 0x7f080013;
            public const int timeView = 0x7f080014;
            public const int messageView = 0x7f080015;
            public const int spinnerTheme = 0x7f080016;
            public const int switchAnimation = 0x7f080017;
            public const int spinnerPauseAfter = 0x7f080018;
            public const int editTextNickname = 0x7f080019;
        }

        public partial class Layout
        {
            public const int activity_main = 0x7f0b0000;
            public const int activity_streakreport = 0x7f0b0001;
            public const int activity_tictactoe = 0x7f0b0002;
            public const int enter_nickname = 0x7f0b0003;
            public const int game_layout = 0x7f0b0004;
            public const int settings_layout = 0x7f0b0005;
        }

        public partial class String
        {
            public const int accept_player2 = 0x7f0f0000;
            public const int nearby_devices = 0x7f0f0001;
            public const int admob_interstitial_id = 0x7f0f0002;
        }

        public partial class Style
        {
            public const int Theme_TicTacToeDark = 0x7f100000;
            public const int Theme_TicTacToeLight = 0x7f100001;
        }
    }
}
