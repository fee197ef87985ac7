/*
 * Shows a generic notification dialog as its own state. ShowNotification stores the OK and cancel
 * callbacks, fills the view and switches to this state, whose OnEnter shows the view. Either
 * button first returns to the previous state and only then runs its callback. The back key runs
 * the cancel callback when the decline button is visible and the OK callback otherwise.
 */
using Solitaire.Global.Controller;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Global.View
{
    public class NotificationState : State
    {
        public NotificationView NotificationView;
        private Action okAction;
        private Action cancelAction;

        public static string StateName
        {
            get
            {
                return "NotificationState";
            }
        }

        public override string Name
        {
            get
            {
                return StateName;
            }
        }

        public override void Init()
        {
            base.Init();
            NotificationView.OnAcceptPressed += OnAcceptPressed;
            NotificationView.OnDeclinePressed += OnDeclinePressed;
        }

        public override void OnEnter(State oldState)
        {
            base.OnEnter(oldState);
            NotificationView.SetButtonsInteractable(true);
            NotificationView.Show();
        }

        public override void OnExit(State newState)
        {
            base.OnExit(newState);
            NotificationView.SetButtonsInteractable(false);
            NotificationView.Hide();
        }

        private void OnDeclinePressed()
        {
            GoToPreviousState();
            this.cancelAction.SafeInvoke();
        }

        private void OnAcceptPressed()
        {
            GoToPreviousState();
            this.okAction.SafeInvoke();
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            if(this.NotificationView.DeclineButton.gameObject.activeSelf)
                this.cancelAction.SafeInvoke();
            else
                this.okAction.SafeInvoke();
        }

        public void ShowNotification(string title, string message, string okText, string cancelText = null, Action okAction = null, Action cancelAction = null)
        {
            // Each call replaces both callbacks, and they stay stored after use until the next
            // call.
            this.okAction = okAction;
            this.cancelAction = cancelAction;
            NotificationView.Init(title, message, okText, cancelText);
            GoToState(Name);
        }
    }
}
