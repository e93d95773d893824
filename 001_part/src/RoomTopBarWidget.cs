using System.Collections.Generic;
using UnityEngine.UIElements;

/// <summary>
/// The room's top bar: the back button, the studio title, the screen-mode badge, the action buttons of
/// the room (ShowBtn index 0, 1, 2 in setBtnList order) and the live controls (stop, pause as
/// CommonData.RoomBtnType.PauseLive, resume as CommonData.RoomBtnType.RecoveryLive).
/// </summary>
public class RoomTopBarWidget
{
    public VisualElement RootView;

    private Label backBtn;
    private Label titleLabel;
    private Label screenModeLabel;
    private VisualElement btnListEle;
    private VisualElement livingEle;
    private Label stopBtn;
    private Label pauseBtn;
    private Label resumeBtn;
    private List<VisualElement> btnList = new List<VisualElement>();
    private EventCallback<ClickEvent> stopAction;
    private EventCallback<ClickEvent> pauseAction;
    private EventCallback<ClickEvent> resumeAction;

    public RoomTopBarWidget(bool showTitle, string title, bool showScreenMode, int screenMode)
    {
        RootView = new VisualElement();
        RootView.name = "RoomTopBar";

        backBtn = new Label(UILocalization.GetLocalText("返回"));
        backBtn.name = "RoomTopBarBack";
        backBtn.RegisterCallback<ClickEvent>(backClick);
        RootView.Add(backBtn);

        titleLabel = new Label();
        titleLabel.name = "RoomTopBarTitle";
        RootView.Add(titleLabel);

        screenModeLabel = new Label();
        screenModeLabel.name = "RoomTopBarScreenMode";
        RootView.Add(screenModeLabel);

        btnListEle = new VisualElement();
        btnListEle.name = "RoomTopBarBtnList";
        RootView.Add(btnListEle);

        livingEle = new VisualElement();
        livingEle.name = "RoomTopBarLiving";
        stopBtn = new Label(UILocalization.GetLocalText("结束直播"));
        stopBtn.name = "RoomTopBarStop";
        livingEle.Add(stopBtn);
        pauseBtn = new Label(UILocalization.GetLocalText("暂停直播"));
        pauseBtn.name = "RoomTopBarPause";
        livingEle.Add(pauseBtn);
        resumeBtn = new Label(UILocalization.GetLocalText("恢复直播"));
        resumeBtn.name = "RoomTopBarResume";
        livingEle.Add(resumeBtn);
        livingEle.style.display = DisplayStyle.None;
        RootView.Add(livingEle);

        setTitle(showTitle, title);
        setScreenMode(showScreenMode, screenMode);
    }

    public void setTitle(bool show, string title)
    {
        titleLabel.text = title;
        titleLabel.style.display = show ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Screen mode 1 is landscape (横屏), any other value portrait (竖屏).
    /// </summary>
    public void setScreenMode(bool show, int screenMode)
    {
        screenModeLabel.text = UILocalization.GetLocalText(screenMode == 1 ? "横屏" : "竖屏");
        screenModeLabel.style.display = show ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// While living, the bar shows the live controls (stop, pause, resume) with the given handlers.
    /// Each call drops the handlers of the previous one, so the video live and the realtime live
    /// bring their own pause and resume.
    /// </summary>
    public void SwitchLiving(bool living, EventCallback<ClickEvent> stop = null, EventCallback<ClickEvent> pause = null, EventCallback<ClickEvent> resume = null)
    {
        unregisterLiving();
        if (living)
        {
            stopAction = stop;
            pauseAction = pause;
            resumeAction = resume;
            if (stopAction != null)
            {
                stopBtn.RegisterCallback<ClickEvent>(stopAction);
            }
            if (pauseAction != null)
            {
                pauseBtn.RegisterCallback<ClickEvent>(pauseAction);
            }
            if (resumeAction != null)
            {
                resumeBtn.RegisterCallback<ClickEvent>(resumeAction);
            }
            // A live starts unpaused: pause is offered, resume is not.
            pauseBtn.style.display = DisplayStyle.Flex;
            resumeBtn.style.display = DisplayStyle.None;
            livingEle.style.display = DisplayStyle.Flex;
        }
        else
        {
            livingEle.style.display = DisplayStyle.None;
        }
    }

    /// <summary>
    /// A list replaces the buttons shown before; without one, only the list's visibility changes.
    /// </summary>
    public void setBtnList(bool show, IconButton[] btns = null)
    {
        if (btns != null)
        {
            btnListEle.Clear();
            btnList.Clear();
            foreach (IconButton btn in btns)
            {
                IconButtonWidget widget = new IconButtonWidget(btn);
                btnListEle.Add(widget.RootView);
                btnList.Add(widget.RootView);
            }
        }
        btnListEle.style.display = show ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Index 0, 1, 2 are the buttons of setBtnList (a video studio has no button 2, so that index
    /// changes nothing there); CommonData.RoomBtnType.PauseLive and RecoveryLive are the pause and
    /// resume controls of a live.
    /// </summary>
    public void ShowBtn(int index, bool show)
    {
        DisplayStyle display = show ? DisplayStyle.Flex : DisplayStyle.None;
        if (index == CommonData.RoomBtnType.PauseLive)
        {
            pauseBtn.style.display = display;
        }
        else if (index == CommonData.RoomBtnType.RecoveryLive)
        {
            resumeBtn.style.display = display;
        }
        else if (index < btnList.Count)
        {
            btnList[index].style.display = display;
        }
    }

    public void ToggleBackBtn(bool show)
    {
        backBtn.style.display = show ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Shows or hides every action button; ShowBtn shows single ones again.
    /// </summary>
    public void ShowAllBtn(bool show)
    {
        foreach (VisualElement btn in btnList)
        {
            btn.style.display = show ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }

    /// <summary>
    /// The bar leaves its container and drops its buttons and live handlers. The room keeps the
    /// widget: its next Init adds RootView again and sets a new button list.
    /// </summary>
    public void Dispose()
    {
        unregisterLiving();
        livingEle.style.display = DisplayStyle.None;
        btnListEle.Clear();
        btnList.Clear();
        RootView.RemoveFromHierarchy();
    }

    private void backClick(ClickEvent evt)
    {
        MainContainer.Instance.viewSwitch(MainContainer.Instance.backPage);
    }

    private void unregisterLiving()
    {
        if (stopAction != null)
        {
            stopBtn.UnregisterCallback<ClickEvent>(stopAction);
        }
        if (pauseAction != null)
        {
            pauseBtn.UnregisterCallback<ClickEvent>(pauseAction);
        }
        if (resumeAction != null)
        {
            resumeBtn.UnregisterCallback<ClickEvent>(resumeAction);
        }
        stopAction = null;
        pauseAction = null;
        resumeAction = null;
    }
}
