using UnityEngine.UIElements;

/// <summary>
/// The live confirmation before the room is built: type "1" creates a new live and shows the
/// server's tips, type "2" starts the live. Create closes the view and runs createCallback.
/// </summary>
public class Dialog_LivingSetting : Dialog_Base
{
    public const string VIEW = "UI/Uxml2/Widgets/Room/LivingSetting";

    private LivingSettingInfo info;

    public override bool Load()
    {
        if (!base.Load()) { return false; }

        //取消
        SelfView.Q<Label>("LivingSettingCancel").RegisterCallback<ClickEvent>(cancelClick);
        //创建
        SelfView.Q<Label>("LivingSettingCreate").RegisterCallback<ClickEvent>(createClick);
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
