/*
 * Wires the right-hand widget panel of a UI Toolkit view to the shared UnitController singleton
 * and resolves font names for text widgets. Callers get the one instance through Instance, then
 * call Init once with the root VisualElement. Init looks up named elements in that tree and
 * attaches click, hover, focus-out and dropdown callbacks that route user actions to handler
 * methods on this partial class. loadFont and replaceMissingFont apply the same whitelist from
 * innerFontDict, so any name outside it falls back to DEF_FONT_TEXT.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

using System.Linq;

//右侧小组件scene交互
public partial class UnitController
{
    int preRankingCnt = 0;
    int curRankingCnt = 0;

    VisualElement rootView;
    /// <summary>
    /// Set at the start of Init and never cleared here, so IsInit reports whether Init has been
    /// entered at least once.
    /// </summary>
    bool isInit;
    public bool IsInit => isInit;
    List<UnitData> localVideoInfoList = new List<UnitData>();
    /// <summary>
    /// The setter swaps the list reference, so a later Init call clears whichever list is current
    /// at that moment.
    /// </summary>
    public List<UnitData> LocalVideoInfoList
    {
        get { return localVideoInfoList; }
        set { localVideoInfoList = value; }
    }
    Dictionary<string, Texture2D> unitCoverTexture = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Starts as "normal", the same argument Init binds to the video-mode button.
    /// </summary>
    string videoType = "normal";
    int curRankingI;
    UnitData curRankingData = new UnitData();

    const string DEF_FONT_SUBTITLE = "阿里汉仪黑体";
    const string DEF_FONT_TEXT = "阿里汉仪黑体";

    /// <summary>
    /// Keys double as the whitelist of bundled fonts and as localization keys for dropdown titles,
    /// while values become tooltips. Every key equals its value, so either side also names the font
    /// asset under Resources/Font.
    /// </summary>
    Dictionary<string, string> innerFontDict = new Dictionary<string, string>()
    {
        { "优设标题黑", "优设标题黑" },
        { "阿里汉仪黑体", "阿里汉仪黑体" },
        { "鸿蒙黑体", "鸿蒙黑体" },
        { "演示斜黑体", "演示斜黑体" },
        { "锐字真言体", "锐字真言体" },
        { "粗书体", "粗书体" },
        { "方正仿宋", "方正仿宋" },
        { "方正楷体", "方正楷体" },
        { "演示夏行楷", "演示夏行楷" },
        { "三极行楷", "三极行楷" },
        { "手写体", "手写体" },
        { "鸿雷行书", "鸿雷行书" },
        { "佛系体", "佛系体" },
        { "龙珠体", "龙珠体" },
        { "斗鱼追光体", "斗鱼追光体" },
        { "小白体", "小白体" },
        { "优设标题圆", "优设标题圆" },
        { "江城律动圆", "江城律动圆" },
        { "萌动体", "萌动体" }
    };

    #region 创建单例
    UnitController()
    {

    }
    private static UnitController instance;
    private static readonly object obj = new object();
    /// <summary>
    /// Every read takes the lock, including reads after the instance exists, so the first caller
    /// creates it and all later callers get that same object.
    /// </summary>
    public static UnitController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new UnitController();
                }
                return instance;
            }
        }
    }
    #endregion

    /// <summary>
    /// Returns the font asset at Resources/Font/&lt;name&gt; for whitelisted names and otherwise
    /// the DEF_FONT_TEXT asset. For example, a name that is not a key of innerFontDict loads
    /// "Font/" + DEF_FONT_TEXT instead of attempting that name.
    /// </summary>
    public Font loadFont(string fontName, int fontSize)
    {
        if (!innerFontDict.Keys.Contains(fontName))
        {
            return Resources.Load<Font>("Font/" + DEF_FONT_TEXT);
        }
        return Resources.Load<Font>("Font/" + fontName);
    }

    /// <summary>
    /// Applies the same whitelist check as loadFont but returns the name rather than the asset, so
    /// a stored font name can be normalised before it is shown or saved.
    /// </summary>
    public string replaceMissingFont(string fontName)
    {
        if (!innerFontDict.Keys.Contains(fontName))
        {
            return DEF_FONT_TEXT;
        }
        return fontName;
    }

    /// <summary>
    /// Every element looked up by name must exist under mainView, because First() yields null when
    /// nothing matches and the registration call on it would then throw.
    /// </summary>
    public void Init(VisualElement mainView)
    {
        isInit = true;
        rootView = mainView;

        rootView.Query<VisualElement>("BroadcastDWMRWLRow").First().RegisterCallback<ClickEvent>(widgetTextAddHandler);

        rootView.Query<VisualElement>("WidgetTextCVal").First().RegisterCallback<ClickEvent>(widgetTextColorClick);
        rootView.Query<VisualElement>("WidgetTextCBgVal").First().RegisterCallback<ClickEvent>(widgetTextBgColorClick);
        rootView.Query<VisualElement>("WidgetTextBgColorClear").First().RegisterCallback<ClickEvent>(widgetTextBgColorClear);

        var WidgetTextStyleMain = rootView.Query<VisualElement>("WidgetTextStyleMain").First();
        WidgetTextStyleMain.RegisterCallback<ClickEvent>(widgetTextStyleClickHandle);
        // Hover callbacks are registered in the TrickleDown phase, so the container's handler also
        // runs for enter and leave events aimed at its child elements.
        WidgetTextStyleMain.RegisterCallback<MouseEnterEvent>(widgetTextStyleMouseEnterHandle, TrickleDown.TrickleDown);
        WidgetTextStyleMain.RegisterCallback<MouseLeaveEvent>(widgetTextStyleMouseLeaveHandle, TrickleDown.TrickleDown);

        var WidgetTextAlignMain = rootView.Query<VisualElement>("WidgetTextAlignMain").First();
        WidgetTextAlignMain.RegisterCallback<ClickEvent>(widgetTextAlignClickHandle);
        WidgetTextAlignMain.RegisterCallback<MouseEnterEvent>(widgetTextAlignMouseEnterHandle, TrickleDown.TrickleDown);
        WidgetTextAlignMain.RegisterCallback<MouseLeaveEvent>(widgetTextAlignMouseLeaveHandle, TrickleDown.TrickleDown);

        var WidgetTextLayerLevelMain = rootView.Query<VisualElement>("WidgetTextLayerLevelMain").First();
        WidgetTextLayerLevelMain.RegisterCallback<ClickEvent>(widgetTextLayerLevelClickHandle);
        WidgetTextLayerLevelMain.RegisterCallback<MouseEnterEvent>(widgetTextLayerLevelMouseEnterHandle, TrickleDown.TrickleDown);
        WidgetTextLayerLevelMain.RegisterCallback<MouseLeaveEvent>(widgetTextLayerLevelMouseLeaveHandle, TrickleDown.TrickleDown);

        rootView.Query<VisualElement>("BroadcastDWMRWLImg").First().RegisterCallback<ClickEvent>(widgetImgClickHandle);
        rootView.Query<VisualElement>("BroadcastDWMRWLQAPK").First().RegisterCallback<ClickEvent>(widgetQAPKClickHandle);
        rootView.Query<VisualElement>("QaQuestion").First().RegisterCallback<ClickEvent>(widgetQAPKQuestionClick);

        var WidgetImgLayerLevelMain = rootView.Query<VisualElement>("BroadcastDWMRILMain").First();
        WidgetImgLayerLevelMain.RegisterCallback<ClickEvent>(widgetImgLayerLevelClickHandle);
        WidgetImgLayerLevelMain.RegisterCallback<MouseEnterEvent>(widgetImgLayerLevelMouseEnterHandle, TrickleDown.TrickleDown);
        WidgetImgLayerLevelMain.RegisterCallback<MouseLeaveEvent>(widgetImgLayerLevelMouseLeaveHandle, TrickleDown.TrickleDown);

        // The two-type-argument overload passes the fixed string "normal" to widgetVideoMode on
        // every click.
        rootView.Query<VisualElement>("BroadcastDWMRWLVideo").First().RegisterCallback<ClickEvent, string>(widgetVideoMode, "normal");

        var WidgetVideoLayerLevelMain = rootView.Query<VisualElement>("WidgetVideoLayerLevelMain").First();
        WidgetVideoLayerLevelMain.RegisterCallback<ClickEvent>(widgetVideoLayerLevelClickHandle);
        WidgetVideoLayerLevelMain.RegisterCallback<MouseEnterEvent>(widgetVideoLayerLevelMouseEnterHandle, TrickleDown.TrickleDown);
        WidgetVideoLayerLevelMain.RegisterCallback<MouseLeaveEvent>(widgetVideoLayerLevelMouseLeaveHandle, TrickleDown.TrickleDown);

        var WidgetQapkLayerLevelMain = rootView.Query<VisualElement>("BroadcastQAPLLevelMain").First();
        WidgetQapkLayerLevelMain.RegisterCallback<ClickEvent>(widgetQAPKLayerLevelClickHandle);
        WidgetQapkLayerLevelMain.RegisterCallback<MouseEnterEvent>(widgetQAPKLayerLevelMouseEnterHandle, TrickleDown.TrickleDown);
        WidgetQapkLayerLevelMain.RegisterCallback<MouseLeaveEvent>(widgetQAPKLayerLevelMouseLeaveHandle, TrickleDown.TrickleDown);

        rootView.Query<VisualElement>("VideoVolumnUp").First().RegisterCallback<ClickEvent>(videoVolumnUp);
        rootView.Query<VisualElement>("VideoVolumnDown").First().RegisterCallback<ClickEvent>(videoVolumnDown);
        rootView.Query<VisualElement>("LiveVideoMute").First().RegisterCallback<ClickEvent>(videVolumnMute);

        rootView.Query<VisualElement>("BroadcastDWMRWLCaption").First().RegisterCallback<ClickEvent>(widgetCaptionTextAddHandler);

        rootView.Query<VisualElement>("RankingWrap").First().RegisterCallback<ClickEvent>(widgetRankingAdd);
        // The same icon name exists in two edit panels, so each lookup is scoped to its parent
        // first, and both icons share one click handler.
        rootView.Query<VisualElement>("BroadcastDWMRQAPKEdit").First().Query<VisualElement>("RankingAWIcon")
            .First().RegisterCallback<ClickEvent>(rankingActivityAddClick);
        rootView.Query<VisualElement>("RankingEditWrap").First().Query<VisualElement>("RankingAWIcon")
            .First().RegisterCallback<ClickEvent>(rankingActivityAddClick);
        rootView.Query<VisualElement>("PkAAWMClose")
            .First().RegisterCallback<ClickEvent>(rankingActivityCloseClick);
        rootView.Query<VisualElement>("PkAAWMBtn")
            .First().RegisterCallback<ClickEvent>(rankingActivitySaveClick);

        var WidgetRankingLayerLevelMain = rootView.Query<VisualElement>("WidgetRankingLayerLevelMain").First();
        WidgetRankingLayerLevelMain.RegisterCallback<ClickEvent>(widgetRankingLayerLevelClickHandle);
        WidgetRankingLayerLevelMain.RegisterCallback<MouseEnterEvent>(widgetRankingLayerLevelMouseEnter, TrickleDown.TrickleDown);
        WidgetRankingLayerLevelMain.RegisterCallback<MouseLeaveEvent>(widgetRankingLayerLevelMouseLeave, TrickleDown.TrickleDown);


        var WidgetTextFontSizeDropdownMask = rootView.Query<VisualElement>("WidgetTextFontSizeDropdown").First().Query<VisualElement>("DropdownWidgetMask").First();
        // The dropdown shows size 6 before the user has opened it, which is also the smallest
        // value the list offers.
        var defFontSizeVal = "6";
        var defFontSizeTitle = "6";
        DropdownController.Instance.dropdownChange("WidgetTextFontSizeDropdown", defFontSizeTitle, defFontSizeVal);
        // The size list is rebuilt on every click rather than cached. StopPropagation keeps the
        // click from reaching ancestor elements.
        WidgetTextFontSizeDropdownMask.RegisterCallback<ClickEvent>((evt) =>
        {
            evt.StopPropagation();

            List<DropdownData> dataList = new List<DropdownData>();
            // The loop runs while s < 101, giving sizes 6 through 100 inclusive, which is 95
            // entries.
            for (var s = 6; s < 101; s++)
            {
                dataList.Add(new DropdownData()
                {
                    title = string.Format("{0}", s),
                    tooltip = string.Format("{0}", s)
                });
            }
            // The "widgetTextFontSize" key tells DropdownController which selection the list
            // belongs to, and the list is then anchored to the clicked mask element.
            DropdownController.Instance.dataInit(dataList, "widgetTextFontSize", true);

            var target = evt.target as VisualElement;
            DropdownController.Instance.dropdownInit(target, "DropDownWidgetContainer", 0, 0, 0);

        });

        var WidgetTextFontDropdownMask = rootView.Query<VisualElement>("WidgetTextFontDropdown").First().Query<VisualElement>("DropdownWidgetMask").First();
        var defFont = DEF_FONT_TEXT;
        var defFontTitle = DEF_FONT_TEXT;
        // Like the size dropdown, the font dropdown is preset to the default font before any
        // click.
        DropdownController.Instance.dropdownChange("WidgetTextFontDropdown", defFontTitle, defFont);
        WidgetTextFontDropdownMask.RegisterCallback<ClickEvent>((evt) =>
        {
            evt.StopPropagation();

            List<DropdownData> dataList = new List<DropdownData>();
            // Entries follow the dictionary's enumeration order. The title is the localized key
            // and the tooltip is the raw font name.
            foreach (var font in innerFontDict)
            {
                dataList.Add(new DropdownData()
                {
                    title = UILocalization.GetLocalText(font.Key),
                    tooltip = font.Value
                });
            }
            DropdownController.Instance.dataInit(dataList, "widgetTextFont", true);

            var target = evt.target as VisualElement;
            DropdownController.Instance.dropdownInit(target, "DropDownWidgetContainer", 0, 0, 0);
        });

        //文本属性框，点其他地方取消聚焦
        rootView.Query<VisualElement>("BroadcastDWMRTextEdit").First().Query<TextField>().ForEach((ele) =>
        {
            ele.RegisterCallback<FocusOutEvent>(widgetTextFieldFocusOut);
        });
        rootView.Query<VisualElement>("BroadcastDWMRImgEdit").First().Query<TextField>().ForEach((ele) =>
        {
            ele.RegisterCallback<FocusOutEvent>(widgetTextFieldFocusOut);
        });
        rootView.Query<VisualElement>("BroadcastDWMRVideoEdit").First().Query<TextField>().ForEach((ele) =>
        {
            ele.RegisterCallback<FocusOutEvent>(widgetTextFieldFocusOut);
        });
        rootView.Query<VisualElement>("RankingEditWrap").First().Query<TextField>().ForEach((ele) =>
        {
            ele.RegisterCallback<FocusOutEvent>(widgetTextFieldFocusOut);
        });
        rootView.Query<VisualElement>("BroadcastDWMRQAPKEdit").First().Query<TextField>().ForEach((ele) =>
        {
            ele.RegisterCallback<FocusOutEvent>(widgetTextFieldFocusOut);
        });

        // Text and QAPK widgets have dedicated delete handlers, while image, video and ranking
        // share one handler and are told apart by the bound type string.
        rootView.Query<VisualElement>("WidgettextDelWrap").First().RegisterCallback<ClickEvent>(delTextWidgetClickHanlde);
        rootView.Query<VisualElement>("WidgetQAPKDelWrap").First().RegisterCallback<ClickEvent>(delQAPKWidgetClickHanlde);
        rootView.Query<VisualElement>("WidgetimageDelWrap").First().RegisterCallback<ClickEvent, string>(delWidgetClickHanlde, "image");
        rootView.Query<VisualElement>("WidgetvideoDelWrap").First().RegisterCallback<ClickEvent, string>(delWidgetClickHanlde, "video");
        rootView.Query<VisualElement>("WidgetrankingDelWrap").First().RegisterCallback<ClickEvent, string>(delWidgetClickHanlde, "ranking");

        // Empties the current local video list each time Init runs.
        localVideoInfoList.Clear();

        // Both panels contain a toggle with the same name, so each lookup is scoped to its own
        // edit panel first.
        var ImgLock = rootView.Q<VisualElement>("BroadcastDWMRImgEdit").Q<VisualElement>("BroadcastDWMRLockToggle");
        var VideoLock = rootView.Q<VisualElement>("BroadcastDWMRVideoEdit").Q<VisualElement>("BroadcastDWMRLockToggle");

        // Unregistering before registering keeps at most one copy of this handler on each toggle,
        // even if Init runs more than once.
        ImgLock.UnregisterCallback<ClickEvent>(widgetLockAspectRatioHandler);
        ImgLock.RegisterCallback<ClickEvent>(widgetLockAspectRatioHandler);

        VideoLock.UnregisterCallback<ClickEvent>(widgetLockAspectRatioHandler);
        VideoLock.RegisterCallback<ClickEvent>(widgetLockAspectRatioHandler);
    }

}
