using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// The app shell on the main view: it switches between the pages of MainPages, one shown at a time.
/// </summary>
public class MainContainer : MonoBehaviour
{
    public static MainContainer Instance { get; private set; }

    /// <summary>
    /// The page shown before the current one.
    /// </summary>
    public string backPage = "";

    private string currentPage = "";

    public VisualElement RootView { get; private set; }

    private void Awake()
    {
        Instance = this;
        RootView = UIName.GetRootView();
    }

    private void Start()
    {
        viewSwitch("myLive");
    }

    /// <summary>
    /// Shows the page of that name and hides the others.
    /// </summary>
    public void viewSwitch(string page, string arg = "")
    {
        CommonUtil.LogInfo("MainContainer viewSwitch " + currentPage + " -> " + page);
        if (RootView.Q<VisualElement>(page) == null)
        {
            CommonUtil.LogError("MainContainer no page " + page);
            return;
        }
        foreach (VisualElement item in RootView.Q<VisualElement>("MainPages").Children())
        {
            item.style.display = item.name == page ? DisplayStyle.Flex : DisplayStyle.None;
        }
        backPage = currentPage;
        currentPage = page;
    }
}
