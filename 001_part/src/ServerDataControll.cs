using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The canvas model: the data of every unit drawn on the canvas and the objects made for them, by
/// unit id.
/// </summary>
public class ServerDataControll : Singleton<ServerDataControll>
{
    /// <summary>
    /// Unit data by unit id.
    /// </summary>
    public Dictionary<string, UnitData> ModuleDataDic = new Dictionary<string, UnitData>();

    /// <summary>
    /// Objects of the units of every type but the background (type 1), by unit id.
    /// </summary>
    public Dictionary<string, UnitDataPro> _allCreatObj = new Dictionary<string, UnitDataPro>();

    /// <summary>
    /// Background objects (type 1), by unit id.
    /// </summary>
    public Dictionary<string, UnitDataPro> _allBackObj = new Dictionary<string, UnitDataPro>();

    /// <summary>
    /// Cached videos of the units, by unit id.
    /// </summary>
    public Dictionary<string, VideoDataInfo> VideoDataDic = new Dictionary<string, VideoDataInfo>();

    /// <summary>
    /// Studio of the last unit drawn.
    /// </summary>
    public string studio_id { get; set; }

    /// <summary>
    /// Anchors of the 9:16 column the canvas was last fitted to.
    /// </summary>
    public Vector2 vector2AnchorMin { get; set; }

    public Vector2 vector2AnchorMax { get; set; }
}
