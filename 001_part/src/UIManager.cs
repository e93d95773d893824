using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Opens the app's views: each UXML path is bound to its view class, made once, loaded once and
/// then shown or closed as often as asked. Closing keeps the view, so its SelfView stays readable.
/// </summary>
public class UIManager : MBSingleton<UIManager>
{
    /// <summary>
    /// The app shell: every page, and the attach layers such as Root_Dialogs.
    /// </summary>
    public const string MAIN_VIEW = "UI/Uxml/Main";

    private static readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>()
    {
        { "UI/Uxml/Dialog", typeof(Dialog_Normal) },
        { "UI/Uxml/OnDemand", typeof(Dialog_OnDemand) },
        { "UI/Uxml/OfflineVideo", typeof(Dialog_OfflineVideo) },
        { Loading.VIEW, typeof(Loading.View) },
        { Dialog_CommentSetPopup.VIEW, typeof(Dialog_CommentSetPopup) },
        { Dialog_SensitiveWord.VIEW, typeof(Dialog_SensitiveWord) },
        { Dialog_LivingSetting.VIEW, typeof(Dialog_LivingSetting) },
        { Dialog_VideoExportSetting.VIEW, typeof(Dialog_VideoExportSetting) },
        { Dialog_SceneSetting.VIEW, typeof(Dialog_SceneSetting) },
        { Dialog_WakeUpWord.VIEW, typeof(Dialog_WakeUpWord) },
        { Widget_CmdPanel.VIEW, typeof(Widget_CmdPanel) },
    };

    private readonly Dictionary<string, UIBase> views = new Dictionary<string, UIBase>();
    private readonly Dictionary<string, int> viewGroups = new Dictionary<string, int>();

    /// <summary>
    /// The app UI root, the same tree every page and layer lives in.
    /// </summary>
    public VisualElement RootView { get; private set; }

    /// <summary>
    /// Sets the language, shows the app shell and starts the page router on it.
    /// </summary>
    public void Init(string language)
    {
        UILocalization.Language = language;
        UIDocument document = gameObject.AddComponent<UIDocument>();
        RootView = Resources.Load<VisualTreeAsset>(MAIN_VIEW).Instantiate();
        document.rootVisualElement.Add(RootView);
        gameObject.AddComponent<MainContainer>();
    }

    public void ShowUI(string path, VisualElement parent, object param = null)
    {
        ShowUI(path, parent, 0, param, false, false);
    }

    /// <summary>
    /// With hideOthers the other open views of the group are closed first; with toFront the view is
    /// put last in its parent, over its siblings.
    /// </summary>
    public void ShowUI(string path, VisualElement parent, int group, object param, bool hideOthers, bool toFront)
    {
        CommonUtil.LogInfo("UIManager =>ShowUI " + path);
        if (hideOthers)
        {
            CloseUIGroup(group, false);
        }
        if (!views.TryGetValue(path, out UIBase view))
        {
            view = (UIBase)Activator.CreateInstance(viewTypes[path]);
            view.SelfView = Resources.Load<VisualTreeAsset>(path).Instantiate();
            if (!view.Load())
            {
                CommonUtil.LogError("UIManager =>Load failed " + path);
                return;
            }
            views.Add(path, view);
        }
        viewGroups[path] = group;
        if (view.SelfView.parent != parent || toFront)
        {
            parent.Add(view.SelfView);
        }
        view.Show(param);
    }

    /// <summary>
    /// Hides the view; with remove it also leaves its parent until it is shown again.
    /// </summary>
    public void CloseUI(string path, bool remove = false)
    {
        if (!views.TryGetValue(path, out UIBase view))
        {
            return;
        }
        view.Hide();
        if (remove)
        {
            view.SelfView.RemoveFromHierarchy();
        }
    }

    public void CloseUIGroup(int group, bool remove)
    {
        foreach (KeyValuePair<string, int> item in viewGroups)
        {
            if (item.Value == group)
            {
                CloseUI(item.Key, remove);
            }
        }
    }
}
