/*
 * Byte-sized network event code; only Game, valued 1, is defined.
 */
namespace Solitaire.Network
{
    public enum GameEvent : byte
    {
        Game = 1
    }
}
