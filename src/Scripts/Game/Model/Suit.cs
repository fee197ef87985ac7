/*
 * Suits 0 to 3, used as numbers for card ids and sprite indexes.
 */
namespace Solitaire.Game.Model
{
    public enum Suit : byte
    {
        Clubs, Diamonds, Hearts, Spades
    }
}
