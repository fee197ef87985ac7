// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, CanvasGroup): widgets as plain data with working events.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);

        public void Invoke()
        {
            foreach (var call in calls.ToArray())
                call();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in calls.ToArray())
                call(arg0);
        }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        [field: SerializeField]
        public float alpha { get; set; } = 1;

        [field: SerializeField]
        public bool interactable { get; set; } = true;

        [field: SerializeField]
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [field: SerializeField]
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        [SerializeField]
        private bool m_IsOn;
        private ToggleGroup m_Group;

        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group?.toggles.Remove(this);
                m_Group = value;
                value?.toggles.Add(this);
            }
        }

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                if (value && m_Group != null)
                    foreach (var other in m_Group.toggles.ToArray())
                        if (other != this)
                            other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        public void SetAllTogglesOff()
        {
            foreach (var toggle in toggles.ToArray())
                toggle.isOn = false;
        }
    }

    /// <summary>
    /// This stub keeps only the interactable flag, with no text or editing events as Unity's
    /// InputField has.
    /// </summary>
    public class InputField : Selectable
    {
    }

    public abstract class Graphic : MonoBehaviour
    {
        [field: SerializeField]
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        [field: SerializeField]
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        [field: SerializeField]
        public string text { get; set; } = "";

        [field: SerializeField]
        public int fontSize { get; set; } = 14;
    }
}
