/*
 * Animates the opponent's foundation piles with one shared moving card. AddCard slides it from
 * startY into the slot for the card's suit, and RemoveCard slides it from that slot back to
 * startY. Requests that arrive while a tween runs, or while others wait, are queued and played in
 * order from each tween's OnComplete. Every queued request raises timeScale by 0.1 so a backlog
 * plays faster, and it drops back to 1 when a request plays at once. Reset hides all slots, kills
 * the tween and clears the queue.
 */
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins.Core.PathCore;
using Solitaire.Game.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Game.View
{
    public class OpponentsFoundation : MonoBehaviour
    {
        /// <summary>
        /// One pending request: the card and whether it is being removed rather than added.
        /// </summary>
        private class CardData
        {
            public Card Card { get; set; }
            public bool Remove { get; set; }
        }

        [SerializeField]
        private CardView[] foundationCards;

        [SerializeField]
        private CardView movingCard;

        /// <summary>
        /// World y of the moving card at Init; adds start from here and removes end here.
        /// </summary>
        private float startY;
        private Tweener tweener;
        private bool inited;
        private Queue<CardData> cards;

        private bool animating;
        private float timeScale = 1;
        public float CardMoveTime = .5f;
        // Use this for initialization
        void Start()
        {
            Init();
        }

        /// <summary>
        /// Guarded so that Start, PlayAddCard and PlayRemoveCard can all call it.
        /// </summary>
        private void Init()
        {
            if (inited)
            {
                return;
            }
            cards = new Queue<CardData>();
            startY = movingCard.transform.position.y;
            // Reset clears the queue, so the queue has to be created before this call.
            Reset();
            inited = true;

        }

        private void addOrPlayCard(Card card, bool remove)
        {
            DebugOut.Log("ANIMATING {0}", animating);
            // Requests are queued whenever anything is already waiting, so a new request never
            // overtakes older ones; && binds before ||.
            if (animating && tweener != null || cards.Count > 0)
            {
                // e.g. three requests queued behind a running tween raise the scale from 1 to 1.3;
                // each tween takes the scale current when it starts.
                timeScale += .1f;
                cards.Enqueue(new CardData() { Card = card, Remove = remove });
            }
            else
            {
                animating = true;
                timeScale = 1;
                PlayCard(new CardData() { Card = card, Remove = remove });
            }
        }

        private void playNextCard()
        {
            if (cards.Count > 0)
            {
                PlayCard(cards.Dequeue());
            }
        }

        public void Reset()
        {
            for (int i = 0; i < foundationCards.Length; i++)
            {
                foundationCards[i].gameObject.SetActive(false);
            }

            movingCard.transform.DOKill();
            tweener = null;
            animating = false;
            movingCard.gameObject.SetActive(false);
            cards.Clear();
        }

        private void PlayCard(CardData card)
        {
            if (card.Remove)
            {
                PlayRemoveCard(card.Card);
            }
            else
            {
                PlayAddCard(card.Card);
            }
        }

        private void PlayAddCard(Card card)
        {
            Init();
            // The suit's integer value indexes foundationCards, so the array order must follow the
            // Suit enum.
            CardView fcard = foundationCards[(int)card.Suit];
            movingCard.gameObject.SetActive(true);
            movingCard.transform.position = new Vector3(fcard.transform.position.x, startY);
            movingCard.Card = card;
            animating = true;
            tweener = movingCard.transform.DOMoveY(fcard.transform.position.y, CardMoveTime).SetEase(Ease.OutBack).OnComplete(() =>
            {
                movingCard.gameObject.SetActive(false);
                if (card.Rank != Rank.Ace)
                {
                    fcard.gameObject.SetActive(true);
                }
                fcard.Card = card;
                tweener = null;
                animating = false;
                playNextCard();
            });
            tweener.timeScale = timeScale;
        }

        private void PlayRemoveCard(Card card)
        {
            Init();
            CardView fcard = foundationCards[(int)card.Suit];
            movingCard.transform.position = new Vector3(fcard.transform.position.x, fcard.transform.position.y);
            if (card.Rank == Rank.Ace)
            {
                fcard.gameObject.SetActive(false);
            }
            else
            {
                // The slot drops to the same suit one rank lower before the moving card leaves,
                // e.g. removing the 7 of hearts leaves the 6 of hearts showing; removing an ace
                // hides the slot.
                fcard.Card = new Card(card.Suit, card.Rank - 1);
            }
            movingCard.Card = card;
            movingCard.gameObject.SetActive(true);
            animating = true;
            tweener = movingCard.transform.DOMoveY(startY, CardMoveTime).SetEase(Ease.InBack).OnComplete(() =>
            {
                movingCard.gameObject.SetActive(false);
                tweener = null;
                animating = false;
                playNextCard();
            });
            tweener.timeScale = timeScale;
        }

        public void AddCard(Card card)
        {
            addOrPlayCard(card, false);
        }

        public void RemoveCard(Card card)
        {
            addOrPlayCard(card, true);
        }
    }
}
