using System.Collections.Generic;
using Proyecto26;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Process-wide singleton for the virtual-presenter list (vmanList), shown in BroadcastDWMRList
/// when a studio has no scene yet, so that one can be picked to start with.
/// </summary>
public class VManListController
{
    private static VManListController instance = null;
    private static object obj = new object();

    public List<VManData> vmanList = new List<VManData>();

    private VManListController() { }

    public static VManListController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new VManListController();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// Loads the virtual presenters and shows them: one row per presenter, in list order, with the
    /// image box BroadcastDWMRLRImg and the row's tooltip set to the presenter id.
    /// </summary>
    public void vManShow()
    {
        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/vmanList?studio_id=" + PlayerPrefs.GetString("studio_id"),
            Method = "GET",
            Timeout = 10,
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            }
        };
        RestClient.Request(req).Then(response =>
        {
            CommonUtil.LogInfo("vmanList: " + response.Text);
            ResultData<VManData[]> result = JsonUtility.FromJson<ResultData<VManData[]>>(response.Text);
            if (result.code != 0)
            {
                Toast.ShowDialog("提示", result.message);
                return;
            }
            vmanList = new List<VManData>(result.data);

            ScrollView listView = UIName.GetRootView().Query<ScrollView>("BroadcastDWMRList").First();
            listView.Clear();
            foreach (VManData item in vmanList)
            {
                VisualElement row = new VisualElement();
                row.name = "BroadcastDWMRLItem";
                row.tooltip = item.id;
                VisualElement img = new VisualElement();
                img.name = "BroadcastDWMRLRImg";
                row.Add(img);
                listView.Add(row);
            }
            listView.style.display = DisplayStyle.Flex;
        }).Catch(err =>
        {
            CommonUtil.LogError("vmanList err: " + err.Message);
        });
    }
}
