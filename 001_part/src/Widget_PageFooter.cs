/*
 * Drives a paging footer of nine number slots plus left and right arrows. Show takes a
 * PageFooterInfo, installs its UpdatePageCount callback and asks the owner for the current page
 * through OnRequestPageData. A call to UpdatePageCount with the page total is the only path to
 * RefreshPage. Arrow and number clicks change curPageIndex and request data again, so page state
 * lives in the shared PageFooterInfo and the buttons only mirror it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// 分页组件
/// </summary>
public class Widget_PageFooter : UIBase
{
    /// <summary>
    /// Slot count, and the 1-based slot that holds the current page once the window scrolls.
    /// </summary>
    const int MAX_PAGE_NUMBER_COUNT = 9;
    const int MIDDLE_PAGE_NUMBER = 5;

    private List<Button> numberButtons = new List<Button>();  //数字按钮

    private Button prePageButton;  //向前按钮
    private Button nextPageButton;  //向后按钮
    private PageFooterInfo pageInfo;
    public override bool Load()
    {
        if (!base.Load()) { return false; }
        var allButtons = SelfView.Q<ScrollView>("PageFooter").Children();
        foreach (var child in allButtons)
        {
            var btn = child as Button;
            if (btn.name == "ArrowLeft")
            {
                prePageButton = btn;
            }
            else if (btn.name == "ArrowRight")
            {
                nextPageButton = btn;
            }
            else
            {
                numberButtons.Add(btn);
                // Number buttons stay hidden until RefreshPage lays them out.
                btn.style.display = DisplayStyle.None;
            }
            btn.RegisterCallback<ClickEvent>(OnClickEvent);
        }

        // Focus marks the current page, so the arrows are kept from taking it.
        prePageButton.focusable = false;
        nextPageButton.focusable = false;

        return true;
    }

    public override void Show(object param)
    {
        base.Show(param);
        pageInfo = param as PageFooterInfo;
        pageInfo.UpdatePageCount = (count) => 
        {
            // The update runs on a one-frame timer rather than inside the caller.
            MBSingleton<UICustomUpdater>.Instance.SetTimer(Time.deltaTime, () => 
            {
                // A zero total hides the whole footer instead of showing an empty pager.
                if (count == 0)
                {
                    CommonUtil.LogInfo("UIManager =>UpdatePageCount is zero hide ui.");
                    Hide();
                    return;
                }
                pageInfo.totalPageCount = count;
                var pageIdx = pageInfo.curPageIndex;
                // Steps the index down until it fits the new total, stopping at 0; for example,
                // index 7 with a new total of 5 ends at 4.
                while (pageInfo.curPageIndex >= pageInfo.totalPageCount)
                {
                    CommonUtil.LogInfo("UIManager =>" + $"RefreshCurrentPage index check curPageIndex:{pageInfo.curPageIndex},totalPageCount:{pageInfo.totalPageCount}");
                    pageInfo.curPageIndex--;
                    if (pageInfo.curPageIndex<0)
                    {
                        pageInfo.curPageIndex = 0;
                        break;
                    }
                }
                // A moved index needs that page's data fetched; otherwise the buttons are redrawn
                // directly.
                if (pageIdx != pageInfo.curPageIndex)
                {
                    RequestPageData(pageInfo.curPageIndex);
                }
                else
                {
                    RefreshPage(pageInfo.curPageIndex);
                }
            });
        };
        RequestPageData(pageInfo.curPageIndex);
    }

    public void RequestPageData(int pageIndex)
    {
        if (pageInfo.OnRequestPageData != null)
        {
            pageInfo.OnRequestPageData(pageIndex, pageInfo.pageSize);
        }
    }

    protected override void OnTriggerEvent(object[] param)
    {
        base.OnTriggerEvent(param);
        var evtType = (UIBaseEventType)param[0];
        switch (evtType)
        {
            case UIBaseEventType.UpdateListCount:
                RequestPageData(pageInfo.curPageIndex);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// 刷新当前页
    /// </summary>
    /// <param name="pageIndex">当前页</param>
    private void RefreshPage(int pageIndex)
    {
        CommonUtil.LogInfo("UIManager =>RefreshPage pageIndex:" + pageIndex);
        int min = 1;
        int curIdx = 1;
        // For 20 pages at index 10, min becomes 7 and curIdx 11, so the slots read 7 8 9 10 11 12
        // 13 ... 20 with focus on the fifth. At index 18, min is 12, curIdx is 19, and slot eight
        // shows 19 instead of an ellipsis.
        if (pageInfo.totalPageCount > MAX_PAGE_NUMBER_COUNT)
        {
            if (pageIndex > pageInfo.totalPageCount - MIDDLE_PAGE_NUMBER)
            {
                min = pageInfo.totalPageCount - MAX_PAGE_NUMBER_COUNT + 1;
            }
            else if (pageIndex > MIDDLE_PAGE_NUMBER - 1)
            {
                min = pageIndex - MIDDLE_PAGE_NUMBER + 2;
            }
            if (pageIndex < MIDDLE_PAGE_NUMBER || pageIndex > pageInfo.totalPageCount - MIDDLE_PAGE_NUMBER)
            {
                curIdx = pageIndex + 1;
            }
            else
            {
                curIdx = min + MIDDLE_PAGE_NUMBER - 1;
            }
        }
        else
        {
            curIdx = pageIndex + 1;
        }
        var max = pageInfo.totalPageCount;
        var del = max - min;
        // min is the page number in slot 0; slots beyond total minus min are hidden.
        for (int i = 0; i < MAX_PAGE_NUMBER_COUNT; i++)
        {
            if (i <= del)
            {
                if (MAX_PAGE_NUMBER_COUNT - 1 == i)
                {
                    numberButtons[i].text = max.ToString();
                }
                else if (MAX_PAGE_NUMBER_COUNT - 2 == i && ((min + i) != (pageInfo.totalPageCount - 1)) && pageInfo.totalPageCount!=8)
                {
                    numberButtons[i].text = "...";
                }
                else
                {
                    numberButtons[i].text = (min + i).ToString();
                }
                numberButtons[i].style.display = DisplayStyle.Flex;
            }
            else
            {
                numberButtons[i].style.display = DisplayStyle.None;
            }
            // The slot whose page number equals curIdx takes focus.
            if (min + i == curIdx)
            {
                numberButtons[i].Focus();
            }
        }
    }


    private void OnClickEvent(ClickEvent evt)
    {
        var btn= evt.target as Button;
        if (btn==null)
        {
            return;
        }
        if (btn.name== "ArrowLeft")
        {
            if (pageInfo.curPageIndex-1>=0)
            {
                int index = --pageInfo.curPageIndex;
                RequestPageData(index);
            }
            else
            {
                // Already on the first page, so the first slot, which then holds page 1, takes
                // focus again.
                numberButtons[0].Focus();
            }
        }
        else if (btn.name == "ArrowRight")
        {
            if (pageInfo.curPageIndex + 1 < pageInfo.totalPageCount)
            {
                int index = ++pageInfo.curPageIndex;
                RequestPageData(index);
            }
            else
            {
                // Already on the last page; with fewer than nine pages it sits in slot total minus
                // one, otherwise in the final slot.
                var lastSlot = pageInfo.totalPageCount < MAX_PAGE_NUMBER_COUNT ? pageInfo.totalPageCount - 1 : MAX_PAGE_NUMBER_COUNT - 1;
                numberButtons[lastSlot].Focus();
            }
        }
        else//数字
        {
            int clickNumber = 0;
            // An ellipsis fails to parse, so clicking it does nothing.
            if (int.TryParse(btn.text, out clickNumber))
            {
                pageInfo.curPageIndex= clickNumber - 1;
                RequestPageData(pageInfo.curPageIndex);
            }
        }
    }
}
