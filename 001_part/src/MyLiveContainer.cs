/*
 * Lists the user's studios on the lives page through a lazily created, lock-guarded singleton.
 * Each Init empties the list view, requests the studio list from the studio API and adds one
 * clickable label per studio. Clicking a row stores that studio's id in PlayerPrefs and switches
 * the main container to the "liveDetail" view.
 */
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Process-wide singleton of the user's lives page: the user's studios (MyLiveList, one row each);
/// a row opens its room.
/// </summary>
public class MyLiveContainer
{
    private static MyLiveContainer instance = null;
    private static object obj = new object();

    private MyLiveContainer() { }

    public static MyLiveContainer Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new MyLiveContainer();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// Lists the user's studios each time the page is shown.
    /// </summary>
    public void Init(VisualElement mainView)
    {
        ScrollView list = mainView.Q<ScrollView>("MyLiveList");
        // The list is emptied before the request, so a failed call or a non-zero code leaves it
        // empty.
        list.Clear();
        StudioSrv.send("MyLiveContainer.studioList", StudioSrv.get("/internal/studio/studioList", null), response =>
        {
            ResultData<RoomData[]> result = JsonUtility.FromJson<ResultData<RoomData[]>>(response.Text);
            if (result.code != 0)
            {
                Toast.ShowDialog("提示", result.message);
                return;
            }
            foreach (RoomData studio in result.data)
            {
                Label row = new Label(studio.name);
                row.name = "MyLiveItem";
                row.tooltip = studio.id;
                row.AddToClassList("cursor-click");
                // The studio id travels as the callback's argument, so each row's handler gets its
                // own id.
                row.RegisterCallback<ClickEvent, string>(studioClickHandle, studio.id);
                list.Add(row);
            }
        });
    }

    private void studioClickHandle(ClickEvent evt, string studioId)
    {
        // The room code reads "studio_id" from PlayerPrefs, so the id must be stored before the
        // view switch.
        PlayerPrefs.SetString("studio_id", studioId);
        MainContainer.Instance.viewSwitch("liveDetail");
    }
}
