/*
 * Enumerates seven challenge criteria, from three star levels to difficulty.
 */
namespace VelbeNix
{
    public enum ChallengeCritera
    {
        StarOne,
        StarTwo,
        StarThree,
        Cluster,
        Time,
        Type,
        Difficult,
    }
}
