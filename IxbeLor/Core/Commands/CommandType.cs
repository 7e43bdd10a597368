/*
 * Lists the two kinds of command an ICommand reports: PostLeaderboard, the zero default, and
 * OutOfCash.
 */
namespace IxbeLor.Core.Commands
{
    public enum CommandType
    {
        PostLeaderboard,
        OutOfCash
    }
}
