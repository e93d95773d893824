/// <summary>
/// Events sent on the "UIBaseEvent" channel.
/// </summary>
public enum UIBaseEventType
{
    LoadingTextUpdate,
    LoadingBtnSH,
    LiveRightTabChange,
    ChangeVManType,
    SetDefaultParams,
    UpdateListCount,
}
