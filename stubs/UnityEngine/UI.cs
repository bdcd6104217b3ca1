// Stand-in for Unity's UnityEngine.UI components (graphics, selectables, layout); they hold values and draw nothing.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>Base of the UI graphics: a colour on a RectTransform.</summary>
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public Color color { get => m_Color; set => m_Color = value; }

        /// <summary>The object's RectTransform; a plain Transform is replaced by one on first use.</summary>
        public RectTransform rectTransform
        {
            get
            {
                var rt = transform as RectTransform;
                return rt != null ? rt : gameObject.AddComponent<RectTransform>();
            }
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    /// <summary>A sprite image with a fill amount, which keeps whatever value it is given.</summary>
    public class Image : MaskableGraphic
    {
        public enum FillMethod { Radial360 }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = value; }
        public FillMethod fillMethod { get => m_FillMethod; set => m_FillMethod = value; }

        /// <summary>Sprites carry no pixel size here, so there is nothing to resize to.</summary>
        public void SetNativeSize() { }
    }

    /// <summary>A text label; the text is readable, so runs and tests can see what the player sees.</summary>
    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private Font m_Font;

        public string text { get => m_Text; set => m_Text = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public Font font { get => m_Font; set => m_Font = value; }
    }

    /// <summary>Transition settings of a Selectable; only the fade time is kept.</summary>
    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] private float m_FadeDuration;

        public float fadeDuration { get => m_FadeDuration; set => m_FadeDuration = value; }
    }

    /// <summary>
    /// Base of interactive UI controls. It tracks no pointer, so its state is Normal, or Disabled
    /// when not interactable; the state transition itself shows nothing.
    /// </summary>
    public class Selectable : MonoBehaviour
    {
        protected enum SelectionState { Normal, Pressed, Disabled }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private ColorBlock m_Colors = new ColorBlock { fadeDuration = 0.1f };

        protected Selectable() { }

        /// <summary>A change re-applies the current state.</summary>
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                DoStateTransition(currentSelectionState, false);
            }
        }

        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }

        protected SelectionState currentSelectionState => IsInteractable() ? SelectionState.Normal : SelectionState.Disabled;

        /// <summary>Enabled and on an active object.</summary>
        public virtual bool IsActive() => enabled && gameObject.activeInHierarchy;

        public virtual bool IsInteractable() => m_Interactable;

        protected virtual void DoStateTransition(SelectionState state, bool instant) { }
    }

    /// <summary>A button whose onClick is invoked on a click.</summary>
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => m_OnClick;
    }

    /// <summary>Lays children out in a row in Unity; here only its transform is used.</summary>
    public class HorizontalLayoutGroup : MonoBehaviour { }

    /// <summary>A text or image outline effect; it holds its colour and offset.</summary>
    public class Outline : MonoBehaviour
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
        public Vector2 effectDistance { get => m_EffectDistance; set => m_EffectDistance = value; }
    }

    /// <summary>Layout is not computed here, so a rebuild does nothing.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
