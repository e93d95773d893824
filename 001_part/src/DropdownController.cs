/*
 * Builds and drives one shared dropdown menu in a UI Toolkit tree. Init stores the root and hooks
 * wheel scrolling on the named ScrollView. dataInit fills the menu with one option per
 * DropdownData from a resource template. dropdownInit toggles a menu element and places it under
 * the button that opened it. A click on an option's label is routed by the type from the last
 * dataInit call, passing the label's tooltip as the value and its text as the title, and Init must
 * run first since every method queries from rootView.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class DropdownController
{
    /// <summary>
    /// Lazily created single instance; the getter locks obj so concurrent first calls create only
    /// one.
    /// </summary>
    private static DropdownController instance = null;
    private DropdownController() {
    }
    public static DropdownController Instance {
        get {
            lock (obj) {
                if (instance == null) {
                    instance = new DropdownController();
                }
                return instance;
            }
        }
    }
     private static readonly object obj = new object();
    private VisualElement rootView;
    /// <summary>
    /// The menu container is found by this name on every use rather than being cached.
    /// </summary>
    private string widgetName = "DropDownWidgetContainer";
    private List<DropdownData> dropdownList = new List<DropdownData>();
    /// <summary>
    /// Set by dataInit and read on click to choose the receiving controller; an unmatched value
    /// still hides the menu but calls nothing.
    /// </summary>
    private string dropdownType = "";

    public void Init(VisualElement root) {
        this.rootView = root;

        var widget = rootView.Query<ScrollView>(widgetName).First();
        // Unregistering first keeps repeated Init calls from stacking the same wheel handler; the
        // widget name is passed as the handler's argument.
        widget.UnregisterCallback<WheelEvent, String>(MainContainer.Instance.scrollViewWheelEvent);
        widget.RegisterCallback<WheelEvent, String>(MainContainer.Instance.scrollViewWheelEvent, widgetName);
    }

    /// <summary>
    /// type selects the click route (default "lang"); showVertical sets the vertical scroller to
    /// Auto, otherwise it stays hidden.
    /// </summary>
    public void dataInit(List<DropdownData> dropdownList, string type = "lang", bool showVertical = false) {
        dropdownType = type;

        if (showVertical) {
            rootView.Query<ScrollView>(widgetName).First().verticalScrollerVisibility = ScrollerVisibility.Auto;
        } else {
            rootView.Query<ScrollView>(widgetName).First().verticalScrollerVisibility = ScrollerVisibility.Hidden;
        }

        var widget = rootView.Query<VisualElement>(widgetName).First();
        VisualTreeAsset optionTemplate = Resources.Load<VisualTreeAsset>("UI/Widget/Dropdown");

        // Clearing first makes each call replace the options instead of appending; an empty list
        // leaves the menu empty.
        widget.contentContainer.Clear();
        var insertIndex = 0;
        foreach (var item in dropdownList) {
            TemplateContainer option = optionTemplate.Instantiate();
            setData(option, item);
            widget.contentContainer.Insert(insertIndex ++, option);
        }
    }

    public void setData(VisualElement rootView, DropdownData data) {
        var widgetTitle = rootView.Query<Label>("DropdownOptionText").First();
        // The title is localized for display, while the tooltip carries the raw value that the
        // click handler forwards.
        widgetTitle.text = UILocalization.GetLocalText(data.title);
        widgetTitle.tooltip = data.tooltip;

        var widgetCLickView = rootView.Query<VisualElement>("DropdownOption").First();
        widgetCLickView.RegisterCallback<ClickEvent, DropdownData>(optionClickHandle, data);
    }

    public void optionClickHandle (ClickEvent evt, DropdownData data) {
        evt.StopPropagation();

        Label selectLabel = evt.target as Label;

        // Clicks whose target is not a Label, such as padding around the text, return early and
        // leave the menu open.
        if (selectLabel == null) {
            return;
        }

        Debug.Log($"====== dropdownType: {dropdownType} ======");
        Debug.Log(selectLabel.tooltip);

        if (dropdownType == "lang") {
            RoomController.Instance.changeLanuage(selectLabel.tooltip, selectLabel.text);
        }
        else if (dropdownType == "widgetTextFontSize") {
            UnitController.Instance.changeFontSize(selectLabel.tooltip, selectLabel.text);
        }
        else if (dropdownType == "widgetTextFont") {
            UnitController.Instance.changeFont(selectLabel.tooltip, selectLabel.text);
        }
        else if (dropdownType == "liveChannel") {
            CommentListController.Instance.changeLiveChannel(selectLabel.tooltip, selectLabel.text);
        }
        else if (dropdownType == "scriptDropdown") {
            RoomController.Instance.changeScriptDropdown(selectLabel.tooltip, selectLabel.text);
        }
        else if (dropdownType == "liveLoop") {
            RoomController.Instance.changeLiveLoopDropdown(selectLabel.tooltip, selectLabel.text);
        }
        else if (dropdownType == "rankingActivity") {
            ActivityController.Instance.changeDropdown(selectLabel.tooltip, selectLabel.text);
        }
        else if (dropdownType == "pkActivity") {
            ActivityController.Instance.pkChangeDropdown(selectLabel.tooltip, selectLabel.text);
        }

        var widget = rootView.Query<VisualElement>(widgetName).First();
        widget.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// Writes a chosen option back onto its button: the "DropdownWidgetTitle" label inside eleName
    /// gets the localized title, and its tooltip holds the value.
    /// </summary>
    public void dropdownChange(string eleName, string tooltip, string title) {
        Debug.LogFormat("eleName: {0} - tooltip: {1} - title: {2}", eleName, tooltip, title);
        VisualElement targetEle = rootView.Query<VisualElement>(eleName).First();
        var dropdownText = targetEle.Query<Label>("DropdownWidgetTitle").First();
        dropdownText.text = UILocalization.GetLocalText(title);
        dropdownText.tooltip = tooltip;
    }

    /**
    * dropdown展开菜单的方法
    */
    private void OnDropdownMouseEnter(MouseEnterEvent evt, VisualElement dropdownEle) {
        dropdownEle.style.display = DisplayStyle.Flex;
    }

    /**
    * dropdown隐藏菜单的方法
    */
    private void  OnDropdownMouseLeave(MouseLeaveEvent evt, VisualElement dropdownEle) {
        dropdownEle.style.display = DisplayStyle.None;
    }

    private void OnDropdownButtonMouseLeave(MouseLeaveEvent evt, VisualElement dropdownEle) {
        dropdownEle.style.display = DisplayStyle.None;
    }
    
    /**
    * 这个方法执行之后，dropdown展开菜单就会跟随按钮的位置做适配
    */
    public void dropdownInit(VisualElement curTarget, string eleName, int paddingBorder = 0, int realWidth = 0, int top = 0) {
        VisualElement dropdownEle = rootView.Query<VisualElement>(eleName).First();
        // Toggle: a hidden menu is shown and a shown one hidden, so a second call for the same
        // button closes it.
        if (dropdownEle.resolvedStyle.display.ToString().ToLower() == "none") {
            dropdownEle.style.display = DisplayStyle.Flex;
        }
        else {
            dropdownEle.style.display = DisplayStyle.None;
        }

        Rect rect = curTarget.worldBound;
        //用style.top是因为style是内联样式，如果用css定义样式的话只有反射能获取到style数值，不好操作
        dropdownEle.style.top = rect.y + rect.height - top;
        dropdownEle.style.left = rect.x - paddingBorder;
        // A realWidth of 0 or less means the menu matches the button's width.
        dropdownEle.style.width = realWidth > 0? realWidth : rect.width;
        
        // Each pair unregisters before registering, so repeated calls leave one handler per event;
        // leaving the menu or the button sets it hidden, entering the menu sets it shown.
        dropdownEle.UnregisterCallback<MouseLeaveEvent, VisualElement>(OnDropdownMouseLeave);
        dropdownEle.RegisterCallback<MouseLeaveEvent, VisualElement>(OnDropdownMouseLeave, dropdownEle);

        dropdownEle.UnregisterCallback<MouseEnterEvent, VisualElement>(OnDropdownMouseEnter);
        dropdownEle.RegisterCallback<MouseEnterEvent, VisualElement>(OnDropdownMouseEnter, dropdownEle);

        curTarget.UnregisterCallback<MouseLeaveEvent, VisualElement>(OnDropdownButtonMouseLeave);
        curTarget.RegisterCallback<MouseLeaveEvent, VisualElement>(OnDropdownButtonMouseLeave, dropdownEle);
    }

    public void hide() {
        var widget = rootView.Query<VisualElement>(widgetName).First();
        widget.style.display = DisplayStyle.None;
    }
}
