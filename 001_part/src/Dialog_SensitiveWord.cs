using UnityEngine.UIElements;

/// <summary>
/// Shows the words the content audit flagged. Confirm closes the view and goes on through the
/// caller's confirmCallback; cancel only closes it.
/// </summary>
public class Dialog_SensitiveWord : Dialog_Base
{
    public const string VIEW = "UI/Uxml2/Widgets/Room/SensitiveWord";

    private SensitiveWordInfo info;

    public override bool Load()
    {
        if (!base.Load()) { return false; }

        //取消
        SelfView.Q<Label>("SensitiveWordCancel").RegisterCallback<ClickEvent>(cancelClick);
        //确认
        SelfView.Q<Label>("SensitiveWordConfirm").RegisterCallback<ClickEvent>(confirmClick);
        return true;
    }

    public override void Show(object param)
    {
        base.Show(param);
        info = (SensitiveWordInfo)param;
        SelfView.Q<Label>("SensitiveWordText").text = info.senstiveWord;
    }

    private void cancelClick(ClickEvent evt)
    {
        evt.StopPropagation();
        MBSingleton<UIManager>.Instance.CloseUI(VIEW, true);
    }

    private void confirmClick(ClickEvent evt)
    {
        evt.StopPropagation();
        MBSingleton<UIManager>.Instance.CloseUI(VIEW, true);
        info.confirmCallback(evt);
    }
}
