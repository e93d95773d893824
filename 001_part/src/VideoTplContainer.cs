
/// <summary>
/// Process-wide singleton of the video-template page: the user's own presenters a template can be
/// made with (myAihumanList), and the tab the page shows when it is opened again (CurTag).
/// </summary>
public class VideoTplContainer
{
    private static VideoTplContainer instance = null;
    private static object obj = new object();

    /// <summary>
    /// Empty until the presenters have loaded.
    /// </summary>
    public AihumanData[] myAihumanList = new AihumanData[0];

    /// <summary>
    /// "myVideo" after a studio has been made from a template.
    /// </summary>
    public string CurTag { get; set; }

    /// <summary>
    /// The presenters are loaded once, when the page first asks for the container.
    /// </summary>
    private VideoTplContainer()
    {
        myAihumanListInit();
    }

    public static VideoTplContainer Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new VideoTplContainer();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// Loads the user's presenters into myAihumanList and UnitSrv.AihumanDic and then reports
    /// "my_figure_list" as done on the PromiseEvent object.
    /// </summary>
    private void myAihumanListInit()
    {
        AihumanListController.Instance.loadFigureList("/internal/studio/myFigureList", "my_figure_list", list =>
        {
            myAihumanList = list;
        });
    }
}
