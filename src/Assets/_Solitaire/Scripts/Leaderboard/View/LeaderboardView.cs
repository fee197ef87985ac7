/*
 * Drives the leaderboard screen. It fills up to three podium views from the top list and a pooled
 * list of row views from the remaining players. It marks as local the row whose name matches the
 * billing username, then scrolls the list to that row. The period toggles and the return button
 * are reported to listeners through events, each after a button sound. Clear hides every view but
 * keeps the pooled rows for the next fill.
 */
using Solitaire.Utilities;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using Solitaire.Global.View;
using Solitaire.Game.Model;
using Solitaire.Global.Model;
using Solitaire.Global.Sound;

namespace Solitaire.Leaderboard.View
{
    public class LeaderboardView : MonoBehaviour
    {
        public BlurredBackground BlurredBackground;
        public Toggle WeekToggle;
        public Toggle MonthToggle;
        public Toggle AllTimeToggle;
        public ToggleGroup ToggleGroup;
        public Button ReturnButton;

        public PlayerView FirstPlace;
        public PlayerView SecondPlace;
        public PlayerView ThirdPlace;

        public AvatarLoader AvatarLoader;
        public LeaderboardPlayerView LeaderboardPlayerViewPrefab;

        /// <summary>
        /// Row views created so far. InitLeaderboard grows the list on demand and never shrinks it,
        /// so rows are reused across fills.
        /// </summary>
        private List<LeaderboardPlayerView> playerViews;
        public Transform PlayersContainer;

        public event Action OnReturnPressed;
        public event Action<int> OnToggleChanged;

        /// <summary>
        /// Maps the toggles to a period index: week is 0 and month is 1. Anything else, including
        /// no toggle being on, is 2.
        /// </summary>
        public int GetActiveToggle()
        {
            if (WeekToggle.isOn)
            {
                return 0;
            }
            if (MonthToggle.isOn)
            {
                return 1;
            }
            return 2;
        }

        public void CallOnToggleChanged(int val)
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            if (OnToggleChanged != null)
            {
                OnToggleChanged(val);
            }
        }

        public void CallOnReturnPressed()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            DelegateExtension.SafeInvoke(OnReturnPressed);
        }

        private void initPlayerView(Player player, PlayerView playerView, int index)
        {
            playerView.gameObject.SetActive(true);
            playerView.Init(player, AvatarLoader);
        }

        public void InitLeaderboard(Player[] top, Player[] players)
        {

            AvatarLoader.Clear();
            int pos = 0;
            // Podium slots are shown only as far as the top array reaches. With two entries, the
            // third place stays hidden.
            FirstPlace.gameObject.SetActive(top.Length > 0);
            SecondPlace.gameObject.SetActive(top.Length > 1);
            ThirdPlace.gameObject.SetActive(top.Length > 2);
            if (top.Length > 0)
            {
                initPlayerView(top[0], FirstPlace, pos++);
                if (top.Length > 1)
                {
                    initPlayerView(top[1], SecondPlace, pos++);
                    if (top.Length > 2)
                    {
                        initPlayerView(top[2], ThirdPlace, pos++);
                    }
                }
            }
            PlayerView localPlayer = null;
            playerViews = playerViews ?? new List<LeaderboardPlayerView>();
            // Rows are reused by index, and a new one is instantiated only when the pool is short.
            // For example, with 10 pooled rows and 7 players, rows 0 to 6 are filled and the loop
            // below hides rows 7 to 9.
            for (int i = 0; i < players.Length; i++)
            {
                if (i >= playerViews.Count)
                {
                    playerViews.Add(Instantiate(LeaderboardPlayerViewPrefab, PlayersContainer));
                }
                playerViews[i].gameObject.SetActive(true);
                initPlayerView(players[i], playerViews[i], pos++);
                // If several rows match the username, the last match becomes the scroll target.
                bool isLocal = players[i].Name == StaticModel.Billing.LastResponse.username;
                playerViews[i].SetLocalPlayer(isLocal);
                if (isLocal)
                {
                    localPlayer = playerViews[i];
                }
            }
            for (int i = players.Length; i < playerViews.Count; i++)
            {
                playerViews[i].gameObject.SetActive(false);
            }

            if (localPlayer != null)
            {
                DebugOut.Log("POS {0} {1}", localPlayer.transform.localPosition.y, localPlayer.gameObject.activeInHierarchy);
                StartCoroutine(MoveToLocalPlayer(localPlayer));
            }
        }

        /// <summary>
        /// Reads the row's local y only after a 0.5 s wait, then tweens the container to the
        /// negative of that value over 0.5 s. A row at y -300 moves the container to y 300.
        /// </summary>
        IEnumerator MoveToLocalPlayer(PlayerView localPlayer)
        {
            yield return new WaitForSeconds(0.5f);
            PlayersContainer.DOLocalMoveY(-localPlayer.transform.localPosition.y, 0.5f).SetEase(Ease.InOutSine);
        }

        public void Clear()
        {
            FirstPlace.gameObject.SetActive(false);
            SecondPlace.gameObject.SetActive(false);
            ThirdPlace.gameObject.SetActive(false);
            // Clear can run before any fill, when the pool does not exist yet.
            if (playerViews == null)
            {
                return;
            }
            for (int i = 0; i < playerViews.Count; i++)
            {
                playerViews[i].gameObject.SetActive(false);
            }
        }
    }
}
