// Part of the stand-in of the Unity engine (stubs/Unity): the UGUI components the studio keeps on scene
// objects. Nothing is drawn: they keep their settings; a Button takes pointer clicks.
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

    public class Image : MaskableGraphic { }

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
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }
}
