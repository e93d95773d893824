// Stand-in for TextMesh Pro (TMPro), a text renderer: a UI text component that keeps its text.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text { get; set; }
    }
}
