/*
 * Keeps a studio's scene list in step with the server and with two UI Toolkit lists, one for
 * page_type "0" scenes and one for page_type "1" scenes. Init cuts both lists down to their final
 * child, fetches the studio's pages, and gives each page a row and an entry in liveSceneList or
 * demandSceneList; initAllSceneUnit then loads every page's units into UnitSrv. Update sets IsInit
 * once sceneLoadCount, which the unit loaders raise, reaches sceneCount. The row handlers that
 * setData registers select, copy, delete, reorder or configure a scene. Each handler calls the
 * server first and changes the local list and row in the request's callback. One shared presenter
 * unit, aihumanUnit, is cloned from the first type "9" unit seen and reused on every scene's
 * canvas.
 */
using System;
using System.Collections.Generic;
using Proyecto26;
using RSG;
using UnityEngine;
using UnityEngine.UIElements;

public class SceneListController
{
    /// <summary>
    /// Created lazily by Instance under a lock on obj. The private constructor leaves Instance as
    /// the only way to get an object, so all callers share the same lists and flags.
    /// </summary>
    private static SceneListController instance = null;
    private static readonly object obj = new object();
    /// <summary>
    /// The view passed to Init. Every query outside setData searches under it, so Init must have
    /// run first.
    /// </summary>
    private VisualElement rootView;
    /// <summary>
    /// Holds scenes with page_type "0" in row order: entry i belongs to child i of LiveMLList's
    /// content, and after CalcSceneIndex each entry's sort_index equals its index. The move and
    /// copy handlers change the list and the rows together so this stays true.
    /// </summary>
    private List<SceneData> liveSceneList = new List<SceneData>();
    /// <summary>
    /// Holds scenes with page_type "1" and is kept against LiveMLOnList the same way.
    /// genOnDemandList also builds the LiveingLOnList play rows from it.
    /// </summary>
    private List<SceneData> demandSceneList = new List<SceneData>();
    public List<SceneData> LiveSceneList => liveSceneList;
    public List<SceneData> DemandSceneList => demandSceneList;

    /// <summary>
    /// Searches liveSceneList first, then demandSceneList, and returns the first entry with that
    /// id. It returns null when neither list holds the id.
    /// </summary>
    public SceneData GetScene(string id)
    {
        SceneData sceneData = liveSceneList.Find(x => x.id == id);
        if (sceneData == null)
        {
            sceneData = demandSceneList.Find(x => x.id == id);
        }
        return sceneData;
    }

    /// <summary>
    /// Returns "" rather than null for an unknown id, so callers can use the result as text
    /// directly.
    /// </summary>
    public string GetSceneTitle(string id)
    {
        SceneData sceneData = GetScene(id);
        if (sceneData != null)
        {
            return sceneData.title;
        }
        return "";
    }

    /// <summary>
    /// Set by Init's zero-scene branch or by Update once every page's units have loaded. Init
    /// clears it again, so a reload reports not ready until loading completes.
    /// </summary>
    private bool isInit = false;
    public bool IsInit => isInit;

    /// <summary>
    /// active becomes true only when the scene list request succeeds, so Update does nothing while
    /// the list is unknown or after the request failed. sceneCount is the number of pages in that
    /// response. sceneLoadCount counts pages whose unit loading has finished, whether it succeeded
    /// or not.
    /// </summary>
    private bool active = false;
    private int sceneCount = 0;
    private int sceneLoadCount = 0;
    /// <summary>
    /// Only read in this class. selectFirstScene uses its mat_id to find the entry to highlight in
    /// VManListController's list, and highlights none while it is null.
    /// </summary>
    public UnitData vmanUnit;
    /// <summary>
    /// A clone of the first type "9" unit loaded while aihumanId was empty, set to loop a local
    /// video. pointerHandle and selectFirstScene move this clone to each scene's layer instead of
    /// loading that scene's own type "9" unit. aihumanId holds the id of the unit it was cloned
    /// from, and setData's action lookup waits until that id is set.
    /// </summary>
    public UnitData aihumanUnit;
    private string aihumanId = "";
    public string AihumanId { set => aihumanId = value; get => aihumanId; }
    /// <summary>
    /// Counts of the rows Init placed in LiveMLList and LiveMLOnList. The add, copy and delete
    /// handlers do not change them.
    /// </summary>
    public int zhiboSceneCount;
    public int dianboSceneCount;
    private SceneListController() { }

    public static SceneListController Instance
    {
        get
        {
            // Every read takes the lock, not only the first, so the object is created once even
            // when two threads ask at the same moment.
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new SceneListController();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// Resets the presenter and load state, cuts both scene lists down to their final child, clears
    /// units and the canvas, then requests the page list. Rows, lists and unit loading are all
    /// filled in the request's callback, so the method returns before any of that happens. Calling
    /// it again rebuilds the whole list.
    /// </summary>
    public void Init(VisualElement mainView)
    {
        CommonUtil.LogInfo("SceneListController Init");
        // 初始化实例
        rootView = mainView;
        isInit = false;
        active = false;
        vmanUnit = null;
        aihumanUnit = null;
        aihumanId = "";
        sceneLoadCount = 0;
        sceneCount = 0;

        // One template serves every row. The callback below instantiates it once per scene.
        VisualTreeAsset sceneListAsset = Resources.Load<VisualTreeAsset>("UI/Uxml/SceneList");
        VisualElement sceneListEle = rootView.Query<VisualElement>("LiveMLList").First();
        int childCount = sceneListEle.contentContainer.childCount;
        // The last child of each list is kept and re-added after Clear so it stays at the end;
        // rows are then inserted at indexes before it. Each list needs at least one child in the
        // UXML: on an empty list childCount - 1 is -1 and the indexer throws.
        VisualElement liveListTail = sceneListEle.contentContainer[childCount - 1];
        sceneListEle.contentContainer.Clear();
        sceneListEle.Add(liveListTail);


        VisualElement onDemandSceneListEle = rootView.Query<VisualElement>("LiveMLOnList").First();
        int onDemandChildCount = onDemandSceneListEle.contentContainer.childCount;
        VisualElement onDemandListTail = onDemandSceneListEle.contentContainer[onDemandChildCount - 1];
        onDemandSceneListEle.contentContainer.Clear();
        onDemandSceneListEle.Add(onDemandListTail);

        //背景图清空
        UnitSrv.clearUnitList();
        // ResetScene runs before the request, so the previous canvas is cleared even if the
        // request fails.
        UICanvasManagerInit.Instance.ResetScene();
        // Uses the studio_id and token stored in PlayerPrefs, which must already be set. The
        // request gives up after 10 seconds, and the Catch below then handles the failure.
        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/studioPageList?studio_id=" + PlayerPrefs.GetString("studio_id"),
            Method = "GET",
            Timeout = 10,
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
                        }
        };

        IPromise promise = RestClient.Request(req).Then(response =>
        {
            ResultData<SceneData[]> sceneList = JsonUtility.FromJson<ResultData<SceneData[]>>(response.Text);
            // 渲染列表
            Debug.Log("sceneList data:" + response.Text);
            // Only code 0 builds the list. Code 403 switches to the noMember view. Any other code
            // leaves the lists empty and active false, so Update never sets IsInit until Init runs
            // again.
            if (sceneList.code == 0)
            {
                // The lists are cleared here rather than at the start of Init. If the request
                // fails, GetScene can still return the last scenes that loaded.
                demandSceneList.Clear();
                liveSceneList.Clear();
                // sceneCount counts every page in the response, including any whose page_type is
                // neither "0" nor "1". Such a page gets no row but still gets a unit list, and the
                // load counter must still reach this number.
                List<SceneData> sceneDatas = new List<SceneData>(sceneList.data);
                sceneCount = sceneDatas.Count;
                active = true;
                // With no scenes there are no units to wait for, so loading is marked done at
                // once, and the presenters are shown as Update would show them.
                if (sceneCount == 0)
                {
                    isInit = true;
                    VManListController.Instance.vManShow();
                    return;
                }
                // i and j are the next row positions in the "0" and "1" lists. Each row is
                // inserted at that position, ahead of the kept tail, and the scene's sort_index is
                // set to the same value. For example, pages typed 0, 1, 0 get sort_index 0, 0 and
                // 1, and land at "0" rows 0 and 1 and "1" row 0.
                int i = 0;
                int j = 0;
                rootView.Q<Label>("LiveMLTTitle2").style.visibility = Visibility.Visible;
                foreach (SceneData data in sceneDatas)
                {
                    TemplateContainer item = sceneListAsset.Instantiate();
                    if (data.page_type == "0")
                    {
                        Debug.Log("====== entry: " + JsonUtility.ToJson(data) + " ======");
                        // sort_index is set before setData because an untitled "0" row takes its
                        // label from it.
                        data.sort_index = i;
                        setData(item, data);
                        liveSceneList.Add(data);
                        // 角色动态插入
                        sceneListEle.contentContainer.Insert(i++, item);
                    }
                    else if (data.page_type == "1")
                    {
                        data.sort_index = j;
                        setData(item, data);
                        demandSceneList.Add(data);
                        // 角色动态插入
                        onDemandSceneListEle.contentContainer.Insert(j++, item);
                    }
                    // Every page gets a unit list entry, whatever its type, so the unit loaders
                    // and pointerHandle can find it.
                    UnitSrv.initPageUnitList(data.id);
                }
                zhiboSceneCount = i;
                dianboSceneCount = j;
                // sceneListComposeChange finds the compose icons by the per-page classes that
                // setData just added, so it runs only after all rows exist.
                initAllSceneUnit();
                sceneListComposeChange(false, "0");
            }
            else if (sceneList.code == 403)
            {
                MainContainer.Instance.viewSwitch("noMember");
            }
        });
        // Catch is attached to the promise returned by Then. It handles a failed request and also
        // an exception thrown inside the success handler, such as a failed parse. Both send the
        // user back to the liveDetail view.
        promise.Catch(err =>
           {
               CommonUtil.LogError(err.ToString());
               Toast.ShowDialog("网络错误", "网络连接异常，需重新进入直播间", false, () =>
               {
                   MainContainer.Instance.viewSwitch("liveDetail");
               });
           });

        rootView.Query<Label>("LiveMLLAMCopy").First().RegisterCallback<ClickEvent>(addSceneCopyClickHandle);
        rootView.Query<Label>("LiveMLLAMBlank").First().RegisterCallback<ClickEvent>(addSceneBlankClickHandle);
        // A choice closes the menu; the pointer entering its button opens it again.
        rootView.Query<VisualElement>("LiveMLLAMenu").First().parent.RegisterCallback<MouseEnterEvent>(addSceneMenuEnter);
    }

    /// <summary>
    /// Shows the add-scene menu again. The copy and blank handlers hide it with display None when
    /// the user makes a choice.
    /// </summary>
    private void addSceneMenuEnter(MouseEnterEvent evt)
    {
        rootView.Query<VisualElement>("LiveMLLAMenu").First().style.display = DisplayStyle.Flex;
    }

