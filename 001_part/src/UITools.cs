/*
 * Provides GameObject extension helpers and a line wrapper for legacy UI Text. The component
 * helpers look up an existing component first, adding one only when it is absent and destroying
 * one only when it is present.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public static class UITools
{
    /// <summary>
    /// 添加缺失的组件,如果有直接返回
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static T AddMissingComponent<T>(this GameObject obj) where T : Component
    {
        // Returning the found instance keeps repeated calls from stacking duplicate components.
        T t = obj.GetComponent<T>();
        if (t == null)
            t = obj.AddComponent<T>();
        return t;
    }

    /// <summary>
    /// 删除组件
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="obj"></param>
    public static void RemoveMissingComponent<T>(this GameObject obj) where T : Component
    {
        T t = obj.GetComponent<T>();
        if (t != null)
            GameObject.Destroy(t);
    }

    public static void AutoBreakLine(Text outText, string text, float rectW = 400, float paddingX = 20)
    {
        // Glyphs must be in the font texture at this size and style before GetCharacterInfo can
        // report their advance.
        outText.font.RequestCharactersInTexture(text, outText.fontSize, outText.fontStyle);
        List<char> textChars = new List<char>();
        float lineW = 0;
        // Needs a TextSpacing component on the same object; its Spacing is added after every
        // measured glyph.
        var spacing = outText.GetComponent<TextSpacing>().Spacing;
        foreach (char c in text.ToCharArray())
        {
            CharacterInfo info;
            // A line break of the text is kept and starts the width count again.
            if (c == '\n')
            {
                textChars.Add(c);
                lineW = 0;
            }
            else if (outText.font.GetCharacterInfo(c, out info, outText.fontSize, outText.fontStyle))
            {
                lineW += info.advance;
                lineW += spacing;
                textChars.Add(c);
                // With the defaults a break is added once the running width reaches 380; it goes
                // after the glyph that crossed, so a line can run past that by one glyph.
                if (lineW + paddingX >= rectW)
                {
                    textChars.Add('\n');
                    Debug.Log($"CalcText=>add line lineW:{lineW}, rectW:{rectW},c:{c},spaceing:{spacing}");
                    lineW = 0;
                }
            }
            else
            {
                // A glyph the font cannot report is left out of the rewritten text.
                Debug.Log($"CalcText=>add line error c:{c}");
            }
        }
        outText.text = string.Join("", textChars);
    }
}
