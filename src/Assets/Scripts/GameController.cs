/*
 * Chooses the game scene's starting state after the base initialization. If the Photon client is
 * already in a room, the scene starts in the player search state; otherwise it starts in the
 * ordinary game state.
 */
namespace Solitaire.Game.Controller
{
    using System;
    using Global.Controller;
    using Global.Model;
    using Global.View;
    using Global.Sound;
    using Random = System.Random;
    using Model;
    using UnityEngine.UI;
    using Photon;
    using Solitaire.Game.View;
    using UnityEngine;
    using UnityEngine.SocialPlatforms;
    using Solitaire.Game.Model.Commands;
    using Solitaire.Network;
    using Utilities;
    using Network.Property;
    using ExitGames.Client.Photon;

    public class GameController : StateControllerWithInvitation
    {
        public override void Init()
        {
            base.Init();
            // The choice rests only on room membership at the moment Init runs.
            if (PhotonController.Instance.InRoom)
            {
                DebugOut.Log("INROOMMMM");
                CurrentStateName = PlayerSearchState.StateName;
            }
            else
            {
                CurrentStateName = GameState.StateName;
            }
        }
    }
}
