/*
 * Switches a CanvasGroup's input handling on or off, leaving its alpha untouched.
 */
using UnityEngine;

namespace Solitaire.Utilities
{
    public static class CanvasGroupExtension
    {
        public static void SetEnabled(this CanvasGroup canvasGroup, bool enabled)
        {
            canvasGroup.interactable = enabled;
            canvasGroup.blocksRaycasts = enabled;
        }
    }
}
