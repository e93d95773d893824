/*
 * Load wires the save and cancel labels once, and each Show fills the title field and the chosen
 * action from the SceneSettingInfo passed in, then rebuilds the action rows unless the studio is a
 * video studio. A click on a row only moves actionId and the active class. saveClick posts the
 * title and actionId, and writes them into the scene only on code 0, so a failed or cancelled save
 * leaves the scene as it was.
 */
using System.Collections.Generic;
using Proyecto26;
using RSG;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Settings of a live scene: its title and the presenter's action for it ("0" is the generic
/// action). Saving stores both on the server, then refills the scene's row in the list.
/// </summary>
public class Dialog_SceneSetting : Dialog_Base
{
    public const string VIEW = "UI/Uxml2/Widgets/Room/SceneSetting";

    private SceneSettingInfo info;
    /// <summary>
    /// Holds the chosen action id across Show, row clicks and saveClick, and is reset from the
    /// scene on every Show.
    /// </summary>
    private string actionId;

    public override bool Load()
    {
        if (!base.Load()) { return false; }

        //取消
        SelfView.Q<Label>("SceneSettingCancel").RegisterCallback<ClickEvent>(cancelClick);
        //保存
        SelfView.Q<Label>("SceneSettingSave").RegisterCallback<ClickEvent>(saveClick);
        return true;
    }

    public override void Show(object param)
    {
        base.Show(param);
        info = (SceneSettingInfo)param;
        SelfView.Q<TextField>("SceneSettingTitleIpt").value = info.data.title;
        // An empty or null id on the scene becomes "0", so the generic row starts active.
        actionId = string.IsNullOrEmpty(info.data.figure_action_id) ? "0" : info.data.figure_action_id;

        // Video studios show no scene action, as the scene row does not either.
        VisualElement actionWrap = SelfView.Q<VisualElement>("SceneSettingActionWrap");
        // With no RoomInfo the comparison is false and the action list is shown.
        if (RoomController.Instance.RoomInfo?.studio_type == 1)
        {
            actionWrap.style.display = DisplayStyle.None;
            // actionId stays set, so saving still sends the scene's own action id or "0".
            return;
        }
        actionWrap.style.display = DisplayStyle.Flex;
        actionListGen();
    }

    /// <summary>
    /// One row per action: the generic action first, then the actions of the scene's presenter.
    /// </summary>
    private void actionListGen()
    {
        VisualElement actionList = SelfView.Q<VisualElement>("SceneSettingActionList");
        // The list is cleared first so that a second Show does not add the rows again.
        actionList.Clear();
        List<FigureSceneAction> actions = new List<FigureSceneAction>();
        actions.Add(new FigureSceneAction { id = "0", name = "通用动作" });
        // With no presenter id, only the generic row is offered.
        if (SceneListController.Instance.AihumanId != "")
        {
            // AihumanDic is keyed by the presenter's material id, not by its unit id.
            string matId = UnitSrv.getUnit(SceneListController.Instance.AihumanId).attr.mat_id;
            AihumanData aihuman = UnitSrv.getAihuman(matId);
            if (aihuman != null && aihuman.scene_actions != null)
            {
                // A presenter with no data or no scene actions also leaves only the generic row.
                actions.AddRange(aihuman.scene_actions);
            }
        }
        foreach (FigureSceneAction action in actions)
        {
            Label row = new Label();
            row.name = "SceneSettingActionRow";
            row.text = UILocalization.GetLocalText(action.name);
            // The row's tooltip is the only link back to its action id, and actionClick reads it
            // from there.
            row.tooltip = action.id;
            row.AddToClassList("cursor-click");
            // If actionId matches no listed action, no row starts active, but that id is still
            // what save sends.
            row.EnableInClassList("active", action.id == actionId);
            row.RegisterCallback<ClickEvent>(actionClick);
            actionList.Add(row);
        }
    }

    private void actionClick(ClickEvent evt)
    {
        evt.StopPropagation();
        // currentTarget is the row the callback is registered on, even when a child of the row was
        // clicked.
        VisualElement target = evt.currentTarget as VisualElement;
        actionId = target.tooltip;
        foreach (VisualElement row in SelfView.Q<VisualElement>("SceneSettingActionList").Children())
        {
            row.EnableInClassList("active", row == target);
        }
    }

    private void cancelClick(ClickEvent evt)
    {
        evt.StopPropagation();
        MBSingleton<UIManager>.Instance.CloseUI(VIEW, true);
    }

    /// <summary>
    /// The scene is changed only after the server took the new values.
    /// </summary>
    private void saveClick(ClickEvent evt)
    {
        evt.StopPropagation();
        // data is the scene object held in info, and it is changed only after the server reports
        // success.
        SceneData data = info.data;
        string title = SelfView.Q<TextField>("SceneSettingTitleIpt").value;
        // Both values are taken now, so row clicks or typing during the request do not change what
        // is written on success.
        string figureActionId = actionId;
        Loading.Show();
        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/updateStudioPage",
            Method = "POST",
            Timeout = 3,
            Headers = new Dictionary<string, string> {
                {"Token", PlayerPrefs.GetString("token")}
            },
            SimpleForm = new Dictionary<string, string>{
                { "studio_id", PlayerPrefs.GetString("studio_id") },
                { "page_id", data.id },
                { "title", title },
                { "figure_action_id", figureActionId },
            }
        };
        IPromise promise = RestClient.Request(req).Then(response =>
        {
            Loading.Close();
            // Code 0 updates the scene and closes the dialog. Code 403 switches to the noMember
            // view and leaves the dialog open. Any other code shows the server's message.
            ResultData<SceneData> resultData = JsonUtility.FromJson<ResultData<SceneData>>(response.Text);
            if (resultData.code == 0)
            {
                data.title = title;
                data.figure_action_id = figureActionId;
                SceneListController.Instance.UpdateSceneView(data);
                MBSingleton<UIManager>.Instance.CloseUI(VIEW, true);
            }
            else if (resultData.code == 403)
            {
                MainContainer.Instance.viewSwitch("noMember");
            }
            else
            {
                Toast.ShowDialog("操作失败", resultData.message);
            }
        });
        // Runs when the request fails, for example after the three-second timeout, and closes
        // Loading just as the success path does.
        promise.Catch(err =>
        {
            Loading.Close();
            Toast.ShowDialog("操作失败", "网络连接失败，请检查网络");
        });
    }
}
