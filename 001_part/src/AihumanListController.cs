using System;
using System.Collections.Generic;
using Proyecto26;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Process-wide singleton for the presenter picker of the room: the stock presenters
/// (aihumanList, shown in LiveAihumanList) and the user's own (myAihumanList, shown in
/// LiveMyAimanList). Both lists also fill UnitSrv.AihumanDic, and each reports on the
/// PromiseEvent object ("figure_list", "my_figure_list") when it has loaded.
/// </summary>
public class AihumanListController
{
    private static AihumanListController instance = null;
    private static object obj = new object();

    /// <summary>
    /// Live2D presenters (figure_type 11) can only drive a live, not a video.
    /// </summary>
    private const int FIGURE_TYPE_LIVE2D = 11;

    private VisualElement rootView;
    /// <summary>
    /// "video" or "live": the kind of studio the picker serves.
    /// </summary>
    private string showType = "live";

    public List<AihumanData> aihumanList = new List<AihumanData>();
    public AihumanData[] myAihumanList = new AihumanData[0];

    private AihumanListController() { }

    public static AihumanListController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new AihumanListController();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// Loads both presenter lists again. Their events go back to 0 first, so anything waiting for
    /// them waits for these lists and not for the previous room's.
    /// </summary>
    public void Init(VisualElement mainView)
    {
        rootView = mainView;
        PromiseEvent promiseEvent = GameObject.Find("PromiseEvent").GetComponent<PromiseEvent>();
        promiseEvent.UpdateEventStatus("figure_list", 0);
        promiseEvent.UpdateEventStatus("my_figure_list", 0);

        // 通用数字人
        loadFigureList("/internal/studio/figureList", "figure_list", list =>
        {
            aihumanList = new List<AihumanData>(list);
            listRender("LiveAihumanList", aihumanList);
        });
        // 我的数字人
        loadFigureList("/internal/studio/myFigureList", "my_figure_list", list =>
        {
            myAihumanList = list;
            listRender("LiveMyAimanList", new List<AihumanData>(myAihumanList));
        });
    }

    /// <summary>
    /// Loads a presenter list of the studio (ResultData&lt;AihumanData[]&gt;) into
    /// UnitSrv.AihumanDic, hands it to loaded, then reports status as done on the PromiseEvent
    /// object. 403 switches to the no-member page; another code is shown.
    /// </summary>
    public void loadFigureList(string path, string status, Action<AihumanData[]> loaded)
    {
        RequestHelper req = StudioSrv.get(path, new Dictionary<string, string>
        {
            { "studio_id", PlayerPrefs.GetString("studio_id") }
        });
        req.Timeout = 10;
        RestClient.Request(req).Then(response =>
        {
            CommonUtil.LogInfo(path + ": " + response.Text);
            ResultData<AihumanData[]> result = JsonUtility.FromJson<ResultData<AihumanData[]>>(response.Text);
            if (result.code == 0)
            {
                foreach (AihumanData item in result.data)
                {
                    UnitSrv.AihumanDic[item.id] = item;
                }
                loaded(result.data);
                GameObject.Find("PromiseEvent").GetComponent<PromiseEvent>().UpdateEventStatus(status, 1);
            }
            else if (result.code == 403)
            {
                MainContainer.Instance.viewSwitch("noMember");
            }
            else
            {
                Toast.ShowDialog("提示", result.message);
            }
        }).Catch(err =>
        {
            CommonUtil.LogError(path + " err: " + err.Message);
        });
    }

    /// <summary>
    /// Shows the presenters that suit the studio: a video studio hides the Live2D presenters, a
    /// live studio shows all. It applies to the lists drawn now and to those drawn later.
    /// </summary>
    public void showAiHuman(string type)
    {
        showType = type;
        listFilter("LiveAihumanList", aihumanList);
        listFilter("LiveMyAimanList", new List<AihumanData>(myAihumanList));
    }

    /// <summary>
    /// One row per presenter, in list order (the scene list highlights a row by its index): the
    /// image box BroadcastDWMRLRImg and the title. The row's tooltip is the presenter id.
    /// </summary>
    private void listRender(string listName, List<AihumanData> list)
    {
        ScrollView listView = rootView.Query<ScrollView>(listName).First();
        listView.Clear();
        foreach (AihumanData item in list)
        {
            VisualElement row = new VisualElement();
            row.name = "LiveAihumanItem";
            row.tooltip = item.id;
            VisualElement img = new VisualElement();
            img.name = "BroadcastDWMRLRImg";
            row.Add(img);
            Label title = new Label(item.title);
            title.name = "LiveAihumanTitle";
            row.Add(title);
            listView.Add(row);
        }
        listFilter(listName, list);
    }

    private void listFilter(string listName, List<AihumanData> list)
    {
        ScrollView listView = rootView.Query<ScrollView>(listName).First();
        int i = 0;
        foreach (VisualElement row in listView.Children())
        {
            bool hide = showType == "video" && list[i].figure_type == FIGURE_TYPE_LIVE2D;
            row.style.display = hide ? DisplayStyle.None : DisplayStyle.Flex;
            i++;
        }
    }
}
