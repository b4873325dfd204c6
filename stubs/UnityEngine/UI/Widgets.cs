// Stand-in for Unity's UnityEngine.UI widgets (Graphic, Image, RawImage, Text, Selectable, Button,
// Toggle, Slider, ScrollRect, InputField); the engine is not available here.
// Widgets hold their state and fire their events; nothing is drawn.
// Serialized state keeps its field names (m_Color, m_Sprite, m_ContentType, ...) so prefab data can set it.
// A clone never gets its original's runtime listeners, as in Unity; Button's and Toggle's events are serialized
// fields, to carry their persistent calls (UnityEngine.Events; prefab form in Core/Assets.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get => m_Texture;
            set => m_Texture = value;
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        [SerializeField] private bool m_Interactable = true;

        /// <summary>
        /// Only the serialized flag counts here; Unity's also returns false when a parent
        /// CanvasGroup disallows interaction.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent _onClick;

        public ButtonClickedEvent onClick
        {
            get => _onClick ??= new ButtonClickedEvent();
            set => _onClick = value;
        }

        /// <summary>
        /// Any pointer click fires here, since the event data carries no button; Unity's Button
        /// ignores clicks from other than the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool _isOn;
        [SerializeField] private ToggleEvent _onValueChanged;

        public ToggleEvent onValueChanged
        {
            get => _onValueChanged ??= new ToggleEvent();
            set => _onValueChanged = value;
        }

        /// <summary>
        /// Setting a new value tells the listeners; setting the same one does nothing.
        /// </summary>
        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn != value)
                {
                    _isOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [NonSerialized] private SliderEvent _onValueChanged;

        public SliderEvent onValueChanged
        {
            get => _onValueChanged ??= new SliderEvent();
            set => _onValueChanged = value;
        }

        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback)
        {
            var v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
            {
                v = Mathf.Round(v);
            }
            if (m_Value == v)
            {
                return;
            }
            m_Value = v;
            if (sendCallback)
            {
                onValueChanged.Invoke(v);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// Only stored here, starting at the top-left (0, 1); Unity's reads it from and writes it
        /// to the content's place in the viewport, so setting it scrolls nothing here.
        /// </summary>
        public Vector2 normalizedPosition { get; set; } = new Vector2(0f, 1f);
    }

    // Both input fields (UI and TextMeshPro) share one body here: the members the code calls.
    public abstract class InputFieldBase : Selectable
    {
        public enum ContentType
        {
            Standard,
            Password,
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected string m_Text = "";
        [SerializeField] private ContentType m_ContentType;
        [NonSerialized] private OnChangeEvent _onValueChanged;
        [NonSerialized] private SubmitEvent _onEndEdit;

        public OnChangeEvent onValueChanged
        {
            get => _onValueChanged ??= new OnChangeEvent();
            set => _onValueChanged = value;
        }

        public SubmitEvent onEndEdit
        {
            get => _onEndEdit ??= new SubmitEvent();
            set => _onEndEdit = value;
        }

        public string text
        {
            get => m_Text;
            // Stored as given apart from null; Unity's also drops null characters, strips newlines
            // and tabs for a single-line field, validates the characters and cuts the text to the
            // character limit.
            set
            {
                value ??= "";
                if (m_Text == value)
                {
                    return;
                }
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }

        public ContentType contentType
        {
            get => m_ContentType;
            set => m_ContentType = value;
        }

        /// <summary>
        /// Does nothing here; Unity's rebuilds the shown label from the text at once.
        /// </summary>
        public void ForceLabelUpdate()
        {
        }
    }

    public class InputField : InputFieldBase
    {
    }
}
