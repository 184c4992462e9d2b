// Stand-in for Unity's UnityEngine.UI (Text, Image, Selectable, Button, Slider, ScrollRect, GraphicRaycaster...): plain state and Unity's selection / navigation / click logic, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return GetComponent<RectTransform>(); }
        }

        // Stand-in only: the tint that the last cross-fade set (at once; there is no tween and no renderer).
        public Color crossFadeColor { get; private set; } = Color.white;

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            // Duration and ignoreTimeScale are ignored, and the tint lands at once. With useAlpha
            // false, the previous alpha is kept. Unity instead tweens the canvas renderer's colour
            // over the duration.
            crossFadeColor = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, crossFadeColor.a);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField] private Mode m_Mode;
        [SerializeField] private Selectable m_SelectOnUp;
        [SerializeField] private Selectable m_SelectOnDown;
        [SerializeField] private Selectable m_SelectOnLeft;
        [SerializeField] private Selectable m_SelectOnRight;

        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
        public Selectable selectOnUp { get { return m_SelectOnUp; } set { m_SelectOnUp = value; } }
        public Selectable selectOnDown { get { return m_SelectOnDown; } set { m_SelectOnDown = value; } }
        public Selectable selectOnLeft { get { return m_SelectOnLeft; } set { m_SelectOnLeft = value; } }
        public Selectable selectOnRight { get { return m_SelectOnRight; } set { m_SelectOnRight = value; } }

        public static Navigation defaultNavigation
        {
            get { return new Navigation { m_Mode = Mode.Automatic }; }
        }

        public bool Equals(Navigation other)
        {
            return mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown
                && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
        }
    }

    public struct ColorBlock : IEquatable<ColorBlock>
    {
        [SerializeField] private Color m_NormalColor;
        [SerializeField] private Color m_HighlightedColor;
        [SerializeField] private Color m_PressedColor;
        [SerializeField] private Color m_DisabledColor;
        [SerializeField] private float m_ColorMultiplier;
        [SerializeField] private float m_FadeDuration;

        public Color normalColor { get { return m_NormalColor; } set { m_NormalColor = value; } }
        public Color highlightedColor { get { return m_HighlightedColor; } set { m_HighlightedColor = value; } }
        public Color pressedColor { get { return m_PressedColor; } set { m_PressedColor = value; } }
        public Color disabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; } }
        public float colorMultiplier { get { return m_ColorMultiplier; } set { m_ColorMultiplier = value; } }
        public float fadeDuration { get { return m_FadeDuration; } set { m_FadeDuration = value; } }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    m_NormalColor = new Color(1f, 1f, 1f, 1f),
                    m_HighlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
                    m_PressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f),
                    m_DisabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f),
                    m_ColorMultiplier = 1f,
                    m_FadeDuration = 0.1f
                };
            }
        }

        public bool Equals(ColorBlock other)
        {
            return normalColor == other.normalColor && highlightedColor == other.highlightedColor && pressedColor == other.pressedColor
                && disabledColor == other.disabledColor && colorMultiplier == other.colorMultiplier && fadeDuration == other.fadeDuration;
        }
    }

    // Selection state from pointer / selection events, colour tint of the target graphic, navigation
    // (explicit targets, or the nearest enabled Selectable in the direction for Horizontal / Vertical / Automatic).
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Disabled
        }

        private static readonly List<Selectable> s_List = new List<Selectable>();

        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private bool m_Interactable = true;

        private bool isPointerInside;
        private bool isPointerDown;
        private bool hasSelection;

        // The enabled Selectables (destroyed ones are dropped).
        public static List<Selectable> allSelectables
        {
            get
            {
                s_List.RemoveAll(s => s == null);
                return s_List;
            }
        }

        public Navigation navigation
        {
            get { return m_Navigation; }
            set { m_Navigation = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set
            {
                m_Colors = value;
                OnSetProperty();
            }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set
            {
                m_TargetGraphic = value;
                OnSetProperty();
            }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { targetGraphic = value; }
        }

        // As Unity: turning it off drops the selection if this object held it.
        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
                OnSetProperty();
            }
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                {
                    return SelectionState.Disabled;
                }
                if (isPointerDown)
                {
                    return SelectionState.Pressed;
                }
                if (hasSelection || isPointerInside)
                {
                    return SelectionState.Highlighted;
                }
                return SelectionState.Normal;
            }
        }

        public virtual bool IsInteractable()
        {
            return m_Interactable;
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_List.Contains(this))
            {
                s_List.Add(this);
            }
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                hasSelection = true;
            }
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            s_List.Remove(this);
            InstantClearState();
            base.OnDisable();
        }

        protected virtual void InstantClearState()
        {
            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;
            if (m_TargetGraphic != null)
            {
                m_TargetGraphic.CrossFadeColor(Color.white, 0f, true, true);
            }
        }

        private void OnSetProperty()
        {
            DoStateTransition(currentSelectionState, false);
        }

        private void EvaluateAndTransitionToSelectionState()
        {
            if (!IsActive())
            {
                return;
            }
            DoStateTransition(currentSelectionState, false);
        }

        // Colour tint: the state's colour times the multiplier, onto the target graphic.
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // There is no transition setting, so every Selectable tints its target graphic.
            // Unity's Transition can also be none, sprite swap or animation.
            if (!gameObject.activeInHierarchy || m_TargetGraphic == null)
            {
                return;
            }
            Color tint;
            switch (state)
            {
                case SelectionState.Highlighted:
                    tint = m_Colors.highlightedColor;
                    break;
                case SelectionState.Pressed:
                    tint = m_Colors.pressedColor;
                    break;
                case SelectionState.Disabled:
                    tint = m_Colors.disabledColor;
                    break;
                default:
                    tint = m_Colors.normalColor;
                    break;
            }
            m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
        }

        // The nearest interactable, navigable Selectable whose position lies in the direction (Unity's score: dot / distance²).
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            // Distances start at this object's own position and end at each other Selectable's
            // position. Unity starts at the point on this rect's edge in that direction and ends
            // at the other rect's centre, so with large or offset rects the pick can differ.
            Vector3 origin = transform.position;
            float maxScore = float.NegativeInfinity;
            Selectable bestPick = null;
            foreach (Selectable selectable in allSelectables)
            {
                if (selectable == this || !selectable.IsInteractable() || selectable.navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }
                Vector3 toOther = selectable.transform.position - origin;
                float dot = Vector3.Dot(dir, toOther);
                if (dot <= 0f)
                {
                    continue;
                }
                float score = dot / toOther.sqrMagnitude;
                if (score > maxScore)
                {
                    maxScore = score;
                    bestPick = selectable;
                }
            }
            return bestPick;
        }

        public virtual Selectable FindSelectableOnLeft()
        {
            return FindSelectableOn(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);
        }

        public virtual Selectable FindSelectableOnRight()
        {
            return FindSelectableOn(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);
        }

        public virtual Selectable FindSelectableOnUp()
        {
            return FindSelectableOn(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
        }

        public virtual Selectable FindSelectableOnDown()
        {
            return FindSelectableOn(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);
        }

        private Selectable FindSelectableOn(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
            {
                return explicitTarget;
            }
            if ((m_Navigation.mode & axis) != 0)
            {
                return FindSelectable(dir);
            }
            return null;
        }

        private void Navigate(AxisEventData eventData, Selectable selectable)
        {
            if (selectable != null && selectable.IsActive())
            {
                eventData.selectedObject = selectable.gameObject;
            }
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right:
                    Navigate(eventData, FindSelectableOnRight());
                    break;
                case MoveDirection.Up:
                    Navigate(eventData, FindSelectableOnUp());
                    break;
                case MoveDirection.Left:
                    Navigate(eventData, FindSelectableOnLeft());
                    break;
                case MoveDirection.Down:
                    Navigate(eventData, FindSelectableOnDown());
                    break;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            isPointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            isPointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            EvaluateAndTransitionToSelectionState();
        }

        // Makes this the EventSystem's selection (nothing without a current EventSystem, as Unity).
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            Press();
        }

        // Clicks, then shows Pressed for the fade duration (unscaled time), as Unity.
        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            DoStateTransition(SelectionState.Pressed, false);
            StartCoroutine(OnFinishSubmit());
        }

        private IEnumerator OnFinishSubmit()
        {
            float fadeTime = colors.fadeDuration;
            float elapsedTime = 0f;
            while (elapsedTime < fadeTime)
            {
                elapsedTime += Time.unscaledDeltaTime;
                yield return null;
            }
            DoStateTransition(currentSelectionState, false);
        }
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// Unity's Slider.Direction also has BottomToTop, placed before TopToBottom. So TopToBottom
        /// is 2 here but 3 in Unity, and no direction here counts up from the bottom.
        /// </summary>
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            TopToBottom
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        /// <summary>
        /// minValue, maxValue, wholeNumbers and direction have no public properties here, unlike
        /// Unity. They can only be set through these serialized fields.
        /// </summary>
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers = false;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        // Clamped to minValue..maxValue (rounded with wholeNumbers); onValueChanged fires when it changes.
        public virtual float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        private bool horizontal
        {
            get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft; }
        }

        private bool reverseValue
        {
            get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; }
        }

        private float stepSize
        {
            get { return m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
        }

        private float ClampValue(float input)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            return m_WholeNumbers ? Mathf.Round(newValue) : newValue;
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue)
            {
                return;
            }
            // Only the stored value changes. Unity's Slider also moves its fill and handle rects
            // at this point, and this one holds neither.
            m_Value = newValue;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(newValue);
            }
        }

        // Along its own axis a move steps the value (a tenth of the range, or 1 with whole numbers), as Unity.
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    if (horizontal && FindSelectableOnLeft() == null)
                    {
                        Set(reverseValue ? value + stepSize : value - stepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
                case MoveDirection.Right:
                    if (horizontal && FindSelectableOnRight() == null)
                    {
                        Set(reverseValue ? value - stepSize : value + stepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
                case MoveDirection.Up:
                    if (!horizontal && FindSelectableOnUp() == null)
                    {
                        Set(reverseValue ? value - stepSize : value + stepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
                case MoveDirection.Down:
                    if (!horizontal && FindSelectableOnDown() == null)
                    {
                        Set(reverseValue ? value + stepSize : value - stepSize);
                    }
                    else
                    {
                        base.OnMove(eventData);
                    }
                    break;
            }
        }

        public override Selectable FindSelectableOnLeft()
        {
            return navigation.mode == Navigation.Mode.Automatic && horizontal ? null : base.FindSelectableOnLeft();
        }

        public override Selectable FindSelectableOnRight()
        {
            return navigation.mode == Navigation.Mode.Automatic && horizontal ? null : base.FindSelectableOnRight();
        }

        public override Selectable FindSelectableOnUp()
        {
            return navigation.mode == Navigation.Mode.Automatic && !horizontal ? null : base.FindSelectableOnUp();
        }

        public override Selectable FindSelectableOnDown()
        {
            return navigation.mode == Navigation.Mode.Automatic && !horizontal ? null : base.FindSelectableOnDown();
        }
    }

    // Values only: the scroll position is held, the content is not moved.
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        private Vector2 m_NormalizedPosition;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            // A plain stored number: it is not clamped and starts at 0. Unity's reads it from the
            // content and viewport bounds, and setting it moves the content.
            set { m_NormalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
        }
    }

    // Hits the raycast-target Graphics under this object whose RectTransform rect, placed at its position
    // (screen-space overlay: world units are pixels), holds the pointer; later in the hierarchy is on top.
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic graphic = graphics[i];
                RectTransform rectTransform = graphic.rectTransform;
                if (!graphic.raycastTarget || !graphic.IsActive() || rectTransform == null)
                {
                    continue;
                }
                // The rect is placed by the object's world position alone, so scale, rotation and
                // any canvas camera are ignored. Unity tests the rect's world corners against the
                // screen point through the canvas's camera.
                Vector3 position = rectTransform.position;
                Vector2 local = eventData.position - new Vector2(position.x, position.y);
                if (rectTransform.rect.Contains(local))
                {
                    // Hits are appended in hierarchy order, with depth as the index in that order,
                    // so the topmost comes last. Unity's raycaster sorts its graphics by depth,
                    // topmost first.
                    resultAppendList.Add(new RaycastResult
                    {
                        gameObject = graphic.gameObject,
                        module = this,
                        distance = 0f,
                        index = resultAppendList.Count,
                        depth = i
                    });
                }
            }
        }
    }
}
