/*
 * Names the game modes; Clear shares Marathon's value, so code cannot tell the two apart.
 */
namespace VelbeNix
{
    public enum GameType
    {
        Marathon,
        Challenge,
        Puzzle,
        Clear = Marathon,
    }
}
