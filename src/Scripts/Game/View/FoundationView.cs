/*
 * Shows the foundation piles with one list of card views per suit, indexed by the suit's numeric
 * value and anchored at the matching CardPlaces transform. Initialize fills the lists from a card
 * pool to match the model's current foundation. A card dropped here from elsewhere raises
 * OnGenerateCommand with a waste or tableau command. AddCard, PlaceCard and ReturnCard keep the
 * lists and card positions in step, and a pointer release raises OnClick.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Solitaire.Game.Model;
using Solitaire.Game.Model.Commands;
using UnityEngine.EventSystems;

namespace Solitaire.Game.View
{
    public class FoundationView : MonoBehaviour, ICardPlace, ICardReceiver, IPointerUpHandler, IPointerDownHandler
    {
        [SerializeField]
        private BoxCollider2D                   boxCollider;
        /// <summary>
        /// Each list runs from its lowest rank at index 0 up to the top card of that suit.
        /// </summary>
        public List<CardView>[] Cards { get; set; }
        /// <summary>
        /// One anchor per suit, in the same order as Cards.
        /// </summary>
        public Transform[]      CardPlaces;

        public bool             AllowStackFromFoundation { get; set; }

        public event Action<IGameCommand>       OnGenerateCommand;
        public event Action<ICardReceiver>      OnClick;

        public void Initialize(Foundation foundation, GameObjectPool<CardView> cardPool, bool allowStackFromFoundation = false)
        {
            this.AllowStackFromFoundation = allowStackFromFoundation;
            Cards = new List<CardView>[foundation.NumberOfSuits];
            //Create foundation
            for (int i = 0; i < Cards.Length; i++)
            {
                Cards[i] = new List<CardView>();
                // Creates one view per rank value from 1 up to the rank the foundation holds for
                // the suit; e.g. a value of 3 gives three views.
                for (int j = 1; j <= (byte)foundation.GetCardRank((Suit)i); j++)
                {
                    var cardView = cardPool.GetObject(CardPlaces[i]);
                    cardView.Card = new Card((Suit)i, (Rank)j);
                    cardView.transform.position = CardPlaces[i].position;
                    cardView.CardPlace = this;

                    Cards[i].Add(cardView);
                } //for
            } //for
        } //InitializeCards

        public void SetCardActive(int suit, int indexFromEnd, bool active)
        {
            if (suit <0 || suit >= Cards.Length || indexFromEnd >= Cards[suit].Count || indexFromEnd < 0)
                return;

            // indexFromEnd 0 is the top card; e.g. with 5 cards, indexFromEnd 1 addresses element
            // 3.
            Cards[suit][Cards[suit].Count - 1 - indexFromEnd].gameObject.SetActive(active);
        } //SetCardActive

        public void OnCardDrop(CardView card)
        {
            //generate command
            if (OnGenerateCommand != null && card.CardPlace as FoundationView != this)
            {
                int pileIndex = card.TableauPileIndex;
                if (pileIndex == -1)
                {
                    OnGenerateCommand(new FoundationFromWasteCommand(false));
                }
                else
                {
                    OnGenerateCommand(new FoundationFromTableauCommand(pileIndex, false));
                }
            }//if
        } //OnCardDrop

        public void AddCard(CardView card, bool moveCard = false)
        {
            var suitIndex = (byte)card.Card.Suit;
            // Only records ownership here; the card moves only when moveCard is true.
            Cards[suitIndex].Add(card);
            card.CardPlace = this;
            if (moveCard)
                card.MoveToPlace();
        } //AddCard

        public void PlaceCard(CardView card)
        {
            var suitIndex = (byte)card.Card.Suit;

            if (!AllowStackFromFoundation)
            {
                // When stacking from the foundation is off, placed cards can't be picked up again.
                card.Interactable = false;
            }

            card.GlowActive = false;
            card.Deselect();
            card.Move(Vector3.zero, CardPlaces[suitIndex], false, true, 1);
        } //PlaceCard

        public CardView ReturnCard(int suit)
        {
            // Pops the suit's top card and re-enables interaction so it can be dragged again.
            var card = Cards[suit][Cards[suit].Count - 1];
            Cards[suit].RemoveAt(Cards[suit].Count - 1);
            card.Interactable = true;
            return card;
        } //ReturnCard

        public Bounds GetBounds()
        {
            return boxCollider.bounds;
        } //Bounds

        Transform ICardPlace.transform
        {
            get { return transform; }
        } //transform

        #region IPointerUpHandler implementation

        /// <summary>
        /// Left empty on purpose, because Unity's event system delivers OnPointerUp only to objects
        /// that also handle pointer down.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Raises OnClick with this view as the receiver, but only when there are subscribers.
            if (OnClick != null)
            {
                OnClick(this);
            }
        }

        #endregion
    }
}
