/*
 * Drives a popup that adds or edits an on-demand scene: Load wires the click and focus callbacks,
 * Show clears the form and for type 2 fills it from the server config, and the save handler sends
 * the form back. The `info` passed to Show picks the save path. Type 1 creates a scene, inserts a
 * new row into the live scene list and then posts its config. Any other type posts the config for
 * the page_id held in PlayerPrefs and renames the active row. Each text field has a header label
 * that shows while the field is focused or holds text. The AI switch keeps its state only as the
 * "active" USS class on its icon, which reset, edit fill, toggle and save all read or write.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class Dialog_OnDemand : Dialog_Base
{
    /// <summary>
    /// Set on every Show from its parameter; type 1 takes the add path and type 2 loads the
    /// existing config, and the save handler reads it again when the user saves.
    /// </summary>
    private OnDemandPopInfo info;
    /// <summary>
    /// UI加载
    /// </summary>
    public override bool Load()
    {
        // Returns false before any element query or callback registration when the base load
        // fails.
        if (!base.Load()) { return false; }

        //取消按钮
        Label cancelBtn = SelfView.Query<Label>("OnDemandWMOCancel").First();
        // Every element is looked up by name with First(); the handlers below query the same names
        // again rather than keeping these references.
        cancelBtn.RegisterCallback<ClickEvent>(cancelOnDemandPopupClick);
        //AI开关
        VisualElement aiSwitch = SelfView.Query<VisualElement>("OnDemandWMOIcon").First();
        aiSwitch.RegisterCallback<ClickEvent>(onDemandPopupAiSwitchClick);
        //保存
        Label saveBtn = SelfView.Query<Label>("OnDemandWMOOk").First();
        saveBtn.RegisterCallback<ClickEvent>(saveOnDemandPopupClick);
        //输入场景名称
        Label sceneOfHd = SelfView.Query<Label>("OnDemandWMTIptHd").First();
        // The header label and its text field are wired as a pair: clicking the label focuses the
        // field, and focus in and out toggle the label's display.
        sceneOfHd.RegisterCallback<ClickEvent>(onDemandPopupSceneHdClick);
        TextField sceneOfName = SelfView.Query<TextField>("OnDemandWMTIpt").First();
        sceneOfName.RegisterCallback<FocusInEvent>(onDemandPopupSceneNameFocusIn);
        sceneOfName.RegisterCallback<FocusOutEvent>(onDemandPopupSceneNameFocusOut);
        //输入时长hh:mm
        Label  durationOfHd = SelfView.Query<Label>("OnDemandWMRTText").First();
        durationOfHd.RegisterCallback<ClickEvent>(onDemandPopupSecondIptClick);
        TextField durationOfIpt = SelfView.Query<TextField>("OnDemandWMRTIpt").First();
        durationOfIpt.RegisterCallback<FocusInEvent>(onDemandPopupSecondIptFocusIn);
        durationOfIpt.RegisterCallback<FocusOutEvent>(onDemandPopupSecondIptFocusOut);
        //输入在线时间 HH:mm
        Label timeOfHd = SelfView.Query<Label>("OnDemandWMRNText").First();
        timeOfHd.RegisterCallback<ClickEvent>(onDemandPopupNumIptClick);
        TextField timeOfIpt = SelfView.Query<TextField>("OnDemandWMRTNIpt").First();
        timeOfIpt.RegisterCallback<FocusInEvent>(onDemandPopupNumIptFocusIn);
        timeOfIpt.RegisterCallback<FocusOutEvent>(onDemandPopupNumIptFocusOut);
        //输入关键词
        Label keysHd = SelfView.Query<Label>("OnDemandWMKIptHd").First();
        keysHd.RegisterCallback<ClickEvent>(onDemandPopupKeyIptClick);
        TextField keysIpt = SelfView.Query<TextField>("OnDemandWMKIpt").First();
        keysIpt.RegisterCallback<FocusInEvent>(onDemandPopupKeyIptFocusIn);
        keysIpt.RegisterCallback<FocusOutEvent>(onDemandPopupKeyIptFocusOut);


        return true;
    }
    /// <summary>
    /// 展示UI
    /// </summary>
    public override void Show(object param)
    {
        base.Show(param);
        // The cast throws if param is not an OnDemandPopInfo. Reset runs before the edit load, so
        // values from an earlier opening are cleared first and the async response fills on top of
        // a blank form.
        info = (OnDemandPopInfo)param;
        this.onDemandScenePopupReset();
        if (info.type == 2)
        {
            // 编辑场景
            this.onDemandSceneConfigEdit(info.title);
        }
        // The heading text is set through a timer one frame delta later, not directly inside Show;
        // type 1 gets the add heading and every other type gets the edit heading.
        MBSingleton<UICustomUpdater>.Instance.SetTimer(Time.deltaTime, () =>
        {
            SelfView.Q<Label>("OnDemandWMText").text = info.type == 1 ? UILocalization.GetLocalText("添加点播场景") : UILocalization.GetLocalText("编辑点播场景");
        });
    }
    //重置UI
    private void onDemandScenePopupReset()
    {
        //输入场景名称
        SelfView.Query<TextField>("OnDemandWMTIpt").First().value = "";
        // Header labels start hidden because every field is emptied here; the focus handlers bring
        // them back.
        SelfView.Query<Label>("OnDemandWMTIptHd").First().style.display = DisplayStyle.None;
        //AI开关
        SelfView.Query<VisualElement>("OnDemandWMOIcon").First().EnableInClassList("active", false);
        //输入时长hh:mm
        SelfView.Query<TextField>("OnDemandWMRTIpt").First().value = "";
        SelfView.Query<Label>("OnDemandWMRTText").First().style.display = DisplayStyle.None;
        //输入在线时间 HH:mm
        SelfView.Query<TextField>("OnDemandWMRTNIpt").First().value = "";
        SelfView.Query<Label>("OnDemandWMRNText").First().style.display = DisplayStyle.None;

        //输入关键词
        SelfView.Query<TextField>("OnDemandWMKIpt").First().value = "";
        SelfView.Query<Label>("OnDemandWMKIptHd").First().style.display = DisplayStyle.None;
    }
    /// <summary>
    /// The title comes from the caller, while the AI switch, duration, online time and keyword come
    /// from the server config of the studio_id and page_id stored in PlayerPrefs.
    /// </summary>
    private void onDemandSceneConfigEdit(string title)
    {
        // The loading overlay is closed on success, and before the toast of a nonzero code.
        Loading.Show("加载中...");
        string studio_id = PlayerPrefs.GetString("studio_id");
        string page_id = PlayerPrefs.GetString("page_id");
        StudioSrv.getOnDemandSceneConfig(studio_id, page_id, (response) =>
        {
            Debug.Log(response.Text);
            var result = JsonUtility.FromJson<ResultData<OnDemandData>>(response.Text);
            if (result.code == 0)
            {
                SelfView.Query<TextField>("OnDemandWMTIpt").First().value = title;
                SelfView.Query<Label>("OnDemandWMTIptHd").First().style.display = DisplayStyle.Flex;
                // Only the string "1" turns the switch on; any other value leaves it off, as reset
                // left it.
                if (result.data.oncmd == "1")
                {
                    SelfView.Query<VisualElement>("OnDemandWMOIcon").First().EnableInClassList("active", true);
                }
                // Each field and its header are filled only when the server value is not an empty
                // string, so an empty value keeps the field blank and its header hidden.
                if (result.data.oncmd_minute != "")
                {
                    SelfView.Query<TextField>("OnDemandWMRTIpt").First().value = result.data.oncmd_minute;
                    SelfView.Query<Label>("OnDemandWMRTText").First().style.display = DisplayStyle.Flex;
                }
                if (result.data.oncmd_time != "")
                {
                    SelfView.Query<TextField>("OnDemandWMRTNIpt").First().value = result.data.oncmd_time;
                    SelfView.Query<Label>("OnDemandWMRNText").First().style.display = DisplayStyle.Flex;
                }
                if (result.data.keyword != "")
                {
                    SelfView.Query<TextField>("OnDemandWMKIpt").First().value = result.data.keyword;
                    SelfView.Query<Label>("OnDemandWMKIptHd").First().style.display = DisplayStyle.Flex;
                }
                Loading.Close();
                return;
            }
            Loading.Close();
            Toast.ShowDialog("提示", result.message, false, null, null);
        });
    }
    #region onDemandPopup
    /// <summary>
    /// 取消点播场景弹窗
    /// </summary>
    void cancelOnDemandPopupClick(ClickEvent evt)
    {
        evt.StopPropagation();

        // Closing by the UXML path discards the edits without any request; the next Show resets
        // the form anyway.
        MBSingleton<UIManager>.Instance.CloseUI("UI/Uxml/OnDemand", true);
    }
    /// <summary>
    /// 保存点播场景弹窗
    /// </summary>
    void saveOnDemandPopupClick(ClickEvent evt)
    {
        evt.StopPropagation();
        TextField sceneNameEle = SelfView.Query<TextField>("OnDemandWMTIpt").First();
        // An empty scene name stops the save with a toast and leaves the popup open; the other
        // fields may be empty.
        if (sceneNameEle.value.Length == 0)
        {
            Toast.ShowDialog("提示", "请输入场景名称", false, null, null);
            return;
        }

        // The popup is closed before any request, so later failures appear only as toasts and the
        // form is not shown again; the callbacks below still read the field values through
        // SelfView.
        MBSingleton<UIManager>.Instance.CloseUI("UI/Uxml/OnDemand", true);
        if (info.type == 1)
        {
            Loading.Show("点播场景创建中...");
            var oddData = new OnDemandData();
            oddData.studio_id = PlayerPrefs.GetString("studio_id");
            // Adding takes two requests in sequence: the create call returns the new scene, and
            // only on its success is the config posted with the new id as page_id.
            StudioSrv.createOnDemandScene(oddData.studio_id, response =>
            {
                Debug.Log(response.Text);
                var result = JsonUtility.FromJson<ResultData<SceneData>>(response.Text);
                if (result.code == 0)
                {
                    VisualElement liveRowList = UIName.GetRootView().Q<VisualElement>("LiveMLOnList");
                    // The row is built from the SceneList template and inserted before the last
                    // child of LiveMLOnList, so that child stays at the end; with three children,
                    // for example, the new row goes in at index 2.
                    TemplateContainer rowItem = Resources.Load<VisualTreeAsset>("UI/Uxml/SceneList").Instantiate();//场景列表实例
                    result.data.title = SelfView.Query<TextField>("OnDemandWMTIpt").First().text;
                    // sort_index is the list count before the new scene is added: with 4 scenes
                    // the new one gets 4, and the count becomes 5 once it is appended below.
                    result.data.sort_index = SceneListController.Instance.DemandSceneList.Count;
                    SceneListController.Instance.setData(rowItem, result.data, "");
                    liveRowList.contentContainer.Insert(liveRowList.childCount - 1, rowItem);
                    SceneListController.Instance.DemandSceneList.Add(result.data);
                    //组件数据
                    UnitSrv.initPageUnitList(result.data.id);
                    // Unit data for the new page is initialised through both the service and the
                    // controller before the config request is sent.
                    SceneListController.Instance.initSceneUnit(result.data.id);
                    oddData.title = sceneNameEle.value;
                    oddData.page_id = result.data.id;
                    oddData.keyword = SelfView.Query<TextField>("OnDemandWMKIpt").First().text;
                    oddData.oncmd_minute = SelfView.Query<TextField>("OnDemandWMRTIpt").First().text;
                    oddData.oncmd_time = SelfView.Query<TextField>("OnDemandWMRTNIpt").First().text;
                    // This lookup runs after the row has been inserted, matching it by name and by
                    // the class built from the new id; the AI marker inside it is then set to
                    // match the switch.
                    VisualElement liveRowAi = UIName.GetRootView().Q<VisualElement>("LiveMLLRow", "live-ondemand-" + result.data.id).Query<VisualElement>("LiveMLLRAi").First();
                    // The switch counts as on when a query for the icon with the active class
                    // finds it.
                    if (SelfView.Query<VisualElement>("OnDemandWMOIcon", "active").First() != null)
                    {
                        oddData.oncmd = "1";
                        // The row's AI marker shows while AI auto-play is on.
                        liveRowAi.style.display = DisplayStyle.Flex;
                    }
                    else
                    {
                        oddData.oncmd = "0";
                        liveRowAi.style.display = DisplayStyle.None;
                    }
                    // The list row already exists at this point, so a failed config post shows its
                    // message but leaves the new row in place.
                    StudioSrv.addOnDemandScene(oddData, addResponse =>
                    {
                        Debug.Log(addResponse.Text);
                        ResultData<OnDemandData> addResult = JsonUtility.FromJson<ResultData<OnDemandData>>(addResponse.Text);
                        if (addResult.code == 0)
                        {
                            Loading.Close();
                            return;
                        }
                        Loading.Close();
                        Toast.ShowDialog("提示", addResult.message, false, null, null);
                    });
                    return;
                }
                Loading.Close();
                // When creation fails, no row is added and no config request is made.
                Toast.ShowDialog("提示", result.message, false, null, null);
            });
            return;
        }
        // Any type other than 1 takes the edit path, which saves over the scene whose page_id is
        // in PlayerPrefs.
        Loading.Show("保存中...");
        var odData = new OnDemandData();
        odData.studio_id = PlayerPrefs.GetString("studio_id");
        odData.page_id = PlayerPrefs.GetString("page_id");
        odData.title = sceneNameEle.value;
        odData.keyword = SelfView.Query<TextField>("OnDemandWMKIpt").First().text;
        odData.oncmd_minute = SelfView.Query<TextField>("OnDemandWMRTIpt").First().text;
        odData.oncmd_time = SelfView.Query<TextField>("OnDemandWMRTNIpt").First().text;
        // The row's AI marker is updated before the request is sent, so it reflects the switch
        // even if the save then fails.
        VisualElement liveRowAi2 = UIName.GetRootView().Q<VisualElement>("LiveMLLRow", "live-ondemand-" + odData.page_id).Query<VisualElement>("LiveMLLRAi").First();
        if (SelfView.Query<VisualElement>("OnDemandWMOIcon", "active").First() != null)
        {
            odData.oncmd = "1";
            liveRowAi2.style.display = DisplayStyle.Flex;
        }
        else
        {
            odData.oncmd = "0";
            liveRowAi2.style.display = DisplayStyle.None;
        }
        StudioSrv.addOnDemandScene(odData, response =>
        {
            Debug.Log(response.Text);
            var result = JsonUtility.FromJson<ResultData<OnDemandData>>(response.Text);
            if (result.code == 0)
            {
                // On success, the row carrying the live-scene-row-active class gets the new name
                // in its own name label and in a label under its parent, and the cached scene for
                // the PlayerPrefs page_id is renamed. If no row is active, only the loading
                // overlay is closed.
                VisualElement liveSceneRowActive = UIName.GetRootView().Q<ScrollView>("LiveMLOnList").Query<VisualElement>("LiveMLLRMain", "live-scene-row-active").First();
                if (liveSceneRowActive != null)
                {
                    liveSceneRowActive.parent.Query<Label>("LiveMLLRODNText").First().text = sceneNameEle.value;
                    liveSceneRowActive.Q<Label>("LiveMLLRName").text = sceneNameEle.value;
                    SelfView.Query<TextField>("OnDemandWMTIpt").First().value = sceneNameEle.value;
                    //修改数据
                    string page_id = PlayerPrefs.GetString("page_id");
                    SceneListController.Instance.GetScene(page_id).title = sceneNameEle.value;
                }
                Loading.Close();
                return;
            }
            Loading.Close();
            Toast.ShowDialog("提示", result.message, false, null, null);
        });
    }
    /// <summary>
    /// 打开输入点播场景
    /// </summary>
    void onDemandPopupSceneHdClick(ClickEvent evt)
    {
        // The clicked label is made visible, and then focus moves to the field, which also fires
        // its focus-in handler.
        evt.StopPropagation();
        (evt.target as Label).style.display = DisplayStyle.Flex;
        SelfView.Query<TextField>("OnDemandWMTIpt").First().Focus();
    }
    /// <summary>
    /// 输入点播场景名称获取焦点
    /// </summary>
    void onDemandPopupSceneNameFocusIn(FocusInEvent evt)
    {
        evt.StopPropagation();
        SelfView.Query<Label>("OnDemandWMTIptHd").First().style.display = DisplayStyle.Flex;
    }
    /// <summary>
    /// 输入点播场景名称失去焦点
    /// </summary>
    void onDemandPopupSceneNameFocusOut(FocusOutEvent evt)
    {
        evt.StopPropagation();
        // The header hides on blur only when the field is empty, so a filled field keeps its
        // header visible.
        if ((evt.target as TextField).value.Length == 0)
        {
            SelfView.Query<Label>("OnDemandWMTIptHd").First().style.display = DisplayStyle.None;
        }
    }
    /// <summary>
    /// 打开关闭AI开关直播
    /// </summary>
    void onDemandPopupAiSwitchClick(ClickEvent evt)
    {
        evt.StopPropagation();
        // The toggle reads its state from the class: if the query with "active" finds the icon,
        // the class is removed, otherwise it is added.
        VisualElement hasActive = SelfView.Query<VisualElement>("OnDemandWMOIcon", "active").First();
        VisualElement cur = SelfView.Query<VisualElement>("OnDemandWMOIcon").First();
        if (hasActive != null)
        {
            cur.EnableInClassList("active", false);
            return;
        }
        cur.EnableInClassList("active", true);
    }
    /// <summary>
    /// 打开点播输入时长
    /// </summary>
    void onDemandPopupSecondIptClick(ClickEvent evt)
    {
        // Same pattern as the scene name header: the label is shown and the duration field takes
        // focus.
        evt.StopPropagation();
        (evt.target as Label).style.display = DisplayStyle.Flex;
        SelfView.Query<TextField>("OnDemandWMRTIpt").First().Focus();
    }
    /// <summary>
    /// 输入时长获取焦点
    /// </summary>
    void onDemandPopupSecondIptFocusIn(FocusInEvent evt)
    {
        evt.StopPropagation();
        SelfView.Q<Label>("OnDemandWMRTText").style.display = DisplayStyle.Flex;
        Debug.Log("onDemandPopupSecondIptFocusIn");
    }
    /// <summary>
    /// 输入时长失去焦点
    /// </summary>
    void onDemandPopupSecondIptFocusOut(FocusOutEvent evt)
    {
        evt.StopPropagation();
        // The value is only tested for emptiness here; the save handler sends it exactly as typed.
        if ((evt.target as TextField).value.Length == 0)
        {
            SelfView.Q<Label>("OnDemandWMRTText").style.display = DisplayStyle.None;
        }
    }
    /// <summary>
    /// 打开点播输入时间
    /// </summary>
    void onDemandPopupNumIptClick(ClickEvent evt)
    {
        // Opens the online time field the same way as the other headers.
        evt.StopPropagation();
        (evt.target as Label).style.display = DisplayStyle.Flex;
        SelfView.Query<TextField>("OnDemandWMRTNIpt").First().Focus();
    }
    /// <summary>
    /// 输入时间获取焦点
    /// </summary>
    void onDemandPopupNumIptFocusIn(FocusInEvent evt)
    {
        evt.StopPropagation();
        SelfView.Q<Label>("OnDemandWMRNText").style.display = DisplayStyle.Flex;
    }
    /// <summary>
    /// 输入时间失去焦点
    /// </summary>
    void onDemandPopupNumIptFocusOut(FocusOutEvent evt)
    {
        evt.StopPropagation();
        // The online time header stays visible while the field holds any text.
        if ((evt.target as TextField).value.Length == 0)
        {
            SelfView.Q<Label>("OnDemandWMRNText").style.display = DisplayStyle.None;
        }
    }
    /// <summary>
    /// 打开点播输入关键词
    /// </summary>
    void onDemandPopupKeyIptClick(ClickEvent evt)
    {
        // Opens the keyword field the same way; the keyword is sent as typed when saving.
        evt.StopPropagation();
        (evt.target as Label).style.display = DisplayStyle.Flex;
        SelfView.Query<TextField>("OnDemandWMKIpt").First().Focus();
    }
    /// <summary>
    /// 输入关键词获取焦点
    /// </summary>
    void onDemandPopupKeyIptFocusIn(FocusInEvent evt)
    {
        evt.StopPropagation();
        SelfView.Q<Label>("OnDemandWMKIptHd").style.display = DisplayStyle.Flex;
    }
    /// <summary>
    /// 输入关键词失去焦点
    /// </summary>
    void onDemandPopupKeyIptFocusOut(FocusOutEvent evt)
    {
        evt.StopPropagation();
        // The keyword header hides only when the field is left empty.
        if ((evt.target as TextField).value.Length == 0)
        {
            SelfView.Q<Label>("OnDemandWMKIptHd").style.display = DisplayStyle.None;
        }
    }
    #endregion
}
