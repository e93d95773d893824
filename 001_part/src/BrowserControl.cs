using UnityEngine;

/// <summary>
/// Opens the studio's web pages (such as the script editor) in the browser.
/// </summary>
public class BrowserControl : Singleton<BrowserControl>
{
    public void Show(WebPageName page, PageSizeType size)
    {
        Application.OpenURL(CommonUtil.API_HOST + "/web/" + page + "?studio_id=" + PlayerPrefs.GetString("studio_id"));
    }
}
