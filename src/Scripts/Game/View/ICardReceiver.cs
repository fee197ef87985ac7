/*
 * Contract for a view that accepts a card dropped onto it.
 */
namespace Solitaire.Game.View
{
    public interface ICardReceiver
    {
        void OnCardDrop(CardView card);
    }
}
