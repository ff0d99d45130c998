// Stand-in for UnityEngine.UI.Selectable (Unity UI): interactable, colors, target graphic and the selection
// state machine (pointer down/up/enter/exit, selection, disabled) driving the virtual DoStateTransition, which
// tints the target graphic (ColorTint). The selected object is kept here instead of in an EventSystem; parent
// CanvasGroups do not affect interactable.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        private static Selectable s_Selected;

        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        private bool isPointerInside;
        private bool isPointerDown;
        private bool hasSelection;
        private bool m_SelectableEnableCalled;

        public Transition transition
        {
            get => m_Transition;
            set { if (m_Transition == value) return; m_Transition = value; OnSetProperty(); }
        }

        public ColorBlock colors
        {
            get => m_Colors;
            set { if (m_Colors.Equals(value)) return; m_Colors = value; OnSetProperty(); }
        }

        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set { if (ReferenceEquals(m_TargetGraphic, value)) return; m_TargetGraphic = value; OnSetProperty(); }
        }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!value && ReferenceEquals(s_Selected, this)) SetSelected(null);
                OnSetProperty();
            }
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        public virtual bool IsInteractable() => m_Interactable;

        protected override void Awake()
        {
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable()
        {
            if (m_SelectableEnableCalled) return;
            base.OnEnable();
            if (ReferenceEquals(s_Selected, this)) hasSelection = true;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
            m_SelectableEnableCalled = true;
        }

        protected override void OnDisable()
        {
            if (!m_SelectableEnableCalled) return;
            InstantClearState();
            base.OnDisable();
            m_SelectableEnableCalled = false;
        }

        protected virtual void InstantClearState()
        {
            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;
            if (m_Transition == Transition.ColorTint) StartColorTween(Color.white, true);
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // Only ColorTint does anything here. With SpriteSwap or Animation nothing changes,
            // whereas Unity swaps the target Image's sprite from spriteState or sets the animator
            // trigger for the state.
            if (!gameObject.activeInHierarchy || m_Transition != Transition.ColorTint) return;
            var tint = state switch
            {
                SelectionState.Normal => m_Colors.normalColor,
                SelectionState.Highlighted => m_Colors.highlightedColor,
                SelectionState.Pressed => m_Colors.pressedColor,
                SelectionState.Selected => m_Colors.selectedColor,
                SelectionState.Disabled => m_Colors.disabledColor,
                _ => Color.black
            };
            var m = m_Colors.colorMultiplier;
            StartColorTween(new Color(tint.r * m, tint.g * m, tint.b * m, tint.a * m), instant);
        }

        private void StartColorTween(Color targetColor, bool instant)
        {
            if (m_TargetGraphic == null) return;
            m_TargetGraphic.CrossFadeColor(targetColor, instant ? 0f : m_Colors.fadeDuration, true, true);
        }

        private void OnSetProperty() => DoStateTransition(currentSelectionState, false);

        private void EvaluateAndTransitionToSelectionState()
        {
            if (!IsActive() || !IsInteractable()) return;
            DoStateTransition(currentSelectionState, false);
        }

        private static void SetSelected(Selectable selectable)
        {
            var previous = s_Selected;
            if (ReferenceEquals(previous, selectable)) return;
            s_Selected = selectable;
            if (previous != null) { previous.hasSelection = false; previous.EvaluateAndTransitionToSelectionState(); }
            if (selectable != null) { selectable.hasSelection = true; selectable.EvaluateAndTransitionToSelectionState(); }
        }

        /// <summary>
        /// Selection changes here at once, with no events. Unity goes through
        /// EventSystem.SetSelectedGameObject, which does nothing without a current EventSystem and
        /// sends OnDeselect and OnSelect.
        /// </summary>
        public virtual void Select() => SetSelected(this);

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable()) Select();
            isPointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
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
    }
}
