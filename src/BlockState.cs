/*
 * Five block states; Inactive, the first, is the default value.
 */
namespace VelbeNix
{
    public enum BlockState
    {
        Inactive,
        Falling,
        Exploding,
        Melting,
        Stopped,
    }
}
