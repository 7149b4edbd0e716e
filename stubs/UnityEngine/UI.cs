// Stand-in for the Unity engine's UI (UnityEngine, UnityEngine.UI, UnityEngine.Events): canvases, graphics, images and buttons that keep their values and draw nothing, for running the project's code outside Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>A list of listeners called in the order they were added.</summary>
    [System.Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Base of every UI element that has a colour.</summary>
    public class Graphic : MonoBehaviour
    {
        private Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }

    public class Image : Graphic
    {
        public enum FillMethod
        {
            Horizontal = 0,
            Radial360 = 4,
        }

        public enum OriginHorizontal
        {
            Left = 0,
        }

        public enum Origin360
        {
            Bottom = 0,
        }

        public float fillAmount { get; set; } = 1f;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
    }

    /// <summary>A clickable element; the host clicks it with onClick.Invoke().</summary>
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}
