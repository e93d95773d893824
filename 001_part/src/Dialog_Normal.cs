/*
 * Static Show localizes the four texts, packs them with the two click callbacks into a DialogInfo
 * and asks the UI manager to open the Dialog layout under Root_Dialogs in group 2. The instance
 * Show(object) expects that DialogInfo as its parameter. It fills the labels, hides parts with no
 * text, and swaps the click handlers. lastInfo keeps the previous callbacks so they can be removed
 * before the new ones are added. Close, whether called directly or from the close button, shuts
 * group 2.
 */
using UnityEngine.UIElements;

/// <summary>
/// Holds texts that are already localized; a null cancel or ok text hides that label in the
/// instance Show.
/// </summary>
public class DialogInfo
{
    public string title;
    public string content;
    public string ok;
    public string cancel;
    /// <summary>
    /// Tested as a bit flag, so any value that includes the WithClose bit shows the close element.
    /// </summary>
    public DialogType type;
    public EventCallback<ClickEvent> callBack_OK;
    public EventCallback<ClickEvent> callBack_Cancel;
}

public class Dialog_Normal : Dialog_Base
{
    public static void Show(string title,
        string content,
        string cancel,
        string ok,
        EventCallback<ClickEvent> cancelCb,
        EventCallback<ClickEvent> okCb,
        DialogType type = DialogType.WithClose)
    {
        CommonUtil.LogInfo("UIManager =>Dialog_Normal Show,title:" + title + ",content:" + content);
        DialogInfo info = new DialogInfo();
        info.title = UILocalization.GetLocalText(title);
        info.content = UILocalization.GetLocalText(content);
        info.cancel = UILocalization.GetLocalText(cancel);
        info.ok = UILocalization.GetLocalText(ok);
        info.type = type;
        info.callBack_Cancel = cancelCb;
        info.callBack_OK = okCb;
        // Group 2 is the same group number that Close shuts, so the dialog is closed as a group
        // rather than by path.
        MBSingleton<UIManager>.Instance.ShowUI("UI/Uxml/Dialog", UIName.GetAttchView("Root_Dialogs"),
            2, info, true, true);
    }

    public static void Close()
    {
        MBSingleton<UIManager>.Instance.CloseUIGroup(2, true);
    }

    /// <summary>
    /// Starts with null callbacks, so the first Show unregisters nothing.
    /// </summary>
    DialogInfo lastInfo = new DialogInfo();

    override public void Show(object param)
    {
        base.Show(param);
        // param must be a DialogInfo, because the cast gives null for any other type.
        DialogInfo info = param as DialogInfo;
        Label title = SelfView.Q<Label>("WMTitle");
        Label content = SelfView.Q<Label>("WMContent");
        Label cancel = SelfView.Q<Label>("WMCancel");
        Label ok = SelfView.Q<Label>("WMOK");
        ok.Focus();
        VisualElement close = SelfView.Q<VisualElement>("WMClose");
        title.text = info.title;
        if (string.IsNullOrEmpty(info.content))
        {
            content.style.display = DisplayStyle.None;
        }
        else
        {
            content.text = info.content;
            content.style.display = DisplayStyle.Flex;
        }

        // Old handlers are removed before new ones are added; otherwise a reused view would also
        // fire callbacks from earlier dialogs.
        if (lastInfo.callBack_Cancel != null)
        {
            cancel.UnregisterCallback(lastInfo.callBack_Cancel);
        }

        if (lastInfo.callBack_OK != null)
        {
            ok.UnregisterCallback(lastInfo.callBack_OK);
        }

        // Visibility follows the text, not the callback: a label with text shows and gets the new
        // handler.
        if (info.cancel != null)
        {
            cancel.text = info.cancel;
            cancel.style.display = DisplayStyle.Flex;
            cancel.RegisterCallback(info.callBack_Cancel);
        }
        else
        {
            cancel.style.display = DisplayStyle.None;
        }

        if (info.ok != null)
        {
            ok.text = info.ok;
            ok.style.display = DisplayStyle.Flex;
            ok.RegisterCallback(info.callBack_OK);
        }
        else
        {
            ok.style.display = DisplayStyle.None;
        }

        if ((info.type & DialogType.WithClose) > 0)
        {
            close.style.display = DisplayStyle.Flex;
            // The same handler on each Show, so it is registered once.
            close.RegisterCallback<ClickEvent>(closeClick);
        }
        else
        {
            close.style.display = DisplayStyle.None;
        }


        // Saved so the next Show can unregister these exact callbacks.
        lastInfo = info;
    }

    private void closeClick(ClickEvent evt)
    {
        // Keeps the click from reaching parent elements before the whole dialog group is closed.
        evt.StopPropagation();
        Close();
    }
}
