using System.Collections.Generic;
using Proyecto26;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Process-wide singleton for the background picker of the room: the background units the studio
/// may use (imgList), shown in BroadcastDWMBList after its first child.
/// </summary>
public class ImgBgListController
{
    private static ImgBgListController instance = null;
    private static object obj = new object();

    private VisualElement rootView;
    /// <summary>
    /// Set when a loaded list waits to be drawn; Update draws it.
    /// </summary>
    private bool listChanged;

    public UnitData[] imgList = new UnitData[0];

    private ImgBgListController() { }

    public static ImgBgListController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new ImgBgListController();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// Loads the studio's backgrounds. The list is empty until they arrive.
    /// </summary>
    public void Init(VisualElement mainView)
    {
        rootView = mainView;
        imgList = new UnitData[0];
        listChanged = false;

        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/backgroundList?studio_id=" + PlayerPrefs.GetString("studio_id"),
            Method = "GET",
            Timeout = 10,
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            }
        };
        RestClient.Request(req).Then(response =>
        {
            CommonUtil.LogInfo("backgroundList: " + response.Text);
            ResultData<UnitData[]> result = JsonUtility.FromJson<ResultData<UnitData[]>>(response.Text);
            if (result.code == 0)
            {
                imgList = result.data;
                listChanged = true;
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
            CommonUtil.LogError("backgroundList err: " + err.Message);
        });
    }

    /// <summary>
    /// Ticked every frame by the room, before and after its init: draws a newly loaded list. The
    /// first child of the list is not a background and stays; one row follows per background, in
    /// list order, with the image box BroadcastDWMBLAWRImg (the picture of an image background)
    /// and the row's tooltip set to the material id.
    /// </summary>
    public void Update()
    {
        if (!listChanged)
        {
            return;
        }
        listChanged = false;

        ScrollView listView = rootView.Query<ScrollView>("BroadcastDWMBList").First();
        while (listView.childCount > 1)
        {
            listView.RemoveAt(listView.childCount - 1);
        }
        foreach (UnitData item in imgList)
        {
            VisualElement row = new VisualElement();
            row.name = "BroadcastDWMBLItem";
            row.tooltip = item.attr.mat_id;
            VisualElement img = new VisualElement();
            img.name = "BroadcastDWMBLAWRImg";
            row.Add(img);
            listView.Add(row);
            // mat_type "2" is a video background, which has no picture to show.
            if (item.attr.mat_type != "2")
            {
                Singleton<NetTextureManager>.Instance.Get(item.attr.mat_url, texture =>
                {
                    img.style.backgroundImage = new StyleBackground(texture);
                });
            }
        }
    }
}
