using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// The live confirmation before the room is built: type "1" creates a new live and shows the
/// server's tips, type "2" starts the live and offers its loop mode (the studio's random_type: "1"
/// the first scene plays once, "2" the scenes loop in order, "3" in a new random order each round),
/// which the room saves on start. Create closes the view and runs createCallback.
/// </summary>
public class Dialog_LivingSetting : Dialog_Base
{
    public const string VIEW = "UI/Uxml2/Widgets/Room/LivingSetting";

    private static readonly List<DropdownData> loopModes = new List<DropdownData>
    {
        new DropdownData { title = "首场景只播一次", tooltip = "1" },
        new DropdownData { title = "顺序循环", tooltip = "2" },
        new DropdownData { title = "随机循环", tooltip = "3" }
    };

    private LivingSettingInfo info;

    public override bool Load()
    {
        if (!base.Load()) { return false; }

        //取消
        SelfView.Q<Label>("LivingSettingCancel").RegisterCallback<ClickEvent>(cancelClick);
        //创建
        SelfView.Q<Label>("LivingSettingCreate").RegisterCallback<ClickEvent>(createClick);
        //循环方式
        SelfView.Q<VisualElement>("LiveCpLDropdownWrap").Q<VisualElement>("DropdownWidgetMask").RegisterCallback<ClickEvent>(loopModeClick);
        return true;
    }

    public override void Show(object param)
    {
        base.Show(param);
        info = (LivingSettingInfo)param;
        SelfView.Q<Label>("LivingSettingTitle").text = info.type == "1" ? UILocalization.GetLocalText("创建直播") : UILocalization.GetLocalText("开始直播");
        // Starting a live passes no tips, so the tips line is hidden then.
        Label tips = SelfView.Q<Label>("LivingSettingTips");
        if (string.IsNullOrEmpty(info.tipsText))
        {
            tips.style.display = DisplayStyle.None;
        }
        else
        {
            tips.text = info.tipsText;
            tips.style.display = DisplayStyle.Flex;
        }
        // The loop mode offered is the studio's, as the room last read or saved it; a choice left
        // unsaved by a cancel is dropped.
        VisualElement loopMode = SelfView.Q<VisualElement>("LiveCpLDropdownWrap");
        loopMode.style.display = info.type == "2" ? DisplayStyle.Flex : DisplayStyle.None;
        DropdownData current = loopModes.Find(mode => mode.tooltip == PlayerPrefs.GetString("studio_live_randomtype"));
        if (current != null)
        {
            RoomController.Instance.changeLiveLoopDropdown(current.tooltip, current.title);
        }
    }

    private void loopModeClick(ClickEvent evt)
    {
        evt.StopPropagation();
        DropdownController.Instance.dataInit(loopModes, "liveLoop", false);
        DropdownController.Instance.dropdownInit(evt.target as VisualElement, "DropDownWidgetContainer", 0, 0, 0);
    }

    private void cancelClick(ClickEvent evt)
    {
        evt.StopPropagation();
        MBSingleton<UIManager>.Instance.CloseUI(VIEW, true);
    }

    private void createClick(ClickEvent evt)
    {
        evt.StopPropagation();
        MBSingleton<UIManager>.Instance.CloseUI(VIEW, true);
        info.createCallback(evt);
    }
}
