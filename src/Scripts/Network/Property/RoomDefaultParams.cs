/*
 * Holds one shared table of three bet amounts: 100, 500 and 1000.
 */
namespace Solitaire.Network.Property
{
    public static class RoomDefaultParams
    {
        public static readonly int[] Bets = { 100, 500, 1000 };
    }
}
