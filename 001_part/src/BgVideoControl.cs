using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// The video background (Prefab/BgVideo, a background unit of mat_type "2"): it loops the
/// background's material.
/// </summary>
public class BgVideoControl : MonoBehaviour
{
    /// <summary>
    /// The material is played from the download cache (materialcache/0, else the unit's studio
    /// folder, as for a background image), or from mat_url when it is not there.
    /// </summary>
    public void SetData(UnitData unitData)
    {
        var targetStuId = "0";
        if (!File.Exists(Application.persistentDataPath + "/materialcache/0/" + unitData.attr.mat_id))
        {
            targetStuId = unitData.studio_id;
        }
        string localPath = Application.persistentDataPath + "/materialcache/" + targetStuId + "/" + unitData.attr.mat_id;

        VideoPlayer player = GetComponentInChildren<VideoPlayer>();
        player.Stop();
        player.url = File.Exists(localPath) ? "file:///" + localPath : unitData.attr.mat_url;
        player.isLooping = true;
        player.Play();

        float alpha;
        if (float.TryParse(unitData.attr.transparency, out alpha))
        {
            GetComponent<RawImage>().color = new Color(1, 1, 1, alpha);
        }
    }

    /// <summary>
    /// The background is shown again: its stored unit plays from the start.
    /// </summary>
    public void ResetVideo(string unitId)
    {
        SetData(Singleton<ServerDataControll>.Instance.ModuleDataDic[unitId]);
    }
}
