/*
 * Automatically moves one card onto the foundation after a delay while auto-magnet is on. Setting
 * AutoMagnet starts or stops a coroutine, and Init must supply the GameState first. Each run
 * waits, picks the lowest card from the waste top and the tableau piles that can go to the
 * foundation, and executes a single command.
 */
using Solitaire.Game.Model;
using Solitaire.Game.Model.Commands;
using System.Collections.Generic;
using UnityEngine;

namespace Solitaire.Game.Controller
{
    public class AutoMagnetComponent : MonoBehaviour
    {
        private GameState GameState;

        /// <summary>
        /// Scales the wait: with AutoMagnetDelay 0.5 and a multiplier of 2, the move comes after 1
        /// second. It is read when a run starts, so changes apply to the next run.
        /// </summary>
        public float LastMagnetTimeMult { get; set; }

        public float AutoMagnetDelay = 0.5f;

        private bool autoMagnet;
        public bool AutoMagnet
        {
            get { return autoMagnet; }
            set
            {
                autoMagnet = value;
                if (autoMagnet)
                {
                    StartAutoMagnet();
                }
                else
                {
                    StopAutoMagnet();
                }
            }
        }

        public void Init(GameState gameState)
        {
            LastMagnetTimeMult = 1f;
            this.GameState = gameState;
        }

        private Coroutine autoMagnetRoutine;
        public void StartAutoMagnet()
        {
            if (!AutoMagnet)
            {
                return;
            }
            // A running wait is cancelled and restarted, so repeated calls push the move back
            // rather than queue several.
            if (autoMagnetRoutine != null)
            {
                StopCoroutine(autoMagnetRoutine);
            }
            autoMagnetRoutine = StartCoroutine(startAutoMagnetCoroutine(LastMagnetTimeMult));
        }

        public void StopAutoMagnet()
        {
            if (autoMagnetRoutine != null)
            {
                StopCoroutine(autoMagnetRoutine);
            }
        }

        private System.Collections.IEnumerator startAutoMagnetCoroutine(float timeMult = 1f)
        {
            yield return new WaitForSeconds(AutoMagnetDelay * timeMult);
            Card c = null;
            IGameCommand command = null;
            if (GameState.Game.Foundation.CanPutCard(GameState.Game.StockAndWaste.PeekCard()))
            {
                command = new FoundationFromWasteCommand(true);
                c = GameState.Game.StockAndWaste.PeekCard();
            }
            for (int i = 0; i < GameState.Game.TableauPiles.Length; i++)
            {
                if (GameState.Game.Foundation.CanPutCard(GameState.Game.TableauPiles[i].LastCard))
                {
                    // The waste card is the first candidate; a tableau card replaces the current
                    // pick only if it compares lower, so ties keep the earlier one.
                    if (c == null || GameState.Game.TableauPiles[i].LastCard < c)
                    {
                        command = new FoundationFromTableauCommand(i, true);
                        c = GameState.Game.TableauPiles[i].LastCard;
                    }
                }
            }
            // Cleared before the command runs, so a Start or Stop call made during the move finds
            // no routine to stop.
            autoMagnetRoutine = null;
            if (command != null)
            {
                GameState.Game.ExecuteCommand(command);
            }
        }
    }
}
