/*
 * Builds the live script panel from a UXML asset and mounts it into the shared "LiveingLeft" host,
 * with a script tab and an on-demand tab. Callers fill the script list with AddScrollTitle and
 * AddScrollContent, then drive playback through ScrollToTimerHandle, which highlights the current
 * content row, keeps a few rows ahead in view and remembers the row in lastScriptRow. Dispose
 * empties and hides the host, so no other method may be called afterwards.
 */
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// 直播中的会话脚本区域
/// </summary>
public class LivingScriptWidget : IWidget
{
    private VisualElement rootView;
    /// <summary>
    /// Counts content labels added by AddScrollContent; it is only written to the debug log, while
    /// scroll bounds come from the max argument.
    /// </summary>
    private int maxScrollChildNum;
    /// <summary>
    /// Content row highlighted by the last completed ScrollToTimerHandle call, used to clear that
    /// highlight and to detect a jump backwards.
    /// </summary>
    private int lastScriptRow = 0;

    public LivingScriptWidget()
    {
        var tree = Resources.Load<VisualTreeAsset>("UI/Uxml2/Widgets/Room/LivingScript");
        rootView = tree.Instantiate();
        UIName.GetRootView().Q<VisualElement>("LiveingLeft").contentContainer.Clear();
        UIName.GetRootView().Q<VisualElement>("LiveingLeft").contentContainer.Add(rootView);
        UIName.GetRootView().Q<VisualElement>("LiveingLeft").style.display = DisplayStyle.Flex;

        // One handler on the tab bar serves both tabs; tabToggleChange tells them apart by the
        // clicked label's tooltip.
        rootView.Query<VisualElement>("LiveingLTop").First().RegisterCallback<ClickEvent>(tabToggleChange);
        var tabs = rootView.Query<VisualElement>("LiveingLTop").First();
        // The panel starts on the script tab, with the on-demand list hidden and emptied.
        tabs.ElementAt(0).EnableInClassList("active", true);
        rootView.Query<ScrollView>("LiveingLScriptList").First().style.display = DisplayStyle.Flex;
        tabs.ElementAt(1).EnableInClassList("active", false);
        rootView.Query<ScrollView>("LiveingLOnList").First().style.display = DisplayStyle.None;
        rootView.Query<ScrollView>("LiveingLOnList").First().Clear();

        UILocalization.RefreshText(rootView, null);
    }

    public void AddScrollTitle(string title)
    {
        var labelContainer = new Label();
        labelContainer.name = "LiveingLSLRTitle";
        labelContainer.text = title;
        labelContainer.AddToClassList("liveing-lslr-title");
        rootView.Q<ScrollView>("LiveingLScriptList").contentContainer.Add(labelContainer);
    }

    public void AddScrollContent(string content)
    {
        CommonUtil.LogDebug("AddScrollContent:" + content);
        var labelContainer = new Label();
        labelContainer.name = "LiveingLSLRContent";
        labelContainer.text = content;
        labelContainer.AddToClassList("liveing-lslr-content");
        rootView.Q<ScrollView>("LiveingLScriptList").contentContainer.Add(labelContainer);
        maxScrollChildNum++;
    }

    public void ScrollToTimerHandle(int curScriptRow, int max)
    {
        var lastRowIndex = max - 1;
        var scrollView = rootView.Query<ScrollView>("LiveingLScriptList").First();
        if (scrollView.childCount <= 0)
        {
            return;
        }

        // Row 0, or a row lower than the last one, means playback restarted or went back, so the
        // view first returns to the first title; with no title in the list the call ends here and
        // highlights nothing.
        if (curScriptRow == 0 || curScriptRow < lastScriptRow)
        {
            var labelContainer = scrollView.Query<Label>("LiveingLSLRTitle").AtIndex(0);
            if (labelContainer == null)
            {
                return;
            }

            scrollView.ScrollTo(labelContainer);
        }

        // Rows outside 0..max-1 are ignored and leave lastScriptRow unchanged.
        if (curScriptRow < 0 || curScriptRow > lastRowIndex)
        {
            return;
        }

        // The index counts only labels named as content, so titles placed between rows do not
        // shift it.
        scrollView.Query<Label>("LiveingLSLRContent").AtIndex(curScriptRow).EnableInClassList("liveing-lslr-content-active", true);
        if (curScriptRow != lastScriptRow)
        {
            scrollView.Query<Label>("LiveingLSLRContent").AtIndex(lastScriptRow).EnableInClassList("liveing-lslr-content-active", false);
        }
        // Aims three rows past the current one, capped at the last row: with max 10, row 5 scrolls
        // to row 8 and row 8 scrolls to row 9.
        var curShowIndex = curScriptRow + 3 < max ? curScriptRow + 3 : lastRowIndex;
        CommonUtil.LogDebug("curShowIndex:" + curShowIndex + " maxScrollChildNum: " + maxScrollChildNum);

        var scrollToContainer = scrollView.Query<Label>("LiveingLSLRContent").AtIndex(curShowIndex);
        scrollView.ScrollTo(scrollToContainer);

        lastScriptRow = curScriptRow;
    }

    public void Dispose()
    {
        rootView = null;
        UIName.GetRootView().Q<VisualElement>("LiveingLeft").contentContainer.Clear();
        UIName.GetRootView().Q<VisualElement>("LiveingLeft").style.display = DisplayStyle.None;
    }

    // tab切换
    private void tabToggleChange(ClickEvent evt)
    {
        // Stopping propagation keeps the tab click from reaching the bar's ancestors.
        evt.StopPropagation();
        // Clicks that land on a non-Label child give a null target here, which matches no tab.
        var target = evt.target as Label;
        var tabs = rootView.Query<VisualElement>("LiveingLTop").First();
        var scrollViewLeft = rootView.Query<ScrollView>("LiveingLScriptList").First();
        var scrollViewRight = rootView.Query<ScrollView>("LiveingLOnList").First();
        // Leaving for the script tab also calls RoomController's ondemandViewReset.
        switch (target?.tooltip)
        {
        case "script":
            scrollViewLeft.style.display = DisplayStyle.Flex;
            tabs.ElementAt(0).EnableInClassList("active", true);
            scrollViewRight.style.display = DisplayStyle.None;
            tabs.ElementAt(1).EnableInClassList("active", false);
            RoomController.Instance.ondemandViewReset();
            break;
        case "ondemand":
            scrollViewLeft.style.display = DisplayStyle.None;
            tabs.ElementAt(0).EnableInClassList("active", false);
            scrollViewRight.style.display = DisplayStyle.Flex;
            tabs.ElementAt(1).EnableInClassList("active", true);
            break;
        }
    }
}