    //设置场景视图
    public void setData(VisualElement rootView, SceneData data, string type = "")
    {
        // Fills one row from data. The parameter rootView hides the field of the same name, so
        // every query here, including those in callbacks, searches only this row. With type "" the
        // row is a full scene-list entry with menus and reordering; with "ondemand" it is a play
        // row for genOnDemandList. The row's LiveMLLRow tooltip is set to data.id, which
        // GetSceneEle and UpdateSceneView use to find the row.
        CommonUtil.LogInfo("SceneListController setData " + JsonUtility.ToJson(data));
        rootView.Query<VisualElement>("LiveMLLRow").First().tooltip = data.id;
        //设置场景海报
        if (!data.texture && data.image != "")
        {
            // The poster is fetched only when data has no texture and a non-empty image URL. The
            // callback stores the texture on data, so a later setData for the same object, as
            // UpdateSceneView does, reuses it without a second fetch. With no texture and an empty
            // image, the poster is left as it is.
            NetTextureManager.Instance.Get(data.image, texture =>
            {
                data.texture = texture;
                //场景海报
                rootView.Query<VisualElement>("LiveMLLRMImg").First().style.backgroundImage = new StyleBackground(texture);
            });
        }
        else if (data.texture)
        {
            //场景海报
            rootView.Query<VisualElement>("LiveMLLRMImg").First().style.backgroundImage = new StyleBackground(data.texture);
        }

        //设置场景动作
        Label labelSceneAction = rootView.Query<Label>("LalbeSceneAction").First();
        // The ?. operator makes a missing RoomInfo count as "not 1", so the action label is shown
        // and filled in.
        if (RoomController.Instance.RoomInfo?.studio_type == 1)
        {
            labelSceneAction.style.display = DisplayStyle.None;
        }
        else
        {
            labelSceneAction.text = UILocalization.GetLocalText("通用动作");
            // The default label text stays until the timer sees both figure lists loaded and
            // aihumanId set; only then can the presenter's action list be read. The label then
            // takes the name of the action whose id equals data.figure_action_id. If several
            // actions match, the last one wins; if none match, the default text stays.
            GameObject.Find("PromiseEvent").GetComponent<PromiseEvent>().PromiseTimer.WaitUntil((timeData) =>
            {
                return GameObject.Find("PromiseEvent").GetComponent<PromiseEvent>().EventStatus("figure_list") == 1 && GameObject.Find("PromiseEvent").GetComponent<PromiseEvent>().EventStatus("my_figure_list") == 1 && aihumanId != "";
            }).Then(() =>
            {

                // The presenter's material id, which is the key for AihumanDic.
                string aihumanMatId = UnitSrv.getUnit(Instance.AihumanId).attr.mat_id;
                // When getAihuman returns null for the presenter's material, the label keeps the
                // default text.
                if (UnitSrv.getAihuman(aihumanMatId) != null)
                {
                    FigureSceneAction[] sceneActions = UnitSrv.AihumanDic[aihumanMatId].scene_actions;


                    if (sceneActions.Length > 0)
                    {
                        foreach (FigureSceneAction figureSceneAction in sceneActions)
                        {
                            if (figureSceneAction.id == data.figure_action_id)
                            {
                                labelSceneAction.text = UILocalization.GetLocalText(figureSceneAction.name);
                            }
                        }
                    }
                }
            });
        }

        //设置场景名称
        Label labelSceneName = rootView.Query<Label>("LiveMLLRName").First();
        VisualElement onDemandName = rootView.Query<VisualElement>("LiveMLLRODName").First();
        labelSceneName.tooltip = data.id;
        if (type == "")
        {
            if (data.page_type == "0")
            {
                // An untitled "0" row is numbered from its sort_index: sort_index 0 gives the
                // localized word plus 1, and sort_index 4 gives it plus 5. CalcSceneIndex
                // recomputes these labels after a delete.
                labelSceneName.text = data.title != "" ? data.title : UILocalization.GetLocalText("场景") + (data.sort_index + 1);
            }
            else if (data.page_type == "1")
            {
                labelSceneName.text = data.title;
                // 场景配置
                rootView.Query<VisualElement>("LiveMLLRConfig").First().RegisterCallback<ClickEvent, string>(onDemandSceneConfigClick, data.title);

                // The class live-ondemand-<id> tags the row. The enter and leave handlers show the
                // config button only while the row is selected.
                VisualElement sceneRow = rootView.Query<VisualElement>("LiveMLLRow").First();
                sceneRow.EnableInClassList("live-ondemand-" + data.id, true);
                sceneRow.RegisterCallback<MouseEnterEvent, SceneData>(onDemandSceneMouseEnter, data);
                sceneRow.RegisterCallback<MouseLeaveEvent, SceneData>(onDemandSceneMouseLeave, data);
                //生成配置信息
                string studioId = PlayerPrefs.GetString("studio_id");
                string pageId = data.id;
                // The AI marker is shown only when the page config returns code 0 with oncmd "1".
                // Any other answer leaves the marker as the template has it.
                StudioSrv.getOnDemandSceneConfig(studioId, pageId, response =>
                {
                    ResultData<OnDemandData> resultData = JsonUtility.FromJson<ResultData<OnDemandData>>(response.Text);
                    if (resultData.code == 0 && resultData.data.oncmd == "1")
                    {
                        rootView.Query<VisualElement>("LiveMLLRAi").First().style.display = DisplayStyle.Flex;
                    }
                });
            }

            Label labelSlNameText = rootView.Query<Label>("LiveMLLRMContent").First();
            labelSlNameText.text = data.content;

            // 右键菜单
            VisualElement menuMain = rootView.Query<VisualElement>("LiveMLLRMain").First();
            // Each callback is bound to this SceneData object, the same one the list holds.
            // pointerHandle still looks the scene up again by id through GetScene.
            menuMain.RegisterCallback<PointerDownEvent, SceneData>(pointerHandle, data);
            menuMain.RegisterCallback<MouseLeaveEvent, SceneData>(mouseLeaveHandle, data);
            menuMain.Q<VisualElement>("SceneMenuSetting").RegisterCallback<ClickEvent, SceneData>(settingClick, data);
            menuMain.Q<VisualElement>("SceneMenuUp").RegisterCallback<ClickEvent, SceneData>(sceneUpClick, data);
            menuMain.Q<VisualElement>("SceneMenuDown").RegisterCallback<ClickEvent, SceneData>(sceneDownClick, data);
            // 右键菜单事件
            rootView.Query<Label>("LiveMLLRMCopy").First().RegisterCallback<ClickEvent, SceneData>(copyHandle, data);
            rootView.Query<Label>("LiveMLLRMDel").First().RegisterCallback<ClickEvent, SceneData>(delHandle, data);

            // For rows built with type "", the name label is hidden and its text copied into the
            // on-demand name block, so the title shows through LiveMLLRODNText. CalcSceneIndex
            // updates both labels.
            labelSceneName.style.display = DisplayStyle.None;
            onDemandName.Query<Label>("LiveMLLRODNText").First().text = data.title == "" ? labelSceneName.text : data.title;
            onDemandName.Query<Label>("LiveMLLRODNTime").First().text = data.page_duration;
            onDemandName.style.display = DisplayStyle.Flex;
        }
        else if (type == "ondemand")
        {
            // Rows of type "ondemand" get a different class, ondemand-<id>, and no context menu.
            // Their clicks go to the play handlers instead.
            VisualElement sceneRow = rootView.Query<VisualElement>("LiveMLLRow").First();
            sceneRow.EnableInClassList("ondemand-" + data.id, true);
            labelSceneName.style.display = DisplayStyle.None;
            onDemandName.Query<Label>("LiveMLLRODNText").First().text = data.title;
            onDemandName.Query<Label>("LiveMLLRODNTime").First().text = data.page_duration;
            onDemandName.style.display = DisplayStyle.Flex;

            Label labelSlNameText = rootView.Query<Label>("LiveMLLRMContent").First();
            labelSlNameText.text = data.content;


            rootView.Query<VisualElement>("LiveMLLRMain").First().RegisterCallback<ClickEvent, SceneData>(livingOndemandClick, data);
            //播放暂停按钮点击
            rootView.Query<VisualElement>("LiveMLLRPMask").First().RegisterCallback<ClickEvent, SceneData>(livingOndemandPlayClick, data);

            //生成配置信息
            string studioId = PlayerPrefs.GetString("studio_id");
            string pageId = data.id;
            StudioSrv.getOnDemandSceneConfig(studioId, pageId, response =>
            {
                Debug.Log("====== ondemand response.Text: " + response.Text + " ======");
                ResultData<OnDemandData> resultData = JsonUtility.FromJson<ResultData<OnDemandData>>(response.Text);
                // Unlike the type "" branch, a nonzero code here shows the server's message to the
                // user.
                if (resultData.code == 0)
                {
                    if (resultData.data.oncmd == "1")
                    {
                        rootView.Query<VisualElement>("LiveMLLRAi").First().style.display = DisplayStyle.Flex;
                    }
                }
                else
                {
                    Toast.ShowDialog("提示", resultData.message);
                }
            });
        }

        //设置视频合成图片
        rootView.Query<Label>("LiveMLLRMCIconDef").First().EnableInClassList("scene-compose-" + data.id + "-def", true);
        // sceneListComposeChange searches the whole view by name and class, so these per-page
        // classes let it find this row's two compose icons by page id.
        rootView.Query<Label>("LiveMLLRMCIconSeled").First().EnableInClassList("scene-compose-" + data.id + "-seled", true);

        //设置语音和脚本的显示，为2时隐藏脚本显示语音
        Label LiveMLLRMContent = rootView.Query<Label>("LiveMLLRMContent").First();
        // Both elements are reset first, so a row reused through UpdateSceneView switches back
        // correctly when voice_type changes.
        LiveMLLRMContent.style.display = DisplayStyle.Flex;
        VisualElement LiveMLLRMVoice = rootView.Query<VisualElement>("LiveMLLRMVoice").First();
        LiveMLLRMVoice.style.display = DisplayStyle.None;
        if (data.voice_type == "2")
        {
            LiveMLLRMContent.style.display = DisplayStyle.None;
            LiveMLLRMVoice.style.display = DisplayStyle.Flex;
        }

        UILocalization.RefreshText(rootView);
        UILocalization.RefreshImage(rootView);
    }

    /// <summary>
    /// Picks the "0" list for page_type "0" and the "1" list for any other value. It returns the
    /// first child whose LiveMLLRow tooltip equals data.id, the value setData stamped on the row.
    /// </summary>
    private VisualElement GetSceneEle(SceneData data)
    {
        VisualElement ele = null;
        if (data.page_type == "0")
        {
            ele = rootView.Query<VisualElement>("LiveMLList").First();
        }
        else
        {
            ele = rootView.Query<VisualElement>("LiveMLOnList").First();
        }

        foreach (VisualElement child in ele.Children())
        {
            VisualElement visualElement = child.Q<VisualElement>("LiveMLLRow");
            if (visualElement.tooltip == data.id)
            {
                return child;
            }
        }
        return null;
    }

