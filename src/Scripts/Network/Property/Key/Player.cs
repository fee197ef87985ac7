/*
 * Names six per-player values by the byte codes one through six.
 */
namespace Solitaire.Network.Property.Key
{
    public enum Player : byte
    {
        Avatar = 1,
        Coins = 2,
        Score = 3,
        Winner = 4,
        EndTime = 5,
        LastEventNumber = 6
    }
}
