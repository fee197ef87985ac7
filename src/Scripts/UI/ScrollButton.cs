/*
 * Moves ScrollContent by ScrollDirection every frame while the pointer is held on this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Solitaire.Global.View
{
    public class ScrollButton : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
    {

        public Transform ScrollContent;

        public Vector2 ScrollDirection = new Vector2(0, 1);

        private bool down = false;

        public void OnPointerUp(PointerEventData eventData)
        {
            down = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            down = true;
        }

        void Update()
        {
            if (down)
            {
                // The step is per frame with no deltaTime, so at 60 fps a direction of (0,1) moves
                // 60 world units a second.
                ScrollContent.position += (Vector3)ScrollDirection;
            }
        }
    }
}
