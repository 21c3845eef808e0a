// Stand-in for Unity UI (UnityEngine.UI Text/Image/Button/Slider/InputField, CanvasGroup), UnityEngine.Events (UnityEvent)
// and UnityEngine.EventSystems (pointer clicks): the widgets keep their state; the host clicks a button with onClick.Invoke().
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToArray())
            {
                a();
            }
        }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        static readonly ConditionalWeakTable<Button, ButtonClickedEvent> events = new ConditionalWeakTable<Button, ButtonClickedEvent>();

        public ColorBlock colors;
        public ButtonClickedEvent onClick => events.GetValue(this, _ => new ButtonClickedEvent());
    }

    public class Slider : Behaviour
    {
        float v;

        public float value
        {
            get => v;
            // The range is fixed at 0 to 1, with no minValue or maxValue, and no onValueChanged is
            // raised. Setting 1.5 stores 1.
            set => v = Mathf.Clamp01(value);
        }
    }

    public class InputField : Behaviour
    {
        public string text = "";
    }
}
