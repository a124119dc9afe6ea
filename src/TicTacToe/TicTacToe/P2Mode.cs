/*
 * Lists three modes: same device, creating a game, or joining one.
 */
namespace TicTacToe
{
    public enum P2Mode
    {
        SameDevice,
        CreateGame,
        JoinGame
    }
}
