// Part of the stand-in of the Unity engine (stubs/Unity): UIDocument. The rootVisualElement of every
// UIDocument on an active object is a screen of the device; its displayed elements are those whose own
// display and every ancestor's are not none and whose visibility is not hidden.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public sealed class UIDocument : MonoBehaviour
    {
        [SerializeField] float m_SortingOrder;
        VisualElement root;

        public VisualElement rootVisualElement
        {
            get
            {
                if (root == null) root = new TemplateContainer { name = name + "-container" };
                return root;
            }
        }

        public float sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        // The displayed elements with their depth, in tree order, over the documents of higher sortingOrder first.
        internal static List<KeyValuePair<VisualElement, int>> Displayed()
        {
            List<UIDocument> documents = new List<UIDocument>();
            foreach (GameObject g in Engine.objects)
                foreach (Component c in g.components)
                    if (c is UIDocument d && d.isActiveAndEnabled) documents.Add(d);
            List<KeyValuePair<VisualElement, int>> shown = new List<KeyValuePair<VisualElement, int>>();
            foreach (UIDocument d in documents.OrderByDescending(d => d.sortingOrder)) Walk(d.rootVisualElement, 0, shown);
            return shown;
        }

        static void Walk(VisualElement e, int depth, List<KeyValuePair<VisualElement, int>> shown)
        {
            if (!e.shown) return;
            if (!e.internalPart) shown.Add(new KeyValuePair<VisualElement, int>(e, depth++));
            foreach (VisualElement child in e.hierarchyChildren) Walk(child, depth, shown);
        }
    }
}
