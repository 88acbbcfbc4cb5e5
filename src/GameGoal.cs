/*
 * Names four goals a game can track: score, blocks, moves and time.
 */
namespace VelbeNix
{
    public enum GameGoal
    {
        Score,
        Blocks,
        Moves,
        Time
    }
}
