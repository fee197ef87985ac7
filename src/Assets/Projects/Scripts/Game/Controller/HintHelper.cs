/*
 * Builds a list of possible moves on the current board once, then shows them one per Hint call as
 * a ghost-card animation, cycling through the list. FindAllHints fills possibleHints and sets
 * filled, Hint walks the list with the ind cursor, and ResetLastHint discards both so the next
 * Hint rescans. Each HintData stores a move kind plus its source, target and card, and
 * AnimateGhostCard turns these into start and end positions in the game view.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Solitaire.Game.Controller
{
    using Model;

    public class HintHelper
    {
        /// <summary>
        /// True once possibleHints holds a scan of the board; only ResetLastHint clears it, so the
        /// list goes stale if the board changes without that call.
        /// </summary>
        private bool filled = false;
        private List<HintData> possibleHints = new List<HintData>();

        /// <summary>
        /// One suggested move. HintType picks the animation: 0 tableau top card to foundation, 1
        /// tableau run to tableau, 2 waste to foundation, 3 waste to tableau, 4 stock to waste, 5
        /// foundation to tableau. Pile and index fields that a kind does not use are set to -1.
        /// </summary>
        class HintData
        {
            public HintData(int hintType, int tableau, int toTableau, int index, Card c)
            {
                this.HintType = hintType;
                this.Tableau = tableau;
                this.ToTableau = toTableau;
                this.Index = index;
                this.Card = c;
            }
            public int HintType { get; set; }
            public int Tableau { get; set; }
            public int ToTableau { get; set; }
            public int Index { get; set; }
            public Card Card { get; set; }
        }

        private void AnimateGhostCard(GameState controller, HintData data)
        {
            AnimateGhostCard(controller, data.HintType, data.Tableau, data.ToTableau, data.Index, data.Card);
        }

        /// <summary>
        /// Foundation slots are indexed by the card's suit cast to byte, and tableau targets use
        /// the destination pile's GetStackPlace. Kind 4 passes a null card because it only points
        /// from stock to waste; a kind outside 0 to 5 animates nothing.
        /// </summary>
        private void AnimateGhostCard(GameState controller, int hintType, int tableau, int toTableau, int index, Card c)
        {
            if (hintType == 0)
            {
                controller.GhostCardComponent.AnimateGhostCard(controller,
                    controller.GameView.TableauPileViews[tableau].LastCard.transform.position,
                    controller.GameView.FoundationView.CardPlaces[(byte)c.Suit].transform.position, c);
            }
            else if (hintType == 1)
            {
                controller.GhostCardComponent.AnimateGhostCard(controller,
                    controller.GameView.TableauPileViews[tableau].CardViews[index].transform.position,
                    controller.GameView.TableauPileViews[toTableau].GetStackPlace(), c);
            }
            else if (hintType == 2)
            {
                controller.GhostCardComponent.AnimateGhostCard(controller,
                    controller.GameView.StockWasteView.WastePlace.transform.position,
                    controller.GameView.FoundationView.CardPlaces[(byte)c.Suit].transform.position, c);
            }
            else if (hintType == 3)
            {
                controller.GhostCardComponent.AnimateGhostCard(controller,
                    controller.GameView.StockWasteView.WastePlace.transform.position,
                    controller.GameView.TableauPileViews[toTableau].GetStackPlace(), c);
            }
            else if (hintType == 4)
            {
                controller.GhostCardComponent.AnimateGhostCard(controller,
                    controller.GameView.StockWasteView.StockPlace.transform.position,
                    controller.GameView.StockWasteView.WastePlace.transform.position, null);
            }
            else if (hintType == 5)
            {
                controller.GhostCardComponent.AnimateGhostCard(controller,
                    controller.GameView.FoundationView.CardPlaces[(byte)c.Suit].transform.position,
                    controller.GameView.TableauPileViews[toTableau].GetStackPlace(), c);
            }
        }

        /// <summary>
        /// Call this whenever the board changes so the next Hint rescans; it also restarts the
        /// cycle at the first hint.
        /// </summary>
        public void ResetLastHint()
        {
            filled = false;
            possibleHints.Clear();
            ind = 0;
        }

        /// <summary>
        /// Appends moves in a fixed order (tableau to foundation, tableau to tableau, waste,
        /// foundation to tableau, stock draw), so cycling shows foundation plays from the tableau
        /// first and a stock draw last. It adds to the list without clearing it and relies on
        /// ResetLastHint for that.
        /// </summary>
        private void FindAllHints(GameState controller)
        {
            for (int i = 0; i < controller.Game.TableauPiles.Length; i++)
            {
                Card c = controller.Game.TableauPiles[i].LastCard;
                if (c == null)
                {
                    continue;
                }

                if (controller.Game.Foundation.CanPutCard(c))
                {
                    possibleHints.Add(new HintData(0, i, -1, -1, c));
                }
            }

            for (int i = 0; i < controller.Game.TableauPiles.Length; ++i)
            {
                if (controller.Game.TableauPiles[i].CardsCount == 0)
                {
                    continue;
                }

                // The card at ShowCardsIndex is taken as the base of the run that would move, and
                // its index is stored so the animation starts from that card's view.
                int tmpIndex = controller.Game.TableauPiles[i].ShowCardsIndex;
                Card c = controller.GameView.TableauPileViews[i].CardViews[tmpIndex].Card;
                // A King at index 0 is already at the bottom of its pile, so its run is not
                // offered as a tableau move.
                if (c.Rank == Rank.King && tmpIndex == 0)
                {
                    continue;
                }

                var ind = controller.Game.AllStackableTableauIndex(controller.Game.TableauPiles[i][tmpIndex], i);
                for (int j = 0; j < ind.Count; j++)
                    possibleHints.Add(new HintData(1, i, ind[j], tmpIndex, c));
            }

            Card wasteCard = controller.Game.StockAndWaste.PeekCard();
            if (wasteCard != null)
            {
                if (controller.Game.Foundation.CanPutCard(wasteCard))
                {
                    possibleHints.Add(new HintData(2, -1, -1, -1, wasteCard));
                }

                // This overload takes no source pile, unlike the tableau case above, since the
                // waste card comes from outside the tableau.
                var index = controller.Game.AllStackableTableauIndex(wasteCard);
                for (int i = 0; i < index.Count; i++)
                    possibleHints.Add(new HintData(3, -1, index[i], -1, controller.Game.StockAndWaste.PeekCard()));
            }

            // Moving cards back out of the foundation is only hinted when the game's rule allows
            // it; each suit's slot is read by casting the slot index to Suit.
            if (controller.Game.AllowStackFromFoundation)
            {
                for (int i = 0; i < controller.GameView.FoundationView.CardPlaces.Length; ++i)
                {
                    Card c = controller.Game.Foundation.GetCard((Suit)i);
                    if (c != null)
                    {
                        var index = controller.Game.AllStackableTableauIndex(c);
                        for (int j = 0; j < index.Count; j++)
                            possibleHints.Add(new HintData(5, -1, index[j], -1, c));
                    }
                }
            }


            // A stock draw is offered whenever stock or waste holds cards, and it is added last so
            // it is suggested after every real move.
            if (controller.Game.StockAndWaste.CardsCount > 0)
            {
                possibleHints.Add(new HintData(4, -1, -1, -1, null));
            }
            this.filled = true;
        }

        /// <summary>
        /// Cursor into possibleHints for the next Hint call; reset to 0 by ResetLastHint.
        /// </summary>
        int ind = 0;

        /// <summary>
        /// Each call shows one hint and advances the cursor, wrapping at the end: with three hints,
        /// calls show 0, 1, 2, then 0 again. If no moves were found nothing animates, and filled
        /// stays true, so no rescan happens until ResetLastHint.
        /// </summary>
        public void Hint(GameState controller)
        {
            if (!this.filled)
            {
                FindAllHints(controller);
            }

            if (possibleHints.Count > 0)
            {
                AnimateGhostCard(controller, possibleHints[ind++]);

                if (ind >= possibleHints.Count)
                    ind = 0;
            }
        }
    }
}
