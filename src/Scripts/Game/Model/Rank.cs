namespace Solitaire.Game.Model
{
    public enum Rank : byte
    {
        None, Ace, Two, Three, Four, Five, Six, Seven, Eight, Nine, Ten, Jack, Queen, King
    }
}
