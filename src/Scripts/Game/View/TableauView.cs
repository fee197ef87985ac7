/*
 * Holds the card views of one tableau pile and keeps their layout and face state in step with the
 * model. showIndex marks the first face-up card: cards below it stack at CardFaceDownStackDistance
 * and cards from it onward at CardStackDistance, each offset from the card it sits on. The add and
 * remove methods shift showIndex and turn up the card that becomes the top of the face-down part,
 * while SetTableau keeps each card's index current. Drops onto the pile become commands for the
 * OnGenerateCommand listener, and a pointer-up raises OnClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solitaire.Game.Model.Commands;
using Solitaire.Global.Sound;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Solitaire.Game.View
{
    public class TableauView : MonoBehaviour, ICardPlace, ICardReceiver, IPointerUpHandler, IPointerDownHandler
    {
        public Vector3 CardStackDistance = new Vector3(0f, -40f, 0f);
        public Vector3 CardFaceDownStackDistance = new Vector3(0f, -20f, 0f);
        public int TableauPileIndex { get; set; }

        public event Action<IGameCommand> OnGenerateCommand;
        public event Action<ICardReceiver> OnClick;
        [SerializeField]
        private BoxCollider2D boxCollider;
        [NonSerialized]
        public List<CardView> CardViews;
        /// <summary>
        /// Index of the first face-up card; Init sets it, and the add, remove and GetMagicCard
        /// methods move it by one.
        /// </summary>
        private int showIndex = 0;
        public int ShowIndex
        {
            get
            {
                return this.showIndex;
            }
        }
        public CardView LastCard
        {
            get
            {
                return CardViews.Count > 0 ? CardViews[CardViews.Count - 1] : null;
            }
        }

        public void OnCardDrop(CardView card)
        {
            if(OnGenerateCommand != null)
            {
                // -1 means the card does not come from a tableau pile, so its CardPlace decides
                // between a foundation command and a waste command.
                int tableauIndex = card.TableauPileIndex;
                if(tableauIndex == -1)
                {
                    if(card.CardPlace is FoundationView)
                        OnGenerateCommand(new StackFromFoundationCommand(card.Card.Suit, TableauPileIndex));
                    else
                        OnGenerateCommand(new StackFromWasteCommand(TableauPileIndex));
                }
                else
                {
                    OnGenerateCommand(new MoveCardStackCommand(tableauIndex, TableauPileIndex, card.IndexInTableauPile));
                }
                card.MoveToPlace();
            }
        }

        public void StackCard(CardView card, int afterIndex, bool immediatelyChangeParent = true, bool sound = true)
        {
            // afterIndex is the card to sit on, and face-down spacing is used when that card lies
            // below showIndex. Example with showIndex 3: a card after index 2 gets (0, -20, 0),
            // and one after index 3 gets (0, -40, 0). An empty pile or a negative afterIndex
            // places the card at the pile origin.
            if(CardViews.Count > 0 && afterIndex >= 0)
            {
                if(afterIndex < showIndex)
                {
                    card.Move(CardFaceDownStackDistance, CardViews[afterIndex].transform, immediatelyChangeParent, sound);
                }
                else
                {
                    card.Move(CardStackDistance, CardViews[afterIndex].transform, immediatelyChangeParent, sound);
                }
            }
            else
            {
                card.Move(Vector3.zero, this.transform, immediatelyChangeParent, sound);
            }
        }

        public Vector3 GetStackPlace()
        {
            if(CardViews.Count > 0)
                return CardViews[CardViews.Count - 1].transform.TransformPoint(CardStackDistance);
            else
                return this.transform.position;
        }

        public CardView GetMagicCard(int index)
        {
            if(index < 0 || index >= CardViews.Count)
                return null;

            // Removing a card below the face-up boundary shifts that boundary down by one.
            if(this.showIndex > index && this.showIndex > 0)
                this.showIndex--;
            // When the removed card is the last and only face-up card and the one under it is face
            // down, the boundary moves down and that card is turned up.
            if(index == CardViews.Count - 1 && showIndex == CardViews.Count - 1 && index > 0 && !CardViews[index - 1].FaceUp)
            {
                if(showIndex > 0)
                    this.showIndex--;
                CardViews[showIndex].FaceUp = true;
            }

            // The card after the removed one is restacked on the card before it, or on the pile
            // origin when index is 0, and the later cards are renumbered. Example: 5 cards,
            // showIndex 3, index 1: showIndex becomes 2, card 2 sits on card 0 with the face-down
            // offset, and cards 2 to 4 become 1 to 3.
            if(index < CardViews.Count - 1)
                StackCard(CardViews[index + 1], index - 1);
            for(int i = index + 1; i < CardViews.Count; i++)
            {
                CardViews[i].SetTableau(this, i - 1);
            }
            CardView result = CardViews[index];
            CardViews.RemoveAt(index);
            result.FaceUp = true;
            return result;
        }

        public void AddCard(CardView card, bool changeShowIndex = false, bool moveCard = false)
        {
            // Turns the current first face-up card face down and moves it to the face-down offset,
            // then grows showIndex; the offset is skipped at index 0, which sits at the pile
            // origin.
            if(changeShowIndex)
            {
                if(CardViews.Count > 0)
                {
                    CardViews[showIndex].FaceUp = false;
                    if(showIndex > 0)
                        CardViews[showIndex].transform.localPosition = CardFaceDownStackDistance;
                }
                showIndex++;
            }
            CardViews.Add(card);
            card.SetTableau(this, CardViews.Count - 1);

            if(moveCard)
            {
                card.MoveToPlace();
            }
        }

        public void AddCards(List<CardView> cards, bool changeShowIndex = false, bool moveCard = false)
        {
            if(changeShowIndex)
            {
                if(CardViews.Count > 0)
                {
                    CardViews[showIndex].FaceUp = false;
                    if(showIndex > 0)
                        CardViews[showIndex].transform.localPosition = CardFaceDownStackDistance;
                }
                showIndex++;
            }
            int oldCount = CardViews.Count;
            CardViews.AddRange(cards);
            for(int i = oldCount; i < CardViews.Count; i++)
            {
                CardViews[i].SetTableau(this, i);
            }
            // Only the first appended card is told to move.
            if(moveCard)
            {
                CardViews[oldCount].MoveToPlace();
            }
        }

        public List<CardView> RemoveCards(int startIndex)
        {
            if(startIndex >= CardViews.Count || startIndex < 0)
            {
                return new List<CardView>();
            }
            // Taking from the first face-up card moves the boundary down, and the card left on top
            // is turned up if it was face down. Example: 6 cards, showIndex 4, startIndex 4:
            // showIndex becomes 3, card 3 is turned up, and cards 4 and 5 are returned.
            if(startIndex == showIndex && showIndex > 0)
            {
                showIndex--;
            }
            if(startIndex > 0 && !CardViews[startIndex - 1].FaceUp)
            {
                CardViews[startIndex - 1].FaceUp = true;
            }
            var result = CardViews.GetRange(startIndex, CardViews.Count - startIndex);
            CardViews.RemoveRange(startIndex, CardViews.Count - startIndex);

            return result;
        }

        public CardView RemoveCard()
        {
            if(CardViews.Count == 0)
                return null;
            // Applies the same boundary and flip rules as RemoveCards, but for the last card only;
            // an empty pile gives null.
            if(CardViews.Count - 1 == showIndex && showIndex > 0)
                showIndex--;
            if(CardViews.Count > 1 && !CardViews[CardViews.Count - 2].FaceUp)
            {
                CardViews[CardViews.Count - 2].FaceUp = true;
            }
            var removedCard = CardViews[CardViews.Count - 1];
            CardViews.RemoveAt(CardViews.Count - 1);
            return removedCard;
        }

        public void Init(List<Model.Card> cards, GameObjectPool<CardView> cardPool, int showIndex)
        {
            CardViews = new List<CardView>();
            // A null or empty list leaves showIndex unchanged.
            if(cards == null || cards.Count == 0)
                return;
            this.showIndex = showIndex;
            for(int i = 0; i < cards.Count; i++)
            {
                var cardView = cardPool.GetObject(this.transform);
                cardView.FaceUp = i >= showIndex;
                cardView.Card = cards[i];
                // Each card is stacked before it is added, so i - 1 names the previous card
                // already in the list; sound is off while the pile is dealt.
                StackCard(cardView, i - 1, true, false);
                CardViews.Add(cardView);
                cardView.SetTableau(this, i);
            }
        }

        public void PlaceCard(CardView card)
        {
            // The card is lifted to TopParent and stacked after the card before it, with false so
            // its parent is not changed at once.
            card.transform.SetParent(card.TopParent);
            StackCard(card, card.IndexInTableauPile - 1, false);
        }

        public Bounds GetBounds()
        {
            // Union of the pile's own collider and each card's collider, so the area grows with
            // the pile.
            Bounds bounds = this.boxCollider.bounds;
            for(int i = 0; i < CardViews.Count; i++)
                bounds.Encapsulate(CardViews[i].BoxCollider.bounds);
            return bounds;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if(OnClick != null)
                OnClick(this);
        }

        /// <summary>
        /// The empty handler is needed for the EventSystem to deliver OnPointerUp to this object.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
        }

        public override string ToString()
        {
            return string.Format("[TableauView: TableauPileIndex={0}, Cards = {1}]", TableauPileIndex, string.Join(", ", CardViews.Select(x => x.ToString()).ToArray()));
        }

        Transform ICardPlace.transform
        {
            get
            {
                return this.transform;
            }
        }
    }
}
