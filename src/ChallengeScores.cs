/*
 * Groups three integer scores, one for each star level of a challenge.
 */
namespace VelbeNix
{
    public struct ChallengeScores
    {
        public int OneStar, TwoStar, ThreeStar;
    }
}
