using System;
using System.Collections.Generic;

/// <summary>
/// Attributes of a unit: material, layer, position and size (fractions of the canvas), look and timing.
/// </summary>
[Serializable]
public class UnitAttr
{
    public string hierarchy;
    public string mat_id;
    public string mat_url;
    public string mat_type;
    public int figure_type;
    public string transparency;
    public string activity_id;
    public string rank_name;
    public string x;
    public string y;
    public string width;
    public string height;
    public string rotate;
    public string silence;
    public string volume;
    public string duration;
    public string pause;
    public string animation_start;
    public string content;
    public string color;
    public string bg_color;
    public string font;
    public string font_size;
    public string font_style;
    public string align;

    /// <summary>
    /// Writes each given value into the attribute of the same name (x, y, width, height); a key
    /// that names no attribute is left out.
    /// </summary>
    public void updateAttrValue(Dictionary<string, string> values)
    {
        foreach (KeyValuePair<string, string> item in values)
        {
            typeof(UnitAttr).GetField(item.Key)?.SetValue(this, item.Value);
        }
    }
}
