using System;

/// <summary>
/// One element (unit) of a scene; the mat_local fields are kept by the client.
/// </summary>
[Serializable]
public class UnitData
{
    public string id;
    public string name;
    public string unit_type;
    public string studio_id;
    public string studio_page_id;
    public string relate_unit_id;
    public UnitAttr attr;
    public string mat_localpath;
    public int mat_localtype;
    public bool mat_localLoop;
    public int mat_localpathIndex;

    /// <summary>
    /// A deep copy, attributes included.
    /// </summary>
    public UnitData clone()
    {
        return UnityEngine.JsonUtility.FromJson<UnitData>(UnityEngine.JsonUtility.ToJson(this));
    }
}
