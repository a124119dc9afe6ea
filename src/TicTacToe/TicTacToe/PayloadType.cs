/*
 * Values are numbered from 1, so GameMove is 2 and GameQuit is 3.
 */
namespace TicTacToe
{
    public enum PayloadType
    {
        Nickname = 1,
        GameMove,
        GameQuit
    }
}
