/*
 * Names four states of a game, from loading through running, paused and game over.
 */
namespace VelbeNix
{
    public enum GameState
    {
        Loading,
        Running,
        Paused,
        GameOver,
    }
}
