/*
 * Byte keys of the room properties for the game's setup and its start and end times.
 */
namespace Solitaire.Network.Property.Key
{
    public enum Room : byte
    {
        GameLayout = 1,
        GameSeed = 2,
        AllowStackFromFoundation = 3,
        ServerInteraction = 4,
        GameStartTime = 5,
        GameEndTime = 6
    }
}
