/*
 * Card ranks numbered 1 to 13, so rank arithmetic matches face values.
 */
namespace Solitaire.Game.Model
{
    public enum Rank : byte
    {
        Ace = 1, Two, Three, Four, Five, Six, Seven, Eight, Nine, Ten, Jack, Queen, King
    }
}
