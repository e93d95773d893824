using System;
using System.Collections.Generic;
using Proyecto26;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Process-wide singleton for the live tools: the gift-ranking and PK activities of the studio. A
/// ranking unit (type 14) or a PK unit (type 13) shows one activity, picked in the activity
/// dropdown of its edit panel (RankingActivityWrap, PkActivityWrap).
/// </summary>
public class ActivityController
{
    public enum UseActivityType
    {
        PK,
        Ranking
    }

    private static ActivityController instance = null;
    private static object obj = new object();

    private const string RANKING_DROPDOWN = "RankingActivityWrap";
    private const string PK_DROPDOWN = "PkActivityWrap";

    private List<ActivityData> rankingList = new List<ActivityData>();
    private List<ActivityData> pkList = new List<ActivityData>();

    /// <summary>
    /// The id of the ranking unit being edited; a ranking activity picked goes to it.
    /// </summary>
    public string RankingId { get; set; }

    private ActivityController() { }

    public static ActivityController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new ActivityController();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// 直播工具: loads both activity lists of the studio and hooks the two dropdowns.
    /// </summary>
    public void Init()
    {
        RankingId = "";
        activityListLoad(UseActivityType.Ranking, null);
        activityListLoad(UseActivityType.PK, null);

        VisualElement rootView = UIName.GetRootView();
        rootView.Query<VisualElement>(RANKING_DROPDOWN).First().Query<VisualElement>("DropdownWidgetMask").First().RegisterCallback<ClickEvent>(rankingDropdownClick);
        rootView.Query<VisualElement>(PK_DROPDOWN).First().Query<VisualElement>("DropdownWidgetMask").First().RegisterCallback<ClickEvent>(pkDropdownClick);
    }

    /// <summary>
    /// A unit of that type was loaded on the canvas: its activity list is loaded again (activities
    /// may have been added meanwhile) and the dropdown shows the unit's activity.
    /// </summary>
    public void refreshActivityList(UseActivityType type, string activityId)
    {
        activityListLoad(type, () =>
        {
            List<ActivityData> list = type == UseActivityType.PK ? pkList : rankingList;
            ActivityData activity = list.Find(x => x.id == activityId);
            string dropdownName = type == UseActivityType.PK ? PK_DROPDOWN : RANKING_DROPDOWN;
            DropdownController.Instance.dropdownChange(dropdownName, activityId, activity != null ? activity.name : "");
        });
    }

    /// <summary>
    /// A ranking activity picked: the ranking unit being edited shows it from now on.
    /// </summary>
    public void changeDropdown(string value, string text)
    {
        DropdownController.Instance.dropdownChange(RANKING_DROPDOWN, value, text);
        unitActivityChange(RankingId, value);
    }

    /// <summary>
    /// A PK activity picked: the PK unit selected on the canvas shows it from now on.
    /// </summary>
    public void pkChangeDropdown(string value, string text)
    {
        DropdownController.Instance.dropdownChange(PK_DROPDOWN, value, text);
        unitActivityChange(UICanvasManagerInit.Instance.GetCurrentId(), value);
    }

    /// <summary>
    /// Writes the activity into the unit and saves the unit.
    /// </summary>
    private void unitActivityChange(string unitId, string activityId)
    {
        UnitData unit = UnitSrv.getUnit(unitId);
        unit.attr.activity_id = activityId;
        UnitSrv.setUnit(unit, true);
    }

    private void rankingDropdownClick(ClickEvent evt)
    {
        evt.StopPropagation();
        DropdownController.Instance.dataInit(dropdownData(rankingList), "rankingActivity", true);
        DropdownController.Instance.dropdownInit(evt.target as VisualElement, "DropDownWidgetContainer", 0, 0, 0);
    }

    private void pkDropdownClick(ClickEvent evt)
    {
        evt.StopPropagation();
        DropdownController.Instance.dataInit(dropdownData(pkList), "pkActivity", true);
        DropdownController.Instance.dropdownInit(evt.target as VisualElement, "DropDownWidgetContainer", 0, 0, 0);
    }

    private List<DropdownData> dropdownData(List<ActivityData> list)
    {
        List<DropdownData> dataList = new List<DropdownData>();
        foreach (ActivityData item in list)
        {
            dataList.Add(new DropdownData() { title = item.name, tooltip = item.id });
        }
        return dataList;
    }

    /// <summary>
    /// Loads one activity list ("ranking" or "pk"), then calls loaded.
    /// </summary>
    private void activityListLoad(UseActivityType type, Action loaded)
    {
        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/activityList?studio_id=" + PlayerPrefs.GetString("studio_id")
                + "&type=" + (type == UseActivityType.PK ? "pk" : "ranking"),
            Method = "GET",
            Timeout = 10,
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            }
        };
        RestClient.Request(req).Then(response =>
        {
            CommonUtil.LogInfo("activityList: " + response.Text);
            ResultData<ActivityData[]> result = JsonUtility.FromJson<ResultData<ActivityData[]>>(response.Text);
            if (result.code != 0)
            {
                CommonUtil.LogError("activityList error: " + result.message);
                return;
            }
            if (type == UseActivityType.PK)
            {
                pkList = new List<ActivityData>(result.data);
            }
            else
            {
                rankingList = new List<ActivityData>(result.data);
            }
            if (loaded != null)
            {
                loaded();
            }
        }).Catch(err =>
        {
            CommonUtil.LogError("activityList err: " + err.Message);
        });
    }
}
