/*
 * Keeps the view of the stock and waste piles in step with the model. Two DoubleDirectionStack
 * instances hold the card views, and drawing or undoing a draw moves one card between them, or
 * swaps the whole stacks when the source side is empty. Each move is checked against the model
 * card passed in and throws on a mismatch. Only a few cards near each top stay active: at most the
 * top two of the waste and the top one or two of the stock. Stock clicks become a NextStockCommand
 * for the OnGenerateCommand listener, and GetMagicCard pulls any card out by its index in
 * stock-then-waste order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Solitaire.Game.Animation;
using Solitaire.Game.Model.Commands;
using Solitaire.Global.Sound;
using Solitaire.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Game.View
{
    public class StockWasteView : MonoBehaviour, ICardPlace
    {
        public Image StockPlace;
        public Transform WastePlace;
        private DoubleDirectionStack<CardView> wasteCards;
        private DoubleDirectionStack<CardView> stockCards;

        public event Action<IGameCommand> OnGenerateCommand;

        /// <summary>
        /// Stock cards are created face down under StockPlace and waste cards face up under
        /// WastePlace; each is placed at its parent's position and pushed onto the matching stack.
        /// </summary>
        private CardView InitCard(Model.Card c, GameObjectPool<CardView> cardPool, bool stock)
        {
            Transform parent = stock ? this.StockPlace.transform : this.WastePlace;
            var result = cardPool.GetObject(parent);
            result.FaceUp = !stock;
            result.Card = c;
            result.transform.position = parent.position;
            (stock ? stockCards : wasteCards).Push(result);
            result.CardPlace = this;
            return result;
        }

        public void Initialize(Model.StockAndWaste stockWaste, GameObjectPool<CardView> cardPool)
        {
            wasteCards = new DoubleDirectionStack<CardView>();
            stockCards = new DoubleDirectionStack<CardView>();
            // PopLast is true only while the stock is filled below and is reset to false before
            // the waste is filled.
            stockCards.PopLast = true;

            var allCards = stockWaste.GetAllCards();
            // The first StockCardsCount model cards form the stock, and only the first of them
            // stays active; the rest are pushed onto the waste from the last card down. Example:
            // 24 cards with 20 in stock give stock cards 0 to 19, and the waste receives 23, 22,
            // 21 and 20 in that order.
            for(int i = 0; i < stockWaste.StockCardsCount; i++)
            {
                var c = InitCard(allCards[i], cardPool, true);
                c.name = string.Format("Card {0}", i);
                if(i > 0)
                    c.gameObject.SetActive(false);
            }

            stockCards.PopLast = false;
            for(int i = allCards.Count - 1; i >= stockWaste.StockCardsCount; i--)
            {
                var c = InitCard(allCards[i], cardPool, false);
                c.name = string.Format("Card {0}", i);
            }
        }

        public void NextCardPress()
        {
            if(OnGenerateCommand != null)
                OnGenerateCommand(new NextStockCommand());
        }

        public void ReturnCard(CardView card, bool moveCard = false)
        {
            // The card now second from the top becomes third after the push, so it is hidden to
            // keep only the top two waste cards visible.
            if(wasteCards.Count > 1)
                wasteCards.PeekSecond().gameObject.SetActive(false);
            wasteCards.Push(card);
            card.CardPlace = this;
            if(moveCard)
            {
                card.MoveToPlace();
            }
        }

        public CardView GetMagicCard(int index)
        {
            // index counts the stock first, then the waste, matching GetAllCards; with 10 stock
            // cards, index 12 is the third card of the waste in its ToOrder sequence.
            bool fromStock = index < stockCards.Count;
            CardView card = GetAllCards()[index];
            if(fromStock)
            {
                stockCards.GetLinkedList().Remove(card);
            }
            else
            {
                wasteCards.GetLinkedList().Remove(card);
            }
            card.gameObject.SetActive(true);
            card.FaceUp = true;
            UpdateCards();
            return card;
        }

        public List<CardView> GetAllCards()
        {
            return stockCards.ToOrder().Concat(wasteCards.ToOrder()).ToList();
        }

        public List<CardView> GetWasteCards()
        {
            return wasteCards.ToOrderedList();
        }

        public List<CardView> GetStockCards()
        {
            return stockCards.ToOrderedList();
        }

        public CardView PeekCard()
        {
            return wasteCards.Peek();
        }

        public CardView PopCard()
        {
            var result = wasteCards.Pop();
            // After the pop, the new second card is shown again, restoring the two-card waste
            // display.
            if(this.wasteCards.Count > 1)
            {
                this.wasteCards.PeekSecond().gameObject.SetActive(true);
            }
            return result;
        }

        public void ShowPrevCard(Model.Card card)
        {
            // Undoes one draw: the waste top goes back onto the stock, and the card left under it
            // must equal the model card. With an empty waste, the stacks are swapped instead,
            // reversing the swap that ShowNextCard makes.
            if(wasteCards.Count > 0)
            {
                var prev = wasteCards.Pop();
                if(card != null && wasteCards.Count > 0 && wasteCards.Peek().Card != card)
                    throw new Exception(string.Format("View doesn't correspond to the model! Next card from stock in model: {0}, but in view: {1}", card, wasteCards.Peek().Card));
                stockCards.Push(prev);
            }
            else if(stockCards.Count > 0)
            {
                stockCards.Peek().gameObject.SetActive(false);
                SwapStacks();
            }
            // false animates the stock and places the waste cards without animation.
            UpdateCards(false);
        }

        public void ShowNextCard(Model.Card card)
        {
            // Draws the stock top onto the waste after checking it against the model card; when
            // the stock is empty but the waste is not, the two stacks are swapped instead.
            if(stockCards.Count > 0)
            {
                var next = stockCards.Pop();
                if(card != null && card != next.Card)
                    throw new Exception(string.Format("View doesn't correspond to the model! Next card from stock in model: {0}, but in view: {1}", card, next.Card));
                if(wasteCards.Count > 1)
                    wasteCards.PeekSecond().gameObject.SetActive(false);
                wasteCards.Push(next);
            }
            else if(wasteCards.Count > 0)
            {
                SwapStacks();
            }
            UpdateCards();
        }

        private void UpdateCards(bool showNext = true)
        {
            // Only one of the two piles animates: showNext animates the waste, otherwise the
            // stock.
            UpdateStockCard(!showNext);
            UpdateWasteCard(showNext);
        }

        private void SwapStacks()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Card);
            if(this.wasteCards.Count > 0)
            {
                // Waste tops are hidden before the swap, because afterwards they belong to the
                // stock, where UpdateStockCard decides which cards show.
                wasteCards.Peek().gameObject.SetActive(false);
                if(this.wasteCards.Count > 1)
                    wasteCards.PeekSecond().gameObject.SetActive(false);
            }
            StaticUtilities.Swap(ref wasteCards, ref stockCards);
            // Toggles PopLast on the new stock when the new waste is empty, otherwise on the new
            // waste; when called from ShowNextCard or ShowPrevCard, that is the side that holds
            // the cards.
            if(this.wasteCards.Count == 0)
            {
                stockCards.PopLast = !stockCards.PopLast;
            }
            else
            {
                wasteCards.PopLast = !wasteCards.PopLast;
            }
        }

        /// <summary>
        /// Shows the card face up at WastePlace, either through a Move tween or by reparenting at
        /// zero local position without keeping the world position.
        /// </summary>
        private void UpdateWasteCard(CardView card, bool sound = true, bool animate = true)
        {
            card.gameObject.SetActive(true);
            card.FaceUp = true;

            if(animate)
            {
                card.Move(Vector3.zero, this.WastePlace, true, sound);
            }
            else
            {
                card.transform.SetParent(this.WastePlace, false);
                card.transform.localPosition = Vector3.zero;
            }
        }

        private void UpdateWasteCard(bool animate = true)
        {
            if(wasteCards.Count > 0)
            {
                // The second card is placed silently and the top one with sound, so each update
                // plays one sound.
                if(this.wasteCards.Count > 1)
                    UpdateWasteCard(wasteCards.PeekSecond(), false, animate);
                UpdateWasteCard(wasteCards.Peek(), true, animate);
            }
        }

        private void UpdateStockCard(bool animate = true)
        {
            if(stockCards.Count > 0)
            {
                // The second stock card is active only when animating, and the third card is
                // always hidden.
                if(this.stockCards.Count > 1)
                    stockCards.PeekSecond().gameObject.SetActive(animate);
                if(this.stockCards.Count > 2)
                    stockCards.PeekThird().gameObject.SetActive(false);

                stockCards.Peek().gameObject.SetActive(true);
                stockCards.Peek().FaceUp = false;
                // Only a top card not already under StockPlace is moved, so a card that never left
                // the stock is not animated again.
                if(stockCards.Peek().transform.parent != this.StockPlace.transform)
                {
                    if(animate)
                    {
                        stockCards.Peek().Move(Vector3.zero, this.StockPlace.transform, true);
                    }
                    else
                    {
                        stockCards.Peek().transform.SetParent(this.StockPlace.transform, false);
                        stockCards.Peek().transform.localPosition = Vector3.zero;
                    }
                }
            }
        }

        public void PlaceCard(CardView card)
        {
            // Passes false as Move's third argument, while UpdateWasteCard passes true.
            card.Move(Vector3.zero, this.WastePlace, false);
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
