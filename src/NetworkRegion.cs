/*
 * Holds one region constant, US, with the value 2.
 */
namespace SolneVo
{
    public static class NetworkRegion
    {
        public const int US = 2;
    }
}
