using UnityEngine;

/// <summary>
/// Letter spacing of the UGUI Text on its object, added after each character;
/// UITools.AutoBreakLine counts it when it breaks the text into lines.
/// </summary>
public class TextSpacing : MonoBehaviour
{
    public float Spacing;
}
