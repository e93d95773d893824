using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Process-wide singleton of the video-template page: the templates (VideoTplList, one row each; a
/// row opens the template's detail page), the user's own presenters a template can be made with
/// (myAihumanList), and the tab the page shows when it is opened again (CurTag).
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

    private VideoTplContainer() { }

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

    /// <summary>
    /// Lists the server's templates and loads the user's presenters each time the page is shown.
    /// </summary>
    public void Init(VisualElement mainView)
    {
        myAihumanListInit();
        ScrollView list = mainView.Q<ScrollView>("VideoTplList");
        list.Clear();
        StudioSrv.send("VideoTplContainer.templateList", StudioSrv.get("/internal/studio/templateList", null), response =>
        {
            ResultData<RoomData[]> result = JsonUtility.FromJson<ResultData<RoomData[]>>(response.Text);
            if (result.code != 0)
            {
                Toast.ShowDialog("提示", result.message);
                return;
            }
            foreach (RoomData template in result.data)
            {
                Label row = new Label(template.name);
                row.name = "VideoTplItem";
                row.AddToClassList("cursor-click");
                row.RegisterCallback<ClickEvent, RoomData>(templateClickHandle, template);
                list.Add(row);
            }
        });
    }

    /// <summary>
    /// Keeps the template for its detail page (the videotpl_* values it reads), then opens it.
    /// </summary>
    private void templateClickHandle(ClickEvent evt, RoomData template)
    {
        PlayerPrefs.SetString("videotpl_id", template.id);
        PlayerPrefs.SetString("videotpl_name", template.name);
        PlayerPrefs.SetString("videotpl_video", template.video);
        PlayerPrefs.SetString("videotpl_screen", template.screen);
        PlayerPrefs.SetString("videotpl_studio_type", template.studio_type.ToString());
        PlayerPrefs.SetString("videotpl_lang", template.lang);
        MainContainer.Instance.viewSwitch("videoTplDetail");
    }
}
