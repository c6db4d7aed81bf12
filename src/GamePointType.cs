/*
 * Names two kinds of points: game points and reward points.
 */
namespace SolneVo
{
    public enum GamePointType
    {
        GamePoints,
        RewardPoints
    }
}