    /// <summary>
    /// Handles a press on a row's main area. The right button (1) opens the row menu and the middle
    /// button (2) does nothing. Any other button stores page_id and voice type and resets the
    /// script tab. When the area's tooltip is "main", it also selects the row, fills the read-only
    /// script panel, rebuilds the canvas from the page's units and highlights the page's
    /// background.
    /// </summary>
    public void pointerHandle(PointerDownEvent evt, SceneData data)
    {
        // StopPropagation keeps the press away from parent handlers. The dropdown mask is shown
        // for every button.
        evt.StopPropagation();
        CommonUtil.LogInfo(string.Format("pointerHandle page_id:{0} evt:{1} content:{2}", data.id, evt.button, data.content));
        rootView.Query<VisualElement>("LiveScriptDropdownWrapMask").First().style.display = DisplayStyle.Flex;

        //总数据刷新
        data = GetScene(data.id);

        // data is replaced by the list entry with the same id, so the id must be in one of the
        // lists. The row is then found from that entry.
        VisualElement visualElement = GetSceneEle(data);
        // 右键出菜单
        if (evt.button == 1)
        {
            visualElement.Q<VisualElement>("LiveMLLRMMenu").style.display = DisplayStyle.Flex;
            return;
        }
        else if (evt.button == 2)
        {
            return;
        }

        // These PlayerPrefs keys hold the current page; sceneScriptComposeChange reads both of
        // them.
        PlayerPrefs.SetString("page_id", data.id);
        PlayerPrefs.SetString("studio_voice_type", data.voice_type);
        // 更改脚本条内容与显示状态
        RoomController.Instance.scriptTabInit();
        // UpdateSceneCapture is set on every left press, even when the tooltip check below skips
        // the canvas rebuild.
        UnitSrv.UpdateSceneCapture = true;
        if (visualElement.Q<VisualElement>("LiveMLLRMain").tooltip == "main")
        {
            if (data.text_type == "1")
            {
                RoomController.Instance.changeScriptDropdown(data.text_type, "纯文本格式");
            }
            else
            {
                RoomController.Instance.changeScriptDropdown(data.text_type, "带时间格式的文本");
            }

            // Both page types clear the active class in both lists first, so the previously
            // selected row in either list loses it before this row gains it.
            if (data.page_type == "0")
            {
                CancelSceneSelcet("LiveMLList");
                CancelSceneSelcet("LiveMLOnList");
                visualElement.Q<VisualElement>("LiveMLLRMain").EnableInClassList("live-scene-row-active", true);
            }
            else if (data.page_type == "1")
            {
                CancelSceneSelcet("LiveMLList");
                CancelSceneSelcet("LiveMLOnList");
                visualElement.Q<VisualElement>("LiveMLLRMain").EnableInClassList("live-scene-row-active", true);
            }


            // The title comes from the row's label, so an untitled "0" row shows its generated
            // number here.
            string sceneTitle = visualElement.Q<Label>("LiveMLLRName").text;
            rootView.Query<Label>("BroadcastDWMRSTitle").First().text = sceneTitle + "脚本";
            rootView.Query<VisualElement>("BroadcastDWMRSMaskWrap").First().style.display = DisplayStyle.Flex;
            rootView.Query<Label>("BroadcastDWMRSBBtn2").First().style.display = DisplayStyle.Flex;
            rootView.Query<Label>("BroadcastDWMRSBBtn").First().style.display = DisplayStyle.None;
            rootView.Query<TextField>("BroadcastDWMRSContent").First().isReadOnly = true;
            rootView.Query<TextField>("BroadcastDWMRSContent").First().value = data.content;
            //右侧工具Tab选中更改
            Singleton<EventManager>.Instance.Send("UIBaseEvent", new object[] { UIBaseEventType.LiveRightTabChange, "script" });

            //背景图和数字人初始化

            UICanvasManagerInit.Instance.ResetScene();
            //子单元加载
            int unitCount = 0;
            // Units other than types "8" and "1" are keyed by zero-padded hierarchy plus id, so
            // sorting the keys as strings orders them by layer. Hierarchies 2 and 10 give "002-"
            // and "010-", which sort in number order, while plain "10" would sort before "2". The
            // padding keeps this order only for values up to 999.
            List<string> tmpKeys = new List<string>();
            Dictionary<string, UnitData> tmpDic = new Dictionary<string, UnitData>();
            // Stays -1 unless the page has a type "1" unit; with several, the last one loaded
            // decides. FindIndex also gives -1 when that material is not in imgList.
            int backGorundIndex = -1;
            // A page missing from PageUnitList leaves the canvas empty after ResetScene. Only the
            // highlight loop below then runs.
            if (UnitSrv.PageUnitList.ContainsKey(data.id))
            {
                foreach (KeyValuePair<string, string> kv in UnitSrv.PageUnitList[data.id])
                {
                    unitCount++;
                    UnitData unit = UnitSrv.getUnit(kv.Key);
                    // Units whose studio_page_id differs from the page are counted but not loaded.
                    if (unit.studio_page_id == data.id)
                    {
                        if (unit.unit_type != "8" && unit.unit_type != "1")
                        {
                            // int.Parse throws on a hierarchy that is not an integer, and
                            // Dictionary.Add throws on a repeated key.
                            tmpKeys.Add(int.Parse(unit.attr.hierarchy).ToString("D3") + "-" + unit.id);
                            tmpDic.Add(int.Parse(unit.attr.hierarchy).ToString("D3") + "-" + unit.id, unit);
                        }
                        if (unit.unit_type == "1")
                        {
                            UICanvasManagerInit.Instance.LoadModuleData(unit, true);
                            // A background unit is loaded at once rather than queued for sorting,
                            // and its material's position in imgList is kept for the highlight
                            // below.
                            backGorundIndex = Array.FindIndex(ImgBgListController.Instance.imgList, img => img.attr.mat_id == unit.attr.mat_id);
                        }
                    }
                }
                tmpKeys.Sort();
                foreach (string key in tmpKeys)
                {
                    UnitData unitData = tmpDic[key];
                    // 如果是数字人，需要用公共数字人替换
                    if (unitData.unit_type == "9")
                    {
                        // The scene's own type "9" unit is never loaded. If aihumanUnit exists, it
                        // takes that unit's layer and relate_unit_id and is only re-ordered among
                        // its siblings. If aihumanUnit is null, nothing is done for the unit.
                        if (aihumanUnit != null)
                        {
                            aihumanUnit.attr.hierarchy = unitData.attr.hierarchy;
                            aihumanUnit.relate_unit_id = unitData.id;
                            UICanvasManagerInit.Instance.SetSiblingIndex(aihumanUnit);
                        }
                    }
                    else
                    {
                        UICanvasManagerInit.Instance.LoadModuleData(unitData, true);
                    }
                    Debug.Log("Scene Unit Load=> id:" + unitData.id + ",type:" + unitData.unit_type + ",hierarchy:" + unitData.attr.hierarchy);
                }
            }
            var ModuleContainer = rootView.Query<ScrollView>("BroadcastDWMBList").First();
            // The first child of BroadcastDWMBList is skipped, so imgList entry k maps to child k
            // + 1: a backGorundIndex of 2 highlights child 3. Children before the match lose the
            // active class, and the loop stops at the match. With backGorundIndex -1, every child
            // after the first is cleared and none is highlighted.
            unitCount = -1;
            foreach (var imgItem in ModuleContainer.Children())
            {
                unitCount++;
                if (unitCount == 0)
                {
                    continue;
                }
                imgItem.Query<VisualElement>("BroadcastDWMBLAWRImg").First().EnableInClassList("img100-active", false);
                if (unitCount == backGorundIndex + 1)
                {
                    imgItem.Query<VisualElement>("BroadcastDWMBLAWRImg").First().EnableInClassList("img100-active", true);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Selects the first live scene without a click. It stores the page keys, sets the script
    /// panel, rebuilds the canvas from the page's units, and highlights the matching vman,
    /// presenter, own-presenter and background entries. With no live scenes it does nothing.
    /// </summary>
    public void selectFirstScene()
    {
        CommonUtil.LogInfo("selectFirstScene");
        if (liveSceneList.Count == 0)
        {
            return;
        }
        SceneData sceneData = liveSceneList[0];
        PlayerPrefs.SetString("page_id", sceneData.id);
        PlayerPrefs.SetString("studio_voice_type", sceneData.voice_type);
        RoomController.Instance.scriptTabInit();
        if (sceneData.text_type == "1")
        {
            RoomController.Instance.changeScriptDropdown(sceneData.text_type, "纯文本格式");
        }
        else
        {
            RoomController.Instance.changeScriptDropdown(sceneData.text_type, "带时间格式的文本");
        }

        //选中样式
        var ModuleContainer = rootView.Query<ScrollView>("LiveMLList").First();
        // The loop sets the active class on the first child and clears it from the rest, except
        // the last child, which is the kept tail. With two rows plus the tail, child 1 is set,
        // child 2 is cleared and child 3 is untouched. Rows in LiveMLOnList keep any active class
        // they had.
        int liveSceneCount = ModuleContainer.childCount;
        int moduleIndex = 1;
        foreach (var imgItem in ModuleContainer.Children())
        {
            if (moduleIndex == 1)
            {
                imgItem.Q<VisualElement>("LiveMLLRMain").EnableInClassList("live-scene-row-active", true);
            }
            else if (moduleIndex < liveSceneCount)
            {
                imgItem.Q<VisualElement>("LiveMLLRMain").EnableInClassList("live-scene-row-active", false);
            }
            moduleIndex++;
        }

        // The title is fixed rather than read from the row, so a titled first scene still shows
        // this text.
        rootView.Query<Label>("BroadcastDWMRSTitle").First().text = "场景1脚本";
        rootView.Query<TextField>("BroadcastDWMRSContent").First().value = sceneData.content;

        rootView.Query<VisualElement>("BroadcastDWMRSMaskWrap").First().style.display = DisplayStyle.Flex;
        rootView.Query<Label>("BroadcastDWMRSBBtn2").First().style.display = DisplayStyle.Flex;
        rootView.Query<Label>("BroadcastDWMRSBBtn").First().style.display = DisplayStyle.None;
        rootView.Query<TextField>("BroadcastDWMRSContent").First().isReadOnly = true;
        //右侧工具Tab选中更改
        Singleton<EventManager>.Instance.Send("UIBaseEvent", new object[] { UIBaseEventType.LiveRightTabChange, "script" });

        //背景图和数字人初始化

        UICanvasManagerInit.Instance.ResetScene();
        int unitCount = 0;
        List<string> tmpKeys = new List<string>();
        Dictionary<string, UnitData> tmpDic = new Dictionary<string, UnitData>();
        // PageUnitList is indexed without a ContainsKey check, so the first live scene must
        // already be registered through initPageUnitList, as Init does for every page. Type "8" is
        // skipped and type "1" loads at once. The rest are sorted by padded layer key as in
        // pointerHandle, but without the studio_page_id filter.
        foreach (KeyValuePair<string, string> kv in UnitSrv.PageUnitList[sceneData.id])
        {
            UnitData unitData = UnitSrv.getUnit(kv.Key);
            if (unitData.unit_type == "8")
            {
                continue;
            }
            if (unitData.unit_type != "1")
            {
                unitCount++;
                tmpKeys.Add(int.Parse(unitData.attr.hierarchy).ToString("D3") + "-" + unitData.id);
                tmpDic.Add(int.Parse(unitData.attr.hierarchy).ToString("D3") + "-" + unitData.id, unitData);
            }
            else
            {
                UICanvasManagerInit.Instance.LoadModuleData(unitData, true);
            }
        }
        tmpKeys.Sort();
        foreach (string key in tmpKeys)
        {
            UnitData unitData = tmpDic[key];
            if (unitData.unit_type == "9")
            {
                if (aihumanUnit != null)
                {
                    // As pointerHandle, this updates the shared presenter in place with the
                    // scene's layer.
                    aihumanUnit.attr.hierarchy = unitData.attr.hierarchy;
                    aihumanUnit.relate_unit_id = unitData.id;
                    UICanvasManagerInit.Instance.UpdateModuleData(aihumanUnit);
                }
            }
            else
            {
                UICanvasManagerInit.Instance.LoadModuleData(tmpDic[key], true);
            }
        }

        //背景图和数字人选中
        int vmanListIndex = -1;
        // Each index stays -1 when there is no match. The highlight loops compare child positions
        // with these indexes, so -1 clears every child and highlights none.
        int backgroundIndex = -1;
        int vmanIndex = -1;
        string backgroundMatId = "";
        // vmanListIndex becomes the position of vmanUnit's material in the vman list. It stays
        // -1 when there is no match, so nothing is highlighted.
        if (vmanUnit != null)
        {
            string vmanMatId = vmanUnit.attr.mat_id;
            foreach (VManData vd in VManListController.Instance.vmanList)
            {
                vmanIndex++;
                if (vd.id == vmanMatId)
                {
                    vmanListIndex = vmanIndex;
                    break;
                }
            }
        }

        // The last type "1" unit on the page supplies the background material.
        foreach (KeyValuePair<string, string> kv in UnitSrv.PageUnitList[sceneData.id])
        {
            var unit = UnitSrv.getUnit(kv.Key);
            if (unit.unit_type == "1")
            {
                backgroundMatId = unit.attr.mat_id;
            }
        }
        vmanIndex = 0;
        // backgroundIndex is the position of that material in the image list. With duplicates the
        // last match wins, because this loop does not break.
        if (ImgBgListController.Instance.imgList != null && ImgBgListController.Instance.imgList.Length > 0)
        {
            foreach (UnitData imgItem in ImgBgListController.Instance.imgList)
            {
                if (imgItem.attr.mat_id == backgroundMatId)
                {
                    backgroundIndex = vmanIndex;
                }
                vmanIndex++;
            }
        }


        unitCount = -1;
        // Unlike BroadcastDWMBList, this list has no leading child to skip: child n matches
        // vmanList entry n.
        foreach (VisualElement imgBgItem in rootView.Query<ScrollView>("BroadcastDWMRList").First().Children())
        {
            unitCount = unitCount + 1;
            imgBgItem.Query<VisualElement>("BroadcastDWMRLRImg").First().EnableInClassList("img100-active", false);
            if (unitCount == vmanListIndex)
            {
                imgBgItem.Query<VisualElement>("BroadcastDWMRLRImg").First().EnableInClassList("img100-active", true);
            }
        }

        // The presenter highlight compares aihumanUnit's material with aihumanList, using the same
        // -1 for no match.
        int avatarIndex = -1;
        vmanIndex = -1;
        if (aihumanUnit != null)
        {
            string avatarMatId = aihumanUnit.attr.mat_id;
            foreach (AihumanData imgItem in AihumanListController.Instance.aihumanList)
            {
                vmanIndex++;
                if (imgItem.id == avatarMatId)
                {
                    avatarIndex = vmanIndex;
                    break;
                }
            }
        }
        unitCount = -1;
        foreach (VisualElement imgBgItem in rootView.Query<ScrollView>("LiveAihumanList").First().Children())
        {
            unitCount = unitCount + 1;
            imgBgItem.Query<VisualElement>("BroadcastDWMRLRImg").First().EnableInClassList("img100-active", false);
            if (unitCount == avatarIndex)
            {
                imgBgItem.Query<VisualElement>("BroadcastDWMRLRImg").First().EnableInClassList("img100-active", true);
            }
        }

        //我的数字人选中
        if (AihumanListController.Instance.myAihumanList.Length > 0)
        {
            // The same search runs on myAihumanList only when that list is non-empty. The UI pass
            // sits inside try, so a failure there is logged and the background highlight below
            // still runs.
            int myAvatarIndex = -1;
            vmanIndex = -1;
            if (aihumanUnit != null)
            {
                string avatarMatId = aihumanUnit.attr.mat_id;
                foreach (AihumanData imgItem in AihumanListController.Instance.myAihumanList)
                {
                    vmanIndex++;
                    if (imgItem.id == avatarMatId)
                    {
                        myAvatarIndex = vmanIndex;
                        break;
                    }
                }
            }

            try
            {
                unitCount = -1;
                foreach (VisualElement imgBgItem in rootView.Query<ScrollView>("LiveMyAimanList").First().Children())
                {
                    unitCount = unitCount + 1;
                    imgBgItem.Query<VisualElement>("BroadcastDWMRLRImg").First().EnableInClassList("img100-active", false);
                    if (unitCount == myAvatarIndex)
                    {
                        imgBgItem.Query<VisualElement>("BroadcastDWMRLRImg").First().EnableInClassList("img100-active", true);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        // Uses the same first-child offset as pointerHandle: a backgroundIndex of k highlights
        // child k + 1.
        ModuleContainer = rootView.Query<ScrollView>("BroadcastDWMBList").First();
        unitCount = -1;
        foreach (var imgItem in ModuleContainer.Children())
        {
            unitCount++;
            if (unitCount == 0)
            {
                continue;
            }
            imgItem.Query<VisualElement>("BroadcastDWMBLAWRImg").First().EnableInClassList("img100-active", false);
            if (unitCount == backgroundIndex + 1)
            {
                imgItem.Query<VisualElement>("BroadcastDWMBLAWRImg").First().EnableInClassList("img100-active", true);
                break;
            }
        }
    }

    /// <summary>
    /// Loads one page's units into UnitSrv. Type "8" is skipped and type "1" is stored at once. The
    /// first type "9" seen while aihumanId is empty becomes the shared presenter, and type "13"
    /// also starts a fetch of its questions. The other units are collected, sorted by padded layer
    /// key, renumbered from 0 and stored. Each call adds one to sceneLoadCount when its response
    /// arrives, even if processing threw.
    /// </summary>
    public async void initSceneUnit(string page_id)
    {
        Debug.Log("------ initSceneUnit ------");
        // entryData录入场景信息
        string studio_id = PlayerPrefs.GetString("studio_id");
        Dictionary<string, UnitData> tmpDic = new Dictionary<string, UnitData>();
        List<string> tmpList = new List<string>();

        // The page request starts only after the timer sees UnitSrv.UnitAttrChangeList empty.
        GameObject.Find("PromiseEvent").GetComponent<PromiseEvent>().PromiseTimer.WaitUntil((timeData) =>
        {
            return UnitSrv.UnitAttrChangeList.Count <= 0;
        }).Then(() =>
            {
                StudioSrv.pageUnitList(studio_id, page_id, response =>
                {
                    Debug.Log("initSceneUnit:" + response.Text);
                    ResultData<UnitData[]> pageUnitData = JsonUtility.FromJson<ResultData<UnitData[]>>(response.Text);

                    try
                    {

                        foreach (UnitData tdata in pageUnitData.data)
                        {
                            if (tdata.unit_type == "8")
                            {
                                continue;
                            }
                            if (tdata.unit_type == "1")
                            {
                                UnitSrv.setUnit(tdata);
                            }
                            else
                            {

                                if (tdata.unit_type == "9")
                                {


                                    // Type 1 is sent for every presenter unit, and type 3 follows
                                    // when its material is one of the user's own presenters. The
                                    // last event received therefore tells which case applies.
                                    Singleton<EventManager>.Instance.Send("UIBaseEvent", new object[] { UIBaseEventType.ChangeVManType, 1 });

                                    foreach (AihumanData tmpAihuman in AihumanListController.Instance.myAihumanList)
                                    {
                                        if (tmpAihuman.id == tdata.attr.mat_id)
                                        {
                                            Singleton<EventManager>.Instance.Send("UIBaseEvent", new object[] { UIBaseEventType.ChangeVManType, 3 });
                                            break;
                                        }
                                    }

                                    Debug.Log("aihumanUnit: initSceneUnit：" + JsonUtility.ToJson(tdata));
                                    // Only the first presenter becomes the shared one. Later type
                                    // "9" units are still queued for layering but do not replace
                                    // it. Init clears aihumanId, so a reload chooses again.
                                    if (aihumanId == "")
                                    {
                                        AihumanId = tdata.id;
                                        aihumanUnit = tdata.clone();
                                        // The clone plays a local video file named from the
                                        // material id under persistentDataPath, with local type 2
                                        // and looping. relate_unit_id points back to the source
                                        // unit.
                                        aihumanUnit.mat_localpath = "file:///" + Application.persistentDataPath + "/aihuman/figure_" + tdata.attr.mat_id + ".mp4";
                                        aihumanUnit.mat_localtype = 2;
                                        aihumanUnit.mat_localLoop = true;
                                        aihumanUnit.relate_unit_id = tdata.id;
                                        // A mat_type of "0" or empty shows the
                                        // unsupported-presenter warning and hides LiveMLTTitle2.
                                        // With studio_type 2 it also shows only top-bar button 2
                                        // instead of buttons 0 and 1.
                                        if (aihumanUnit.attr.mat_type == "0" || aihumanUnit.attr.mat_type == "")
                                        {
                                            rootView.Q<Label>("LiveMLTTitle2").style.visibility = Visibility.Hidden;
                                            Toast.ShowDialog("提示", "旧版本数字人已不再支持，如继续运行将会出现问题，请选择新的数字人进行替换后运行");
                                        }
                                        else
                                        {
                                            rootView.Q<Label>("LiveMLTTitle2").style.visibility = Visibility.Visible;
                                        }
                                        if ((aihumanUnit.attr.mat_type == "0" || aihumanUnit.attr.mat_type == "") && RoomController.Instance.RoomInfo.studio_type == 2)
                                        {
                                            RoomController.Instance.topBar.ShowBtn(0, false);
                                            RoomController.Instance.topBar.ShowBtn(1, false);
                                            RoomController.Instance.topBar.ShowBtn(2, true);
                                        }
                                        else
                                        {
                                            RoomController.Instance.topBar.ShowBtn(0, true);
                                            RoomController.Instance.topBar.ShowBtn(1, true);
                                            RoomController.Instance.topBar.ShowBtn(2, false);
                                        }
                                        // UnitSrv stores the source unit, while the clone is what
                                        // goes onto the canvas.
                                        UnitSrv.setUnit(tdata);
                                        Debug.Log("tmpUnit 0 aihumanUnit:" + JsonUtility.ToJson(aihumanUnit));
                                        UICanvasManagerInit.Instance.LoadModuleData(aihumanUnit, true);
                                    }
                                    tmpList.Add(int.Parse(tdata.attr.hierarchy).ToString("D3") + "-" + tdata.id);
                                    tmpDic[int.Parse(tdata.attr.hierarchy).ToString("D3") + "-" + tdata.id] = tdata;
                                }
                                else if (tdata.unit_type == "13")
                                {
                                    // The questions arrive later in their own callback and are
                                    // keyed by unit id. The unit itself is collected at once, like
                                    // the others.
                                    QAPKSrv.pkInfo(studio_id, tdata.id, res =>
                                    {
                                        ResultData<PKQuestion[]> resultData = JsonUtility.FromJson<ResultData<PKQuestion[]>>(res.Text);
                                        Debug.Log("pkInfo: studio_id:" + studio_id + " ,unit_id:" + tdata.id + " :" + res.Text);
                                        if (resultData.code == 0)
                                        {
                                            RoomController.Instance.PKQuestionList[tdata.id] = new List<PKQuestion>(resultData.data);
                                        }
                                        else
                                        {
                                            Debug.LogError("pk信息获取失败");
                                        }
                                    });
                                    string index = int.Parse(tdata.attr.hierarchy).ToString("D3");
                                    tmpDic[index + "-" + tdata.id] = tdata;
                                    tmpList.Add(index + "-" + tdata.id);
                                }
                                else
                                {
                                    string index = int.Parse(tdata.attr.hierarchy).ToString("D3");
                                    tmpDic[index + "-" + tdata.id] = tdata;
                                    tmpList.Add(index + "-" + tdata.id);
                                }
                            }
                        }

                        // After sorting, each hierarchy is rewritten to the unit's sorted
                        // position. Layers "5", "2" and "10" give keys 005, 002 and 010, which
                        // sort as 002, 005, 010 and get hierarchies 0, 1 and 2. tmpList and tmpDic
                        // belong to this call, so only this page's units are renumbered.
                        tmpList.Sort();
                        int realIndex = 0;
                        foreach (string key in tmpList)
                        {
                            Debug.Log("scene hierarchy index:" + realIndex + " tkey:" + key);
                            UnitData tmpUnidata = tmpDic[key];
                            tmpUnidata.attr.hierarchy = realIndex + "";
                            UnitSrv.setUnit(tmpUnidata);
                            realIndex++;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                        Toast.ShowDialog("网络错误", "网络连接异常，需重新进入直播间", false, () =>
                        {
                            MainContainer.Instance.viewSwitch("liveDetail");
                        });
                    }
                    // This line sits outside the try, so a failed page still counts toward the
                    // total that Update waits for.
                    sceneLoadCount++;

                });
            });
    }

    /// <summary>
    /// Loads the units of every page with one request, using the same per-type rules as
    /// initSceneUnit but storing units without renumbering their hierarchy. sceneLoadCount restarts
    /// at 0 and rises once per page in a code 0 response. Update can then set IsInit once it
    /// reaches sceneCount.
    /// </summary>
    public async void initAllSceneUnit()
    {
        Debug.Log("------ initAllSceneUnit ------");
        sceneLoadCount = 0;
        // entryData录入场景信息
        string studio_id = PlayerPrefs.GetString("studio_id");
        // tmpList and tmpDic are created once per call, not once per page. Each page's
        // sort-and-store pass therefore stores again the units collected from earlier pages.
        Dictionary<string, UnitData> tmpDic = new Dictionary<string, UnitData>();
        List<string> tmpList = new List<string>();

        GameObject.Find("PromiseEvent").GetComponent<PromiseEvent>().PromiseTimer.WaitUntil((timeData) =>
        {
            return UnitSrv.UnitAttrChangeList.Count <= 0;
        }).Then(() =>
            {


                SceneSrv.getPageUnitAll(studio_id, response =>
                {
                    Debug.Log("initAllSceneUnit:" + response.Text);
                    ResultData<SceneData[]> pageUnitResultData = JsonUtility.FromJson<ResultData<SceneData[]>>(response.Text);
                    if (pageUnitResultData.code == 0)
                    {
                        foreach (SceneData pageUnitData in pageUnitResultData.data)
                        {
                            // Each page has its own try: one bad page shows the error dialog
                            // without stopping the others, and it is still counted.
                            try
                            {
                                // A page with a null or empty unit_list is counted but changes
                                // nothing.
                                if (pageUnitData.unit_list != null && pageUnitData.unit_list.Length > 0)
                                {
                                    foreach (UnitData tdata in pageUnitData.unit_list)
                                    {
                                        if (tdata.unit_type == "8")
                                        {
                                            continue;
                                        }
                                        if (tdata.unit_type == "1")
                                        {
                                            UnitSrv.setUnit(tdata);
                                        }
                                        else
                                        {
                                            if (tdata.unit_type == "9")
                                            {


                                                Singleton<EventManager>.Instance.Send("UIBaseEvent", new object[] { UIBaseEventType.ChangeVManType, 1 });

                                                foreach (AihumanData tmpAihuman in AihumanListController.Instance.myAihumanList)
                                                {
                                                    if (tmpAihuman.id == tdata.attr.mat_id)
                                                    {
                                                        Singleton<EventManager>.Instance.Send("UIBaseEvent", new object[] { UIBaseEventType.ChangeVManType, 3 });
                                                        break;
                                                    }
                                                }

                                                Debug.Log("aihumanUnit: initSceneUnit：" + JsonUtility.ToJson(tdata));
                                                if (aihumanId == "")
                                                {
                                                    AihumanId = tdata.id;
                                                    aihumanUnit = tdata.clone();
                                                    aihumanUnit.mat_localpath = "file:///" + Application.persistentDataPath + "/aihuman/figure_" + tdata.attr.mat_id + ".mp4";
                                                    aihumanUnit.mat_localtype = 2;
                                                    aihumanUnit.mat_localLoop = true;
                                                    aihumanUnit.relate_unit_id = tdata.id;
                                                    if (aihumanUnit.attr.mat_type == "0" || aihumanUnit.attr.mat_type == "")
                                                    {
                                                        rootView.Q<Label>("LiveMLTTitle2").style.visibility = Visibility.Hidden;
                                                        Toast.ShowDialog("提示", "旧版本数字人已不再支持，如继续运行将会出现问题，请选择新的数字人进行替换后运行");
                                                    }
                                                    else
                                                    {
                                                        rootView.Q<Label>("LiveMLTTitle2").style.visibility = Visibility.Visible;
                                                    }
                                                    if ((aihumanUnit.attr.mat_type == "0" || aihumanUnit.attr.mat_type == "") && RoomController.Instance.RoomInfo.studio_type == 2)
                                                    {
                                                        RoomController.Instance.topBar.ShowBtn(0, false);
                                                        RoomController.Instance.topBar.ShowBtn(1, false);
                                                        RoomController.Instance.topBar.ShowBtn(2, true);
                                                    }
                                                    else
                                                    {
                                                        RoomController.Instance.topBar.ShowBtn(0, true);
                                                        RoomController.Instance.topBar.ShowBtn(1, true);
                                                        RoomController.Instance.topBar.ShowBtn(2, false);
                                                    }
                                                    UnitSrv.setUnit(tdata);
                                                    Debug.Log("tmpUnit 0 aihumanUnit:" + JsonUtility.ToJson(aihumanUnit));
                                                    UICanvasManagerInit.Instance.LoadModuleData(aihumanUnit, true);
                                                }
                                                tmpList.Add(int.Parse(tdata.attr.hierarchy).ToString("D3") + "-" + tdata.id);
                                                tmpDic[int.Parse(tdata.attr.hierarchy).ToString("D3") + "-" + tdata.id] = tdata;
                                            }
                                            else if (tdata.unit_type == "13")
                                            {
                                                QAPKSrv.pkInfo(studio_id, tdata.id, res =>
                                                {
                                                    ResultData<PKQuestion[]> resultData = JsonUtility.FromJson<ResultData<PKQuestion[]>>(res.Text);
                                                    Debug.Log("pkInfo: studio_id:" + studio_id + " ,unit_id:" + tdata.id + " :" + res.Text);
                                                    if (resultData.code == 0)
                                                    {
                                                        RoomController.Instance.PKQuestionList[tdata.id] = new List<PKQuestion>(resultData.data);
                                                    }
                                                    else
                                                    {
                                                        Debug.LogError("pk信息获取失败");
                                                    }
                                                });
                                                string index = int.Parse(tdata.attr.hierarchy).ToString("D3");
                                                tmpDic[index + "-" + tdata.id] = tdata;
                                                tmpList.Add(index + "-" + tdata.id);
                                            }
                                            else
                                            {
                                                string index = int.Parse(tdata.attr.hierarchy).ToString("D3");
                                                tmpDic[index + "-" + tdata.id] = tdata;
                                                tmpList.Add(index + "-" + tdata.id);
                                            }
                                        }
                                    }
                                    tmpList.Sort();
                                    int realIndex = 0;
                                    foreach (string key in tmpList)
                                    {
                                        Debug.Log("scene hierarchy index:" + realIndex + " tkey:" + key);
                                        UnitSrv.setUnit(tmpDic[key]);
                                        realIndex++;
                                    }

                                }
                            }
                            catch (Exception e)
                            {
                                CommonUtil.LogError(e.ToString());
                                Toast.ShowDialog("网络错误", "网络连接异常，需重新进入直播间", false, () =>
                               {
                                   MainContainer.Instance.viewSwitch("liveDetail");
                               });
                            }
                            sceneLoadCount++;
                        }

                    }
                    else
                    {
                        // With a nonzero code only the message is shown, and this call adds
                        // nothing to sceneLoadCount.
                        Toast.ShowDialog("提示", pageUnitResultData.message);
                    }
                });

            });
    }

    /// <summary>
    /// Hides the row menu when the pointer leaves the main area. The menu is found among the
    /// siblings of the event's target.
    /// </summary>
    private void mouseLeaveHandle(MouseLeaveEvent evt, SceneData data)
    {
        evt.StopPropagation();
        var targetEle = evt.target as VisualElement;
        targetEle.parent.Query<VisualElement>("LiveMLLRMMenu").First().style.display = DisplayStyle.None;
    }

    /// <summary>
    /// Copies the scene the row menu belongs to; the server creates the new page from page_id. On
    /// code 0 the copy joins the list for the original's page_type, with sort_index equal to that
    /// list's length, and its row goes just before the kept tail. With three "0" scenes, the copy
    /// gets sort_index 3 and child index 3. Its unit list and units are then loaded.
    /// </summary>
    private void copyHandle(ClickEvent evt, SceneData data)
    {
        evt.StopPropagation();
        Debug.Log("添加场景-复制模板");
        //关闭菜单
        (evt.target as VisualElement).parent.Query<VisualElement>("LiveMLLRMMenu").First().style.display = DisplayStyle.None;

        // The timeout here is 3 seconds, against 10 for the list request in Init, and errors are
        // only logged.
        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/createStudioPage",
            Method = "POST",
            Timeout = 3,
            Headers = new Dictionary<string, string> {
                {"Token", PlayerPrefs.GetString("token")}
            },
            SimpleForm = new Dictionary<string, string>{
                { "studio_id", PlayerPrefs.GetString("studio_id") },
                { "page_id", data.id },
            }
        };
        IPromise promise = RestClient.Request(req).Then(response =>
        {
            Debug.Log("copyHandle:" + response.Text);
            ResultData<SceneData> sceneEntryData = JsonUtility.FromJson<ResultData<SceneData>>(response.Text);
            if (sceneEntryData.code == 0)
            {
                VisualElement contentEle = rootView.Query<VisualElement>("LiveMLList").First();
                VisualElement contentOndemandEle = rootView.Query<VisualElement>("LiveMLOnList").First();
                VisualTreeAsset uxmlAsset1 = Resources.Load<VisualTreeAsset>("UI/Uxml/SceneList");
                TemplateContainer templateContainer = uxmlAsset1.Instantiate();
                if (data.page_type == "0")
                {
                    sceneEntryData.data.sort_index = liveSceneList.Count;
                    liveSceneList.Add(sceneEntryData.data);
                    setData(templateContainer, sceneEntryData.data);
                    contentEle.contentContainer.Insert(contentEle.childCount - 1, templateContainer);
                    CommonUtil.LogInfo(string.Format("copyHandle liveSceneList:{0}", liveSceneList.Count));
                }
                else if (data.page_type == "1")
                {
                    sceneEntryData.data.sort_index = demandSceneList.Count;
                    demandSceneList.Add(sceneEntryData.data);
                    setData(templateContainer, sceneEntryData.data);
                    contentOndemandEle.contentContainer.Insert(contentOndemandEle.childCount - 1, templateContainer);
                    CommonUtil.LogInfo(string.Format("copyHandle demandSceneList:{0}", demandSceneList.Count));
                }

                // initSceneUnit also raises sceneLoadCount; Update reads that counter only until
                // IsInit is set.
                PrintSceneIndex(data.page_type);
                //创建页面
                UnitSrv.initPageUnitList(sceneEntryData.data.id);
                //初始化页面数据
                initSceneUnit(sceneEntryData.data.id);
            }
            else if (sceneEntryData.code == 403)
            {
                MainContainer.Instance.viewSwitch("noMember");
            }
        });
        promise.Catch(err =>
        {
            CommonUtil.LogError("copyHandle err:" + err.Message + "\n" + err.StackTrace);
        });
    }

    /// <summary>
    /// Deletes the row's scene on the server. On code 0 it removes the scene from its list and the
    /// row from the view, then renumbers.
    /// </summary>
    private void delHandle(ClickEvent evt, SceneData data)
    {
        Debug.Log("delHandle:" + JsonUtility.ToJson(data));
        evt.StopPropagation();
        VisualElement targetEle = evt.target as VisualElement;
        targetEle.parent.Query<VisualElement>("LiveMLLRMMenu").First().style.display = DisplayStyle.None;

        if (data.page_type == "0")
        {
            int liveCount = rootView.Query<VisualElement>("LiveMLList").First().childCount;
            // A "0" list with two children holds one scene row plus the kept tail, so the only "0"
            // scene cannot be deleted. Scenes of page_type "1" have no such limit.
            if (liveCount == 2)
            {
                Debug.Log($"====== LiveMLList childCount: {liveCount} ======");
                Toast.ShowDialog("提示", "当前为直播间唯一场景，无法删除!");
                return;
            }
        }

        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/delStudioPage",
            Method = "POST",
            Timeout = 3,
            Headers = new Dictionary<string, string> {
                {"Token", PlayerPrefs.GetString("token")}
            },
            SimpleForm = new Dictionary<string, string>{
                { "studio_id", PlayerPrefs.GetString("studio_id") },
                { "page_id", data.id },
            }
        };
        IPromise promise = RestClient.Request(req).Then(response =>
        {
            ResultData<SceneData> resultData = JsonUtility.FromJson<ResultData<SceneData>>(response.Text);
            if (resultData.code == 0)
            {
                VisualElement contentEle = null;
                // RemoveAll drops every entry with this id, not just the first.
                if (data.page_type == "1")
                {
                    demandSceneList.RemoveAll(x => x.id == data.id);
                    contentEle = rootView.Query<VisualElement>("LiveMLOnList").First();
                }
                else
                {
                    liveSceneList.RemoveAll(x => x.id == data.id);
                    contentEle = rootView.Query<VisualElement>("LiveMLList").First();
                }

                // targetEle is the clicked menu item; its fourth ancestor is removed as the row.
                // This therefore depends on how deeply the template nests the menu.
                contentEle.contentContainer.Remove(targetEle.parent.parent.parent.parent);
                // Renumbering with refreshUI relabels untitled "0" rows. Deleting the first of
                // three untitled scenes gives the other two sort_index 0 and 1, labelled with 1
                // and 2. For page_type "1" only sort_index changes.
                CalcSceneIndex(data.page_type, true);
            }
            else if (resultData.code == 403)
            {
                MainContainer.Instance.viewSwitch("noMember");
            }
        });
        promise.Catch(err =>
        {
            CommonUtil.LogError("delHandle err:" + err.Message + "\n" + err.StackTrace);
        });
    }

    /// <summary>
    /// Creates an empty page from studio_id alone and adds it as copyHandle does. The row always
    /// goes into LiveMLList, while the list it joins follows the page_type the server returns.
    /// </summary>
    private void addSceneBlankClickHandle(ClickEvent evt)
    {
        evt.StopPropagation();
        Debug.Log("添加场景-空白模板");
        rootView.Query<VisualElement>("LiveMLLAMenu").First().style.display = DisplayStyle.None;
        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/createStudioPage",
            Method = "POST",
            Timeout = 3,
            Headers = new Dictionary<string, string> {
                {"Token", PlayerPrefs.GetString("token")}
            },
            SimpleForm = new Dictionary<string, string>{
                { "studio_id", PlayerPrefs.GetString("studio_id") },
            }
        };

        IPromise promise = RestClient.Request(req).Then(response =>
        {
            Debug.Log(response.Text);
            ResultData<SceneData> sceneEntryData = JsonUtility.FromJson<ResultData<SceneData>>(response.Text);
            if (sceneEntryData.code == 0)
            {
                VisualElement contentEle = rootView.Query<VisualElement>("LiveMLList").First();
                VisualTreeAsset uxmlAsset1 = Resources.Load<VisualTreeAsset>("UI/Uxml/SceneList");
                TemplateContainer templateContainer = uxmlAsset1.Instantiate();
                //赋值
                if (sceneEntryData.data.page_type == "0")
                {
                    sceneEntryData.data.sort_index = liveSceneList.Count;
                    liveSceneList.Add(sceneEntryData.data);
                }
                else if (sceneEntryData.data.page_type == "1")
                {
                    sceneEntryData.data.sort_index = demandSceneList.Count;
                    demandSceneList.Add(sceneEntryData.data);
                }
                PrintSceneIndex(sceneEntryData.data.page_type);
                setData(templateContainer, sceneEntryData.data);
                // setData runs after the scene is added to its list, so the sort_index it reads is
                // final.
                contentEle.contentContainer.Insert(contentEle.childCount - 1, templateContainer);
                //创建页面
                UnitSrv.initPageUnitList(sceneEntryData.data.id);
                //初始化页面数据
                initSceneUnit(sceneEntryData.data.id);
            }
            else if (sceneEntryData.code == 403)
            {
                MainContainer.Instance.viewSwitch("noMember");
            }
        });
        promise.Catch(err =>
        {
            CommonUtil.LogError("addSceneBlankClickHandle err:" + err.Message + "\n" + err.StackTrace);
        });
    }

    /// <summary>
    /// Copies the last "0" scene; with none, it shows a dialog and sends nothing. The menu is
    /// hidden only after that check, so an empty list leaves it open.
    /// </summary>
    private void addSceneCopyClickHandle(ClickEvent evt)
    {
        evt.StopPropagation();

        if (liveSceneList.Count == 0)
        {
            Toast.ShowDialog("操作失败", "没有可复制的场景");
            return;
        }
        SceneData lastElementData = liveSceneList[liveSceneList.Count - 1];

        Debug.Log("添加场景-复制上一个:" + JsonUtility.ToJson(lastElementData));
        rootView.Query<VisualElement>("LiveMLLAMenu").First().style.display = DisplayStyle.None;

        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/createStudioPage",
            Method = "POST",
            Timeout = 3,
            Headers = new Dictionary<string, string> {
                {"Token", PlayerPrefs.GetString("token")}
            },
            SimpleForm = new Dictionary<string, string>{
                { "studio_id", PlayerPrefs.GetString("studio_id") },
                { "page_id", lastElementData.id },
            }
        };
        IPromise promise = RestClient.Request(req).Then(response =>
        {
            Debug.Log("addSceneCopyClickHandle:" + response.Text);
            ResultData<SceneData> sceneEntryData = JsonUtility.FromJson<ResultData<SceneData>>(response.Text);
            if (sceneEntryData.code == 0)
            {
                VisualElement contentEle = rootView.Query<VisualElement>("LiveMLList").First();
                VisualTreeAsset uxmlAsset1 = Resources.Load<VisualTreeAsset>("UI/Uxml/SceneList");
                TemplateContainer templateContainer = uxmlAsset1.Instantiate();
                //赋值
                if (sceneEntryData.data.page_type == "0")
                {
                    sceneEntryData.data.sort_index = liveSceneList.Count;
                    liveSceneList.Add(sceneEntryData.data);
                }
                else if (sceneEntryData.data.page_type == "1")
                {
                    sceneEntryData.data.sort_index = demandSceneList.Count;
                    demandSceneList.Add(sceneEntryData.data);
                }

                PrintSceneIndex(sceneEntryData.data.page_type);
                setData(templateContainer, sceneEntryData.data);
                contentEle.contentContainer.Insert(contentEle.childCount - 1, templateContainer);
                //创建页面
                UnitSrv.initPageUnitList(sceneEntryData.data.id);
                //初始化页面数据
                initSceneUnit(sceneEntryData.data.id);

            }
            else if (sceneEntryData.code == 403)
            {
                MainContainer.Instance.viewSwitch("noMember");
            }
        });
        promise.Catch(err =>
        {
            CommonUtil.LogError("addSceneCopyClickHandle err:" + err.Message + "\n" + err.StackTrace);
        });
    }
    /// <summary>
    /// Polls the load state. While active is set and IsInit is not, it sets isInit once
    /// sceneLoadCount reaches sceneCount: with 4 pages and the bulk load done, sceneLoadCount is 4
    /// and the next call sets it. The presenter list is shown here only for a count of zero, which
    /// Init's own branch already covers.
    /// </summary>
    public void Update()
    {
        // 等待
        if (active && !isInit)
        {
            // 判断是否都加载完毕了
            if (sceneCount <= sceneLoadCount)
            {
                isInit = true;
                // 判断角色数量
                if (sceneCount <= 0)
                {
                    VManListController.Instance.vManShow();
                }
            }
        }
    }

    //计算场景顺序
    private void CalcSceneIndex(string page_type, bool refreahUI = false)
    {
        // Sets each scene's sort_index to its list position, so the reorder handlers and default
        // labels use the current order. With refreahUI for "0" scenes, it also rewrites each row's
        // name from the new index. Rows are matched by the tooltip id on their name label, and a
        // child is skipped when GetScene finds nothing for it.
        if (page_type == "0")
        {
            for (int i = 0; i < liveSceneList.Count; i++)
            {
                SceneData sceneData = liveSceneList[i];
                sceneData.sort_index = i;
                CommonUtil.LogInfo(string.Format("liveSceneList sort_index:{0},content:{1}", sceneData.sort_index, sceneData.content));
            }

            if (refreahUI)
            {
                ScrollView childs = rootView.Q<ScrollView>("LiveMLList");
                foreach (VisualElement visualElement in childs.contentContainer.Children())
                {
                    Label labelSceneTitle = visualElement.Query<Label>("LiveMLLRName").First();
                    SceneData sceneData = GetScene(labelSceneTitle?.tooltip);
                    if (sceneData != null)
                    {
                        labelSceneTitle.text = sceneData.title != "" ? sceneData.title : UILocalization.GetLocalText("场景") + (sceneData.sort_index + 1);
                        visualElement.Q<Label>("LiveMLLRODNText").text = labelSceneTitle.text;
                    }
                }
            }
        }
        else if (page_type == "1")
        {
            for (int i = 0; i < demandSceneList.Count; i++)
            {
                SceneData sceneData = demandSceneList[i];
                sceneData.sort_index = i;
                CommonUtil.LogInfo(string.Format("demandSceneList sort_index:{0},content:{1}", sceneData.sort_index, sceneData.content));
            }
        }
    }

    /// <summary>
    /// Logs the sort_index and content of each scene in one list and changes nothing.
    /// </summary>
    private void PrintSceneIndex(string page_type)
    {
        if (page_type == "0")
        {
            for (int i = 0; i < liveSceneList.Count; i++)
            {
                SceneData sceneData = liveSceneList[i];
                CommonUtil.LogInfo(string.Format("liveSceneList sort_index:{0},content:{1}", sceneData.sort_index, sceneData.content));
            }
        }
        else if (page_type == "1")
        {
            for (int i = 0; i < demandSceneList.Count; i++)
            {
                SceneData sceneData = demandSceneList[i];
                CommonUtil.LogInfo(string.Format("demandSceneList sort_index:{0},content:{1}", sceneData.sort_index, sceneData.content));
            }
        }
    }

    /// <summary>
    /// Clears the animation queue and rebuilds it from a fresh request for all pages with their
    /// units, calling genLiveAnimationList once per page in server order. With a nonzero code the
    /// queue stays empty.
    /// </summary>
    public void sceneUnitListToAnimationList()
    {
        GUIAnimationContainer.Instance.animationQueueDataClear();
        SceneSrv.getPageUnitAll(PlayerPrefs.GetString("studio_id"), response =>
        {
            Debug.Log("sceneList data:" + response.Text);
            ResultData<SceneData[]> sceneList = JsonUtility.FromJson<ResultData<SceneData[]>>(response.Text);
            if (sceneList.code == 0)
            {
                foreach (SceneData sceneData in sceneList.data)
                {
                    GUIAnimationContainer.Instance.genLiveAnimationList(sceneData);
                }
            }
            else if (sceneList.code == 403)
            {
                MainContainer.Instance.viewSwitch("noMember");
            }
            else
            {
                Toast.ShowDialog("提示", sceneList.message);
            }
        });
    }

    /// <summary>
    /// Shows the config button of the selected row (the config edits the selected page); leaving
    /// the row hides it again.
    /// </summary>
    private void onDemandSceneMouseEnter(MouseEnterEvent evt, SceneData data)
    {
        evt.StopPropagation();
        VisualElement visualElement = evt.target as VisualElement;
        // A query by name and class finds the element only when this row's main area carries
        // live-scene-row-active.
        VisualElement activeMain = visualElement.Query<VisualElement>("LiveMLLRMain", "live-scene-row-active").First();
        if (activeMain != null)
        {
            visualElement.Query<VisualElement>("LiveMLLRConfig").First().style.display = DisplayStyle.Flex;
        }
    }

    private void onDemandSceneMouseLeave(MouseLeaveEvent evt, SceneData data)
    {
        evt.StopPropagation();
        VisualElement visualElement = evt.target as VisualElement;
        visualElement.Query<VisualElement>("LiveMLLRConfig").First().style.display = DisplayStyle.None;
    }
    /// <summary>
    /// The dialog title comes from the row's on-demand name label when there is one, so it matches
    /// the title shown now. title, bound when setData registered this handler, is used only as a
    /// fallback.
    /// </summary>
    private void onDemandSceneConfigClick(ClickEvent evt, string title)
    {
        evt.StopPropagation();
        var target = evt.target as VisualElement;
        var demandSceneTitleLabel = target.parent.Query<Label>("LiveMLLRODNText").First();
        if (demandSceneTitleLabel != null)
        {
            MBSingleton<UIManager>.Instance.ShowUI(
                "UI/Uxml/OnDemand",
                UIName.GetAttchView("Root_Dialogs"),
                new OnDemandPopInfo
                {
                    title = demandSceneTitleLabel.text,
                    type = 2
                });
        }
        else
        {
            MBSingleton<UIManager>.Instance.ShowUI(
                "UI/Uxml/OnDemand",
                UIName.GetAttchView("Root_Dialogs"),
                new OnDemandPopInfo
                {
                    title = title,
                    type = 2
                });
        }

    }

    /// <summary>
    /// Builds LiveingLOnList from demandSceneList with the "ondemand" row layout. A scene with no
    /// content is left out unless its voice_type is "2". Kept rows appear in list order, get their
    /// unit list and units loaded again, and have their menu bar hidden. With no such scenes the
    /// list is simply emptied.
    /// </summary>
    public void genOnDemandList()
    {
        ScrollView ModuleContainer = rootView.Query<ScrollView>("LiveingLOnList").First();
        ModuleContainer.Clear();
        if (demandSceneList.Count == 0)
        {
            return;
        }
        int index = 0;
        VisualTreeAsset uxmlAsset = Resources.Load<VisualTreeAsset>("UI/Uxml/SceneList");
        // 渲染模块
        foreach (SceneData data in demandSceneList)
        {
            if (data.page_type == "1")
            {
                if (data.content != "" || data.voice_type == "2")
                {
                    TemplateContainer item = uxmlAsset.Instantiate();
                    setData(item, data, "ondemand");
                    ModuleContainer.contentContainer.Insert(index++, item);
                    //创建页面
                    UnitSrv.initPageUnitList(data.id);
                    //初始化页面数据
                    initSceneUnit(data.id);
                    // The menu bar is hidden after setData, because these rows get no menu
                    // handlers.
                    item.Q<VisualElement>("SceneMenuBar").style.display = DisplayStyle.None;
                }
            }
        }
    }

    /// <summary>
    /// Selects an on-demand play row, unless live playback is paused or an on-demand scene is
    /// already playing. The previously selected row loses its active class and has its mask and
    /// buttons hidden. The clicked row gains the class and shows its mask with the play button.
    /// </summary>
    private void livingOndemandClick(ClickEvent evt, SceneData data)
    {
        evt.StopPropagation();
        try
        {
            if (RoomController.Instance.LivingPause)
            {
                return;
            }
            VisualElement target = evt.target as VisualElement;
            //验证target类型
            for (int i = 0; i <= 10; i++)
            {
                // Climbs from the clicked element at most 11 steps, until its parent is named
                // LiveMLLRMain. target then ends as a direct child of the main area, and
                // target.parent is the main area itself.
                if (target.parent.name == "LiveMLLRMain")
                {
                    break;
                }
                target = target.parent;
            }

            //点击场景脚本
            if (target.parent.tooltip == "main")
            {
                // The tooltip "main" check limits selection to clicks within the main area.
                if (RoomController.Instance.OndemandPlaying)
                {
                    return;
                }
                //取消正在播放或暂停的点播场景
                VisualElement activeMain = rootView.Query<ScrollView>("LiveingLOnList").First().Query<VisualElement>("LiveMLLRMain", "live-scene-row-active").First();
                // Only the first active row found in LiveingLOnList is reset.
                if (activeMain != null)
                {
                    activeMain.EnableInClassList("live-scene-row-active", false);
                    VisualElement parentEle1 = activeMain.parent;
                    parentEle1.Query<VisualElement>("LiveMLLRMask").First().style.display = DisplayStyle.None;
                    parentEle1.Query<VisualElement>("LiveMLLRPlay").First().style.display = DisplayStyle.None;
                    parentEle1.Query<VisualElement>("LiveMLLRPause").First().style.display = DisplayStyle.None;
                }
                target.parent.EnableInClassList("live-scene-row-active", true);
                VisualElement parentEle2 = target.parent.parent;
                parentEle2.Query<VisualElement>("LiveMLLRMask").First().style.display = DisplayStyle.Flex;
                parentEle2.Query<VisualElement>("LiveMLLRPlay").First().style.display = DisplayStyle.Flex;
                parentEle2.Query<VisualElement>("LiveMLLRPause").First().style.display = DisplayStyle.None;
            }
        }
        catch (Exception e)
        {
            CommonUtil.LogError("livingOndemandClick err:" + e.Message + "\n" + e.StackTrace);
        }
    }

    private void livingOndemandPlayClick(ClickEvent evt, SceneData data)
    {
        evt.StopPropagation();
        VisualElement visualElement = evt.target as VisualElement;
        //播放
        if (visualElement.tooltip == "play")
        {
            // Only an element whose tooltip is "play" reacts. Its parent is hidden, the pause
            // button shown, and the scene queued on ondemandSceneList. In realtimeLiving the scene
            // id goes to RealtimeController and OndemandPlaying is set, which blocks
            // livingOndemandClick. In live2dDriver only the mask appears; in other states the
            // scene is just queued.
            visualElement.parent.style.display = DisplayStyle.None;
            visualElement.parent.parent.Query<VisualElement>("LiveMLLRPause").First().style.display = DisplayStyle.Flex;
            // 暂停时切换播放则启动一个播放事件片段
            RoomController.Instance.ondemandSceneList.Add(data);
            Debug.Log("====== PageStatus: " + RoomController.Instance.PageStatus + " - id: " + data.id + " ======");
            if (RoomController.Instance.PageStatus == "realtimeLiving")
            {
                RealtimeController.Instance.OndemandSceneId = data.id;
                RoomController.Instance.OndemandPlaying = true;
                rootView.Q<VisualElement>("RealtimeMask").style.display = DisplayStyle.Flex;
            }
            else if (RoomController.Instance.PageStatus == "live2dDriver")
            {
                rootView.Q<VisualElement>("RealtimeMask").style.display = DisplayStyle.Flex;
            }
        }
    }

    /// <summary>
    /// Puts the selected on-demand row back into its play state and hides the realtime mask. The
    /// row keeps its active class.
    /// </summary>
    public void ondemandEndRest()
    {
        VisualElement activeMain = rootView.Query<ScrollView>("LiveingLOnList").First().Query<VisualElement>("LiveMLLRMain", "live-scene-row-active").First();
        //取消播放点播场景
        if (activeMain != null)
        {
            VisualElement parentEle = activeMain.parent;
            parentEle.Query<VisualElement>("LiveMLLRPlay").First().style.display = DisplayStyle.Flex;
            parentEle.Query<VisualElement>("LiveMLLRPause").First().style.display = DisplayStyle.None;
        }
        rootView.Q<VisualElement>("RealtimeMask").style.display = DisplayStyle.None;
        CommonUtil.LogInfo("ondemandEndRest");
    }

    /// <summary>
    /// Opens the settings dialog for the row. The climb stops at the element named LiveMLLRMain, at
    /// most 11 steps, and "0" scenes pass that element to the dialog as sceneElement. Other scenes
    /// store their id as page_id and open the OnDemand dialog instead.
    /// </summary>
    private void settingClick(ClickEvent evt, SceneData data)
    {
        VisualElement target = evt.target as VisualElement;
        //验证target类型
        for (int i = 0; i <= 10; i++)
        {
            if (target.name == "LiveMLLRMain")
            {
                break;
            }
            target = target.parent;
        }
        Debug.Log("settingClick:" + target.name);

        if (data.page_type == "0")
        {
            SceneSettingInfo sceneSettingInfo = new SceneSettingInfo();
            sceneSettingInfo.data = data;
            sceneSettingInfo.sceneElement = target;

            MBSingleton<UIManager>.Instance.ShowUI(
            "UI/Uxml2/Widgets/Room/SceneSetting",
            UIName.GetAttchView("Root_Dialogs"),
            sceneSettingInfo);
        }
        else
        {
            PlayerPrefs.SetString("page_id", data.id);

            MBSingleton<UIManager>.Instance.ShowUI(
            "UI/Uxml/OnDemand",
            UIName.GetAttchView("Root_Dialogs"),
            new OnDemandPopInfo
            {
                title = data.title,
                type = 2
            });
        }
    }

    /// <summary>
    /// Moves a scene up one place once the server responds; a sort_index of 0 returns at once. The
    /// callback moves both the row and the list entry at sortIndex to sortIndex - 1, for example
    /// from 2 to 1. CalcSceneIndex then gives both swapped scenes their new positions. sortIndex
    /// must match the row's position in its container.
    /// </summary>
    private void sceneUpClick(ClickEvent evt, SceneData data)
    {
        int sortIndex = data.sort_index;
        Debug.Log("sceneUpClick sort_index:" + sortIndex);
        if (sortIndex == 0)
        {
            return;
        }
        Loading.Show();
        // The loading indicator stays visible until this callback runs.
        SceneSrv.updateSceneSort(data.studio_id, data.id, "up", res =>
       {
           Loading.Close();
           VisualElement liveContriner = rootView.Query<VisualElement>("LiveMLList").First();
           VisualElement liveOndemandContriner = rootView.Query<VisualElement>("LiveMLOnList").First();
           VisualElement item;
           SceneData sd;
           if (data.page_type == "0")
           {
               item = liveContriner.contentContainer.ElementAt(sortIndex);
               liveContriner.contentContainer.RemoveAt(sortIndex);
               liveContriner.contentContainer.Insert(sortIndex - 1, item);
               sd = liveSceneList[sortIndex];
               liveSceneList.RemoveAt(sortIndex);
               liveSceneList.Insert(sortIndex - 1, sd);
           }
           else
           {
               item = liveOndemandContriner.contentContainer.ElementAt(sortIndex);
               liveOndemandContriner.contentContainer.RemoveAt(sortIndex);
               liveOndemandContriner.contentContainer.Insert(sortIndex - 1, item);
               sd = demandSceneList[sortIndex];
               demandSceneList.RemoveAt(sortIndex);
               demandSceneList.Insert(sortIndex - 1, sd);
           }
           CalcSceneIndex(data.page_type, false);
       });
    }

    /// <summary>
    /// Moves a scene down one place, mirroring sceneUpClick; the last scene stays put. With three
    /// scenes, sortIndex 2 is not less than 3 - 1, so it returns. For a page_type that is neither
    /// "0" nor "1" the length stays 0, so any non-negative sort_index returns.
    /// </summary>
    private void sceneDownClick(ClickEvent evt, SceneData data)
    {
        int sortLengh = 0;
        int sortIndex = data.sort_index;
        Debug.Log("sceneDownClick sort_index:" + sortIndex);
        if (data.page_type == "0")
        {
            sortLengh = liveSceneList.Count;
        }
        else if (data.page_type == "1")
        {
            sortLengh = demandSceneList.Count;
        }
        if (sortIndex >= sortLengh - 1)
        {
            return;
        }
        Loading.Show();
        SceneSrv.updateSceneSort(data.studio_id, data.id, "down", res =>
       {
           Loading.Close();
           VisualElement liveContriner = rootView.Query<VisualElement>("LiveMLList").First();
           VisualElement liveOndemandContriner = rootView.Query<VisualElement>("LiveMLOnList").First();
           VisualElement item;
           SceneData sd;
           if (data.page_type == "0")
           {
               item = liveContriner.contentContainer.ElementAt(sortIndex);
               liveContriner.contentContainer.RemoveAt(sortIndex);
               liveContriner.contentContainer.Insert(sortIndex + 1, item);
               sd = liveSceneList[sortIndex];
               liveSceneList.RemoveAt(sortIndex);
               liveSceneList.Insert(sortIndex + 1, sd);
           }
           else
           {
               item = liveOndemandContriner.contentContainer.ElementAt(sortIndex);
               liveOndemandContriner.contentContainer.RemoveAt(sortIndex);
               liveOndemandContriner.contentContainer.Insert(sortIndex + 1, item);
               sd = demandSceneList[sortIndex];
               demandSceneList.RemoveAt(sortIndex);
               demandSceneList.Insert(sortIndex + 1, sd);
           }
           CalcSceneIndex(data.page_type, false);
       });
    }

    /// <summary>
    /// Fetches each page's compose status and shows one of each row's two compose icons: the
    /// selected one for status "1", the default one otherwise. With show set, the page matching
    /// pageId also gets popup child 1 for status "1", or child 0 otherwise. The wrapper itself is
    /// shown only when studio_voice_type is "1". A studio_type of 1 skips everything.
    /// </summary>
    public void sceneListComposeChange(bool show = false, string pageId = "0")
    {
        if (PlayerPrefs.GetInt("studio_type") == 1) { return; }
        string studioId = PlayerPrefs.GetString("studio_id");
        Debug.Log("====== compose - studioId: " + studioId + " ======");
        SceneSrv.getRepeatStatusList(studioId, res =>
       {
           Debug.Log("====== compose - res.Text: " + res.Text + " ======");
           ResultData<SenceComposeData[]> resultData = JsonUtility.FromJson<ResultData<SenceComposeData[]>>(res.Text);
           if (resultData.code == 0)
           {
               VisualElement videoComposePop = rootView.Query<VisualElement>("ScriptComposeWrap").First();
               videoComposePop.style.display = DisplayStyle.None;
               foreach (SenceComposeData composeData in resultData.data)
               {
                   Debug.Log("====== compose - page_id: " + composeData.page_id + " - status: " + composeData.status + " ======");
                   // Icons are found across the whole view by the per-page classes setData added,
                   // so every page in the response is expected to have a row.
                   Label sceneItemIconDef = rootView.Query<Label>("LiveMLLRMCIconDef", "scene-compose-" + composeData.page_id + "-def").First();
                   sceneItemIconDef.style.display = DisplayStyle.None;
                   Label sceneItemIconSeled = rootView.Query<Label>("LiveMLLRMCIconSeled", "scene-compose-" + composeData.page_id + "-seled").First();
                   sceneItemIconSeled.style.display = DisplayStyle.None;
                   if (composeData.status == "1")
                   {
                       sceneItemIconSeled.style.display = DisplayStyle.Flex;
                   }
                   else
                   {
                       sceneItemIconDef.style.display = DisplayStyle.Flex;
                   }
                   if (show && pageId == composeData.page_id)
                   {
                       if (PlayerPrefs.GetString("studio_voice_type") == "1")
                       {
                           videoComposePop.style.display = DisplayStyle.Flex;
                       }
                       if (composeData.status == "1")
                       {
                           videoComposePop[1].style.display = DisplayStyle.Flex;
                       }
                       else
                       {
                           videoComposePop[0].style.display = DisplayStyle.Flex;
                       }
                   }
               }
           }
       });
    }

    /// <summary>
    /// Hides the compose popup and both its children. Then, unless studio_type is 1 or type is
    /// "init", it redraws the icons and popup for the stored page_id through
    /// sceneListComposeChange. With show false it only hides.
    /// </summary>
    public void sceneScriptComposeChange(bool show = true, string type = "")
    {
        string pageId = PlayerPrefs.GetString("page_id");
        string voice_type = PlayerPrefs.GetString("studio_voice_type");
        Debug.Log($"====== compose - pageId: {pageId} - show: {show} - type: {type} - voiceType: {voice_type} ======");
        VisualElement videoComposePop = rootView.Query<VisualElement>("ScriptComposeWrap").First();
        videoComposePop.style.display = DisplayStyle.None;
        videoComposePop[0].style.display = DisplayStyle.None;
        videoComposePop[1].style.display = DisplayStyle.None;
        if (PlayerPrefs.GetInt("studio_type") == 1) { return; }
        if (show && type != "init") { sceneListComposeChange(show, pageId); return; }
    }

    /// <summary>
    /// Switches the selected row between script and voice display and stores the matching
    /// studio_voice_type. "script" shows the content and stores "1"; "vioce" shows the voice block
    /// and stores "2". Any other type leaves both hidden and the stored value unchanged. Some row
    /// must carry live-scene-row-active, since the first one in the whole view is used.
    /// </summary>
    public void sceneReset(string type = "script")
    {
        VisualElement LiveMLLRMain = rootView.Query<VisualElement>("LiveMLLRMain", "live-scene-row-active").First();
        Label LiveMLLRMContent = LiveMLLRMain.Query<Label>("LiveMLLRMContent").First();
        LiveMLLRMContent.style.display = DisplayStyle.None;
        VisualElement LiveMLLRMVoice = LiveMLLRMain.Query<VisualElement>("LiveMLLRMVoice").First();
        LiveMLLRMVoice.style.display = DisplayStyle.None;
        if (type == "script") { LiveMLLRMContent.style.display = DisplayStyle.Flex; PlayerPrefs.SetString("studio_voice_type", "1"); return; }
        if (type == "vioce") { LiveMLLRMVoice.style.display = DisplayStyle.Flex; PlayerPrefs.SetString("studio_voice_type", "2"); }
    }

    /// <summary>
    /// Resets every "0" scene's figure_action_id to "0" and its row label to the default action
    /// text. Row i must belong to liveSceneList[i], the order the reorder handlers keep. The null
    /// check skips rows without the label.
    /// </summary>
    public void ResetSceneFigureAction()
    {
        ScrollView uListContriner = rootView.Q<ScrollView>("LiveMLList");
        for (int i = 0; i < liveSceneList.Count; i++)
        {
            liveSceneList[i].figure_action_id = "0";
            if (uListContriner.contentContainer[i].Q<Label>("LalbeSceneAction") != null)
                uListContriner.contentContainer[i].Q<Label>("LalbeSceneAction").text = UILocalization.GetLocalText("通用动作");
        }
    }

    /// <summary>
    /// Runs setData again on every "0" row whose tooltip id equals scene.id, passing the given
    /// object. The lists themselves are not updated here.
    /// </summary>
    public void UpdateSceneView(SceneData scene)
    {
        CommonUtil.LogInfo("SceneListController:UpdateSceneView: " + JsonUtility.ToJson(scene));
        foreach (var child in rootView.Query<ScrollView>("LiveMLList").First().contentContainer.Children())
        {
            string id = child.Q<VisualElement>("LiveMLLRow")?.tooltip;
            CommonUtil.LogDebug("SceneListController::UpdateSceneView tooltip:" + id);
            if (id == scene.id)
            {
                setData(child, scene);
            }
        }
    }


    /// <summary>
    /// True only when there is exactly one "0" scene, its content is empty, and there are no "1"
    /// scenes.
    /// </summary>
    public bool EmptySingleScene
    {
        get
        {
            if (liveSceneList.Count == 1 && liveSceneList[0].content == "" && demandSceneList.Count == 0)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Removes the active class from the first row that has it in the named scroll view; any other
    /// row with the class keeps it.
    /// </summary>
    public void CancelSceneSelcet(string listEleName)
    {
        VisualElement activeMain = rootView.Query<ScrollView>(listEleName).First().Query<VisualElement>("LiveMLLRMain", "live-scene-row-active").First();
        if (activeMain != null)
        {
            activeMain.EnableInClassList("live-scene-row-active", false);
        }
    }

}
