/*
 * Names three kinds of challenge: survival, score and block count.
 */
namespace VelbeNix
{
    public enum ChallengeType
    {
        Survival,
        Score,
        BlockCount
    }
}
