/*
 * A place cards rest in; CardView.MoveToPlace hands the card to its PlaceCard.
 */
using UnityEngine;

namespace Solitaire.Game.View
{
    public interface ICardPlace
    {
        Transform transform { get; }

        void PlaceCard(CardView card);
    }
}
