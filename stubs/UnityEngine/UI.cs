// Stand-in for Unity's UI module (UnityEngine.UI): graphics, buttons and input fields that act on
// pointer clicks, keys and the EventSystem's selection as the engine's do. The layout components
// only hold their settings; nothing is laid out or drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }
        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
    }

    public class Text : Graphic
    {
        public Font font;
        public int fontSize;
        public string text = "";
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public bool supportRichText = true;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
    }

    public struct Navigation
    {
        public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }
        public Mode mode;
    }

    public class Selectable : MonoBehaviour
    {
        public Graphic targetGraphic;
        public ColorBlock colors;
        public Navigation navigation;

        internal virtual void OnDeselect() { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // Unity's button also ignores clicks while the component is disabled or not
            // interactable. This stub checks only that its object is active in the hierarchy.
            if (eventData.button == PointerEventData.InputButton.Left && gameObject.activeInHierarchy) onClick.Invoke();
        }
    }

    // Text set in code or typed shows in the text component and fires onValueChanged. Editing
    // ends with Return while the field is selected, or when the selection moves away.
    public class InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        public Text textComponent;
        public Graphic placeholder;
        public int characterLimit;
        public LineType lineType;
        public Color caretColor, selectionColor;
        public bool customCaretColor;
        public int caretPosition;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        private string value = "";
        private bool focused;

        public string text
        {
            get { return value; }
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == this.value) return;
                this.value = v;
                if (textComponent != null) textComponent.text = v;
                if (placeholder != null) placeholder.enabled = v.Length == 0;
                onValueChanged.Invoke(v);
            }
        }

        public void ActivateInputField()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
            focused = true;
        }

        /// <summary>
        /// The shift argument is ignored. In Unity, true extends the selection to the end instead
        /// of only moving the caret.
        /// </summary>
        public void MoveTextEnd(bool shift) { caretPosition = value.Length; }

        void Update()
        {
            // Return ends editing for every line type here, while Unity's MultiLineNewline field
            // takes Return as a new line.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) EndEdit();
        }

        internal override void OnDeselect() { EndEdit(); }

        private void EndEdit()
        {
            if (!focused) return;
            focused = false;
            onEndEdit.Invoke(value);
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public Direction direction;
        public RectTransform handleRect;
    }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        public RectTransform content, viewport;
        public bool horizontal, vertical;
        public MovementType movementType;
        public float scrollSensitivity;
        public Scrollbar verticalScrollbar;
        public ScrollbarVisibility verticalScrollbarVisibility;
    }

    public class RectMask2D : MonoBehaviour { }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing;
        public TextAnchor childAlignment;
        public bool childControlWidth, childForceExpandWidth, childControlHeight, childForceExpandHeight;
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode verticalFit;
    }

    public class LayoutElement : MonoBehaviour
    {
        public float minHeight = -1f, preferredHeight = -1f;
    }

    // In constant pixel size the scaler hands its factor to its canvas.
    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode;
        private float factor = 1f;

        public float scaleFactor
        {
            get { return factor; }
            set
            {
                factor = value;
                Canvas canvas = GetComponent<Canvas>();
                if (canvas != null && uiScaleMode == ScaleMode.ConstantPixelSize) canvas.scaleFactor = value;
            }
        }
    }

    public class GraphicRaycaster : MonoBehaviour { }
}
