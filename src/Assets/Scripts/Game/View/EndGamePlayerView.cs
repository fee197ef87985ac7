/*
 * Player panel for the end-game screen that adds an Indicator image slot; its Init does nothing
 * beyond the base PlayerView setup.
 */
using UnityEngine;
using UnityEngine.UI;
using Solitaire.Game.Model;
using Solitaire.Global.View;

namespace Solitaire.Game.View
{
    public class EndGamePlayerView : PlayerView
    {
        #region UnityInspector

        public Image Indicator;

        #endregion
        
        #region PlayerView

        public override void Init(Player player, Sprite avatar = null)
        {
            base.Init(player, avatar);
        } //Init

        #endregion
    } //EndGamePlayerView
} //namespace
