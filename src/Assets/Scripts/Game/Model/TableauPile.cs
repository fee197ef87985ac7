/*
 * Models one tableau column as an ordered list of cards, with the last element on top, plus
 * ShowCardsIndex, which marks the first face-up card. The stack methods check CanStackCards before
 * they append a card or a run. The take methods remove a card or a run and lower ShowCardsIndex
 * when the removal should reveal the card beneath. ReturnCard and ReturnCards append cards again
 * and can raise ShowCardsIndex to reverse that reveal, so takes and returns must be paired with
 * matching flags to keep ShowCardsIndex consistent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solitaire.Game.Model
{
    public class TableauPile : IEnumerable<Card>
    {
        /// <summary>
        /// Ordered from bottom to top: index 0 is the deepest card, and the last element is the
        /// card that others stack on.
        /// </summary>
        private List<Card> cards;
        
        #region Proeprties

        public Card LastCard
        {
            // A null result marks an empty pile, which CanStackCards treats as a slot that accepts
            // only a King.
            get { return cards.Count > 0 ? cards[cards.Count - 1] : null; }
        }

        public int CardsCount
        {
            get { return cards.Count; }
        }

        /// <summary>
        /// Index of the first card that is visible for player
        /// </summary>
        public int ShowCardsIndex { get; private set; }

        /// <summary>
        /// Test if this card must effect to change <see cref="ShowCardsIndex"/>.
        /// </summary>
        /// <param name="index">Index of card which change title check.</param>
        /// <returns></returns>
        public bool MustChangeShowCardsIndex(int index)
        {
            // For example, with ShowCardsIndex 3, index 3 gives true, so removing that card should
            // reveal card 2; at ShowCardsIndex 0 nothing is hidden, so this stays false.
            return ShowCardsIndex == index && ShowCardsIndex > 0;
        } //MustChangeShowCardsIndex

        public bool MustChangeShowCardsIndex()
        {
            return MustChangeShowCardsIndex(cards.Count - 1);
        } //MustChangeShowCardsIndex

        public Card this[int i]
        {
            get { return cards[i]; }
        }

        #endregion

        #region Ctors
        public TableauPile(IEnumerable<Card> cards, int showCardsIndex = 0)
        {
            // Copies the incoming sequence into a new list, so later changes to the source don't
            // reach the pile.
            this.cards = new List<Card>(cards);
            this.ShowCardsIndex = showCardsIndex;
        } //TableauPile
        #endregion

        #region Methods
        public bool CanStackCards(List<Card> otherCards)
        {
            if (otherCards == null || otherCards.Count == 0)
                return false;
            // Only the first card of the moved run is checked against the top card; the order of
            // the rest of the run is not checked here.
            return CanStackCards(otherCards[0]);
        } //CanStackCards

        public bool CanStackCards(Card otherCard)
        {
            // An empty pile takes only a King; otherwise the top card's CanStack decides.
            return (otherCard != null && LastCard == null && otherCard.Rank == Rank.King) || (LastCard != null && LastCard.CanStack(otherCard));
        } //CanStackCards

        public bool StackCards(List<Card> otherCards)
        {
            bool success = CanStackCards(otherCards);

            if (success)
            {
                this.cards.AddRange(otherCards);
            } //if

            return success;
        } //StackCards

        public bool StackCards(Card otherCard)
        {
            bool success = CanStackCards(otherCard);

            if(success)
            {
                this.cards.Add(otherCard);
            } //if

            return success;
        } //StackCards

        public Card TakeMagicCard(int index)
        {
            if(index >= CardsCount || index < 0)
            {
                return null;
            } //if

            // Removing a card at or below the first visible card shifts that boundary down by one,
            // unless it is already 0; e.g. ShowCardsIndex 4 and index 2 give 3.
            if ((index <= ShowCardsIndex) && ShowCardsIndex > 0)
            {
                ShowCardsIndex--;
            } //if

            Card res = cards[index];

            cards.RemoveAt(index);

            return res;
        }

        public bool CanTakeCards(int index)
        {
            // Only visible cards can be picked up, and picking up at an index takes that card and
            // everything above it.
            return index >= ShowCardsIndex && index < cards.Count;
        } //CanTakeCards

        public List<Card> TakeCards(int index)
        {
            if((index < ShowCardsIndex) || (index >= cards.Count))
            {
                return null;
            } //if

            // The card beneath is revealed only when the run starts exactly at the first visible
            // card; a higher index leaves visible cards behind.
            if (index == ShowCardsIndex && ShowCardsIndex > 0)
            {
                ShowCardsIndex--;
            } //if

            // For example, with 7 cards and index 4, cards 4 to 6 are returned and 4 cards remain.
            List<Card> takenCards = cards.GetRange(index, cards.Count - index);
            cards.RemoveRange(index, cards.Count - index);
            return takenCards;
        } //TakeCards

        public List<Card> PeekCards(int index)
        {
            if(index<0 || index >= cards.Count)
            {
                return null;
            } //if

            // Unlike TakeCards, this accepts hidden indices and leaves both the list and
            // ShowCardsIndex unchanged.
            return cards.GetRange(index, cards.Count - index);
        } //PeekCards

        public Card TakeLastCard()
        {
            if(cards.Count == 0)
            {
                return null;
            } //if

            int index = CardsCount - 1;

            if (MustChangeShowCardsIndex(index))
            {
                ShowCardsIndex--;
            } //if

            Card c = cards[index];
            cards.RemoveAt(index);
            return c;
        } //TakeLastCard

        public void ReturnCards(List<Card> otherCards, bool changeShowCardsIndex)
        {
            // Reverses the decrement made when taking: e.g. with ShowCardsIndex 2, 3 cards and the
            // flag set, the index becomes 3, so the appended cards start the visible run again.
            if (ShowCardsIndex == cards.Count - 1 && changeShowCardsIndex)
            {
                ShowCardsIndex++;
            }
            this.cards.AddRange(otherCards);
        } //Return Cards

        public void ReturnCard(Card otherCard, bool changeShowCardsIndex)
        {
            if (ShowCardsIndex == cards.Count - 1 && changeShowCardsIndex)
            {
                ShowCardsIndex++;
            }

            this.cards.Add(otherCard);
        } //Return card

        public IEnumerator<Card> GetEnumerator()
        {
            // Enumerates the live list from bottom to top.
            return cards.GetEnumerator();
        } //GetEnumerator

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return cards.GetEnumerator();
        } //GetEnumerator IEnumerable

        #endregion

        public override string ToString()
        {
            return string.Format(
                "[TableauPile: ShowCardIndex = {0}, count = {2}, Cards = {1}]"
                , ShowCardsIndex
                , DebugOut.Concat(", ", cards)
                , cards.Count
            );
        } //ToString
    } //TableauPile
} //namespace
