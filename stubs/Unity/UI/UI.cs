// Part of the stand-in of the Unity engine (stubs/Unity): the UGUI components the studio keeps on scene
// objects. Nothing is drawn: they keep their settings; a Button's onClick runs on a pointer click.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] Font m_Font = new Font("LegacyRuntime");
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle;
        [SerializeField] string m_Text = "";

        public Font font { get { return m_Font; } set { m_Font = value; } }

        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }

        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }

        public virtual string text { get { return m_Text; } set { m_Text = value; } }
    }

    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public class ButtonClickedEvent
        {
            Action listeners;

            public void AddListener(Action call) { listeners += call; }

            public void RemoveListener(Action call) { listeners -= call; }

            public void RemoveAllListeners() { listeners = null; }

            public void Invoke() { listeners?.Invoke(); }
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled) onClick.Invoke();
        }
    }
}
