using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// The gift ranking element (礼物排行, Prefab/DefRanking): on the "14-RankListUpdate" channel
/// UnitController.getRankList hands the shown ranking unit the server's list (unit id, reply text),
/// and the element shows one row per viewer, most gifts first.
/// </summary>
public class RankingComponent : UIControllBase
{
    private readonly List<TextMeshProUGUI> rows = new List<TextMeshProUGUI>();

    protected override void Awake()
    {
        base.Awake();
        Singleton<EventManager>.Instance.Register("14-RankListUpdate", RankListUpdate, null);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Singleton<EventManager>.Instance.UnRegister("14-RankListUpdate", RankListUpdate);
    }

    /// <summary>
    /// Rows beyond the list's length are hidden, so a shorter list leaves no old names behind.
    /// </summary>
    private void RankListUpdate(object[] param)
    {
        if ((string)param[0] != name)
        {
            return;
        }
        RankData[] list = JsonUtility.FromJson<ResultData<RankData[]>>((string)param[1]).data;
        while (rows.Count < list.Length)
        {
            GameObject row = new GameObject("RankRow");
            row.transform.SetParent(transform, false);
            rows.Add(row.AddComponent<TextMeshProUGUI>());
        }
        for (int i = 0; i < rows.Count; i++)
        {
            rows[i].gameObject.SetActive(i < list.Length);
            rows[i].text = i < list.Length ? string.Format("{0} {1} {2}", i + 1, list[i].nickname, list[i].count) : "";
        }
        if (list.Length > 0)
        {
            Debug.Log("RankList " + name + ": " + string.Join(", ", rows.Take(list.Length).Select(row => row.text)));
        }
    }
}
