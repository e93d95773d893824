using System;

/// <summary>
/// Paging state handed to the page footer.
/// </summary>
public class PageFooterInfo
{
    public Action<int> UpdatePageCount;
    public int totalPageCount;
    public int curPageIndex;
    public int pageSize;
    public Action<int, int> OnRequestPageData;
}
