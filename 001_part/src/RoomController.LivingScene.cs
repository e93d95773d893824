/*
 * Rebuilds the live-room canvas when a scene is chosen, queues studio media downloads, and handles
 * the live-room controls: language choice, digital-human position and framing, and the typed
 * comment box. selectLivingScene clears the canvas, loads type "1" units at once, and loads the
 * others in an order set by a zero-padded hierarchy key; it also arms the QAPK singleton and the
 * gift ranking from the units it finds. The position and distance handlers fill a small attribute
 * dictionary, mark one of three option buttons active, and write the values into the unit before
 * redrawing it. The comment handlers share the LivingVC* elements, so the tip label, counter and
 * send button stay in step with the input. reExeStartup and exeStartup restart an external job
 * through ExeUtil coroutines and reset the websocket join timers when it reports back.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections.Generic;
using Proyecto26;
using System;
using RenderHeads.Media.AVProVideo;

/// <summary>
/// exeStartup starts the TikTok2 job only for UrlAndProxy; OnlyUrl and None both take the
/// startExeJob2 path.
/// </summary>
public enum CommentChannelType {
    UrlAndProxy,
    OnlyUrl,
    None
}

public partial class RoomController: IDisposable
{
    /// <summary>
    /// Loads every unit of a page onto a reset canvas and tells the server the scene is live.
    /// isEdit is passed only to the hierarchy-ordered modules, not to type "1" units.
    /// </summary>
    public void selectLivingScene(string sceneId, bool isEdit = false)
    {
        CommonUtil.LogInfo("selectLivingScene: " + sceneId);

        // Both resets run before any loading, so modules and queued animations from the previous
        // scene do not stay on screen with the new one.
        UICanvasManagerInit.Instance.ResetScene();
        GUIAnimationContainer.Instance.animationQueueDataReset();

        // The animation clocks restart at zero, so the new scene's timed animations count from its
        // own start.
        curLiveSceneId = sceneId;
        lastLivePageId = sceneId;
        liveAnimationTime = 0;
        realtimeLiveAnimationTime = 0;

        List<string> moduleHierarchyKeys = new List<string>();
        Dictionary<string, UnitData> ModuleUnitDic = new Dictionary<string, UnitData>();

        bool hasGift=false;
        // Disabled up front and re-enabled only when a type "13" unit is found, so a scene without
        // one leaves it off.
        MBSingleton<QAPK>.Instance.Enabled = false;
        foreach (var item in UnitSrv.PageUnitList[sceneId])
        {
            UnitData unitData = UnitSrv.getUnit(item.Key);
            // Type "8" units are skipped entirely and never reach the canvas.
            if (unitData.unit_type=="8") continue;

            // Type "1" units load immediately, ahead of and outside the hierarchy ordering used
            // for the rest.
            if (unitData.unit_type == "1")
            {
                UICanvasManagerInit.Instance.LoadModuleData(unitData);
            }
            else
            {
                if (unitData.unit_type == "13")
                {
                    // The question list is replaced only when PKQuestionList has an entry for this
                    // unit; otherwise the list from an earlier scene stays in place.
                    if (PKQuestionList.ContainsKey(unitData.id))
                    {
                        MBSingleton<QAPK>.Instance.QuestionList = PKQuestionList[unitData.id];
                    }
                    // The values are parsed as floats and truncated, so "12.7" becomes 12; a null
                    // or non-numeric attribute makes float.Parse throw out of this method.
                    MBSingleton<QAPK>.Instance.QATimeDown = (int)float.Parse(unitData.attr.duration);
                    MBSingleton<QAPK>.Instance.QAInterval = (int)float.Parse(unitData.attr.pause);
                    MBSingleton<QAPK>.Instance.Enabled = true;
                    UnityEngine.Debug.Log("qapk questionListCount:" + MBSingleton<QAPK>.Instance.QuestionList.Count.ToString());
                }
                // The key is the hierarchy padded to three digits plus the unit id; hierarchy "5"
                // and id "abc" give "005-abc", so string sorting puts lower layers first for
                // values 0 to 999. A value of 1000 gives "1000-…", which sorts before "200-…".
                moduleHierarchyKeys.Add(int.Parse(unitData.attr.hierarchy).ToString("D3") + "-" + unitData.id);
                // Dictionary.Add throws if the same hierarchy and id pair appears twice.
                ModuleUnitDic.Add(int.Parse(unitData.attr.hierarchy).ToString("D3") + "-" + unitData.id, unitData);

                // A gift unit sets the ranking refresh interval to 2 and requests the initial rank
                // list with the "init" flag.
                if (unitData.unit_type == "14")
                {
                    hasGift = true;
                    rankingUpdateTime = 2f;
                    UnitController.Instance.getRankList(unitData,"init");
                }
            }
        }

        // livingRankingShow ends up true only if at least one type "14" unit was found in the
        // page.
        if (hasGift)
        {
            livingRankingShow = true;
        }
        else {
            livingRankingShow = false;
        }



        // Sorting the padded keys makes the load order below follow the hierarchy, so later
        // modules are loaded after the ones beneath them.
        moduleHierarchyKeys.Sort();
        foreach (var hierarchyKey in moduleHierarchyKeys)
        {
            UnitData item = ModuleUnitDic[hierarchyKey];
            string animationStatus = "noAnimation";
            // Only types 4, 5 and 6 can animate in, and only when animation_start is not "0".
            if (item.unit_type == "4" || item.unit_type == "5" || item.unit_type == "6")
            {
                if(item.attr.animation_start != "0") {
                    animationStatus = "animation";
                }
            }

            // A type "9" unit is a slot for the digital human. It is filled with a clone of the
            // current aihuman unit that takes the slot's hierarchy and id. If AihumanId is empty,
            // nothing is loaded for the slot.
            if (item.unit_type == "9") {
                if(SceneListController.Instance.AihumanId != "")
                {
                    UnitData unitDataNewAihuman = UnitSrv.getUnit(SceneListController.Instance.AihumanId).clone();
                    unitDataNewAihuman.attr.hierarchy = item.attr.hierarchy;
                    unitDataNewAihuman.relate_unit_id = item.id;
                    // The local media path and loop flag are cleared on the clone before it is
                    // stored and redrawn.
                    unitDataNewAihuman.mat_localpath = "";
                    unitDataNewAihuman.mat_localLoop = false;

                    SceneListController.Instance.aihumanUnit = unitDataNewAihuman;

                    // The filled slot goes through UpdateModuleData rather than LoadModuleData,
                    // unlike every other unit here.
                    UICanvasManagerInit.Instance.UpdateModuleData(unitDataNewAihuman);
                }
            }
            else {
                // In preview, the animation status becomes an empty string instead of
                // "noAnimation" or "animation".
                if(pageStatus == "preview"){
                    animationStatus = "";
                }
                UICanvasManagerInit.Instance.LoadModuleData(ModuleUnitDic[hierarchyKey], isEdit, animationStatus);
            }
        }

        // A missing scene only logs an error; the server is still notified of the scene change
        // below.
        SceneData sceneData = SceneListController.Instance.GetScene(sceneId);
        if (sceneData != null)
        {
            sceneAihumanChange(sceneData.figure_hide);
        }else{
            CommonUtil.LogError("selectLivingScene sceneId:" + sceneId + " not found in SceneDic!");
        }
        StudioSrv.notifyLivingScene(PlayerPrefs.GetString("studio_id"), sceneId);
    }

    /// <summary>
    /// The scene id is the name of the player's grandparent GameObject, so the player must sit
    /// exactly two levels under the object named after its scene. Once metadata is ready, that
    /// scene's entry is dropped from sceneVideo.
    /// </summary>
    private void VideoEventHandle(MediaPlayer mp, MediaPlayerEvent.EventType eventType, ErrorCode code) {
        if (eventType == MediaPlayerEvent.EventType.MetaDataReady) {
            String sceneId = mp.transform.parent.parent.gameObject.name;
            if(sceneVideo.ContainsKey(sceneId)){
                sceneVideo.Remove(sceneId);
            }
        }
    }

    /// <summary>
    /// When PlayerPrefs records this studio as already downloaded, the downloader is restarted
    /// without a new list being fetched or queued here. Otherwise the material list is requested
    /// and each item is queued with a computed local path.
    /// </summary>
    void initStudioMaterial(string studio_id) {
        try {
            if (PlayerPrefs.GetString("room_material_downloaded") == studio_id) {
                downloaderWidget.Init();
                downloaderWidget.StartDownload();
                return;
            }
            StudioSrv.studioMaterialList(studio_id, delegate(ResponseHelper response) {
                CommonUtil.LogInfo("studioMaterialList:" + response.Text);
                ResultData<MaterialData[]> resultData = JsonUtility.FromJson<ResultData<MaterialData[]>>(response.Text);
                // Only code 0 queues downloads; any other code leaves the downloader untouched and
                // shows nothing.
                if (resultData.code == 0) {
                    materialList = resultData.data;
                    downloaderWidget.Init();
                    for (int i = 0; i < materialList.Length; i++) {
                        MaterialData material = materialList[i];
                        string fileName = material.id;
                        
                        // A material without a studio id is given the requested one, so its file
                        // still lands under this studio's cache folder.
                        if (material.studio_id==null){
                            Debug.LogError("素材:"+fileName+" 的studio_id为空! url:"+material.url);
                            material.studio_id = studio_id;
                        }

                        // The default path is persistentDataPath/materialcache/<studio_id>/<id>,
                        // with no extension.
                        string filePath = Application.persistentDataPath + "/materialcache/" + material.studio_id + "/" + fileName;
                        // Ids containing "figure" go to the shared aihuman folder with ".mp4"
                        // added if missing, e.g. "figure_01" becomes …/aihuman/figure_01.mp4.
                        if (fileName.IndexOf("figure") != -1) {
                            if(!fileName.EndsWith(".mp4")){
                                fileName = fileName + ".mp4";
                            }
                            filePath = Application.persistentDataPath + "/aihuman/" + fileName;
                        }
                        else if(material.url.IndexOf(".webm") != -1){
                            filePath = Application.persistentDataPath + "/materialcache/" + material.studio_id + $"/{fileName}.webm";
                        }
                        // The size string is parsed as ulong, which throws on a null or
                        // non-numeric value.
                        downloaderWidget.SetDownload(material.id, material.url, filePath, ulong.Parse(material.size));
                    }
                    // Downloading starts only after every material has been queued.
                    downloaderWidget.StartDownload();

                }
            });
        }
        catch (Exception e) {
            CommonUtil.LogError("studioMaterialList: " + e.Message);
            // On a cloud server the failure switches to the "cloudrender" view instead of showing
            // the network error dialog.
            if (CommonUtil.CloudServer) {
                MainContainer.Instance.viewSwitch("cloudrender", "");
            }
            else {
                Toast.ShowDialog("网络错误", "网络连接失败，请检查网络", false);
            }
        }
    }


    void scriptContentKeyUpHandle(KeyUpEvent evt) {
        evt.StopPropagation();
        TextField scriptTextarea = evt.target as TextField;
        string scriptContent = scriptTextarea.text;
        int scriptMaxLen = scriptIptTotal;
        int scriptLen = scriptContent.Length;
    }
    /// <summary>
    /// Fetches the language list, rebuilds the shared dropdownList and shows the stored language's
    /// name. If the stored key is not in the list, the shown text is empty.
    /// </summary>
    void vManLangSelect() {
        StudioSrv.getLanguageList(delegate(ResponseHelper response) {
            Debug.Log("====== Language List: "+response.Text+" ======");
            ResultData<LanguageData[]> resultData = JsonUtility.FromJson<ResultData<LanguageData[]>>(response.Text);
            if (resultData.code == 0) {
                var dropdownMask = rootView.Query<VisualElement>("LiveVmanLangWrap").First().Query<VisualElement>("DropdownWidgetMask").First();

                string curLang = PlayerPrefs.GetString("studio_lang");
                string curLangText = "";

                // dropdownList is a shared field; the click handler reads it when clicked, so the
                // latest fetched list is what opens.
                dropdownList.Clear();
                foreach (var languageData in resultData.data) {
                    dropdownList.Add(new DropdownData() { title = languageData.name, tooltip = languageData.key });
                    if (curLang == languageData.key) {
                        curLangText = languageData.name;
                    }
                }

                DropdownController.Instance.dropdownChange("LiveVmanLangWrap", curLang, curLangText);
                // Clicking the mask opens the dropdown filled with the language list under the
                // "lang" type, anchored on the clicked element.
                dropdownMask.RegisterCallback<ClickEvent>(delegate (ClickEvent evt) {
                    evt.StopPropagation();
                    DropdownController.Instance.dataInit(dropdownList, "lang", false);
                    VisualElement targetObj = evt.target as VisualElement;
                    DropdownController.Instance.dropdownInit(targetObj, "DropDownWidgetContainer", 0, 0, 304);
                });
            }
        });

    }
    /// <summary>
    /// The dropdown and the stored studio_lang change before the server answers. If the update
    /// fails, both already show the new language while the dialog reports the failure. Speakers are
    /// switched only on success.
    /// </summary>
    public void changeLanuage(string type, string langText) {
        RoomData data = new RoomData();
        data.id = PlayerPrefs.GetString("studio_id");
        data.lang = type;

        DropdownController.Instance.dropdownChange("LiveVmanLangWrap", type, langText);

        PlayerPrefs.SetString("studio_lang", type);
        Debug.Log("changeLanuage:" + type);

        try {
            StudioSrv.updateStudio(data, delegate(ResponseHelper response) {
                ResultData resultData = JsonUtility.FromJson<ResultData>(response.Text);
                if (resultData.code == 0) {
                    SpeakerListController.Instance.modifySpeaker(type);
                }
                else {
                    Toast.ShowDialog("操作失败", "更改语言失败", false);
                }
            });

        }
        catch (Exception) {
            Toast.ShowDialog("操作失败", "网络连接失败，请检查网络", false);
        }
    }

    /// <summary>
    /// Maps the three layout labels to "left", "middle" and "right"; any other label text does
    /// nothing.
    /// </summary>
    void layoutClickHandle(ClickEvent evt) {
        Label labelObj = (Label)evt.target;
        Debug.Log(labelObj.text);
        if (labelObj.text == "居左") {
            switchVmanPostionBtn("left");
        }
        else if (labelObj.text == "居中") {
            switchVmanPostionBtn("middle");
        }
        else if (labelObj.text == "居右") {
            switchVmanPostionBtn("right");
        }
    }
    /// <summary>
    /// Clears the active style on all three option children, then marks the chosen one and sets the
    /// matching "x" value: 0.12 for left, 0.5 for middle, 0.82 for right. An unknown position
    /// leaves no button active and passes an empty dictionary.
    /// </summary>
    public void switchVmanPostionBtn(string positon, bool update = true) {
        Debug.Log("====== vman switchVmanPostionBtn positon: " + positon+" ======");

        var optionBox = rootView.Query<VisualElement>("BroadcastDWMRWLOption").First();
        Dictionary<string, string> optionList = new Dictionary<string, string>();

        GameObject currentSceneObj = null;

       
        // optionBox must have at least three children, in left, middle, right order, or the
        // indexers fail.
        optionBox[0].EnableInClassList("broadcast-dwmrwl-item-active", false);
        optionBox[1].EnableInClassList("broadcast-dwmrwl-item-active", false);
        optionBox[2].EnableInClassList("broadcast-dwmrwl-item-active", false);


        if(currentSceneObj == null){
            if (positon == "left") {
                    optionBox[0].EnableInClassList("broadcast-dwmrwl-item-active", true);
                    optionBox[1].EnableInClassList("broadcast-dwmrwl-item-active", false);
                    optionBox[2].EnableInClassList("broadcast-dwmrwl-item-active", false);
                optionList["x"] = "0.12";
            }
            else if (positon == "middle") {
                optionBox[0].EnableInClassList("broadcast-dwmrwl-item-active", false);
                optionBox[1].EnableInClassList("broadcast-dwmrwl-item-active", true);
                optionBox[2].EnableInClassList("broadcast-dwmrwl-item-active", false);
                optionList["x"] = "0.5";
            }
            else if (positon == "right") {
                optionBox[0].EnableInClassList("broadcast-dwmrwl-item-active", false);
                optionBox[1].EnableInClassList("broadcast-dwmrwl-item-active", false);
                optionBox[2].EnableInClassList("broadcast-dwmrwl-item-active", true);
                optionList["x"] = "0.82";
            }
            
            // The change applies only when a digital human is set. With update false, the values
            // are written into the unit's attributes but not passed to setUnit and not redrawn.
            if(SceneListController.Instance.AihumanId != "")
            {
                UnitData unitData = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
                unitData.attr.updateAttrValue(optionList);

                if (update) {
                    UnitSrv.setUnit(unitData, update);
                    Debug.Log("====== aihuman switchVmanPostionBtn unit: " + JsonUtility.ToJson(unitData)+" ======");
                    UICanvasManagerInit.Instance.UpdateModuleData(unitData);
                }
            }
        }else {
            if (positon == "left") {
                optionBox[0].EnableInClassList("broadcast-dwmrwl-item-active", true);
                optionBox[1].EnableInClassList("broadcast-dwmrwl-item-active", false);
                optionBox[2].EnableInClassList("broadcast-dwmrwl-item-active", false);
                optionList["x"] = "-0.7";
            }
            else if (positon == "middle") {
                optionBox[0].EnableInClassList("broadcast-dwmrwl-item-active", false);
                optionBox[1].EnableInClassList("broadcast-dwmrwl-item-active", true);
                optionBox[2].EnableInClassList("broadcast-dwmrwl-item-active", false);
                optionList["x"] = "0";
            }
            else if (positon == "right") {
                optionBox[0].EnableInClassList("broadcast-dwmrwl-item-active", false);
                optionBox[1].EnableInClassList("broadcast-dwmrwl-item-active", false);
                optionBox[2].EnableInClassList("broadcast-dwmrwl-item-active", true);
                optionList["x"] = "0.7";
            } 

            UnitData unitData = SceneListController.Instance.vmanUnit;
            if(unitData != null){
                unitData.attr.updateAttrValue(optionList);
                if (update) {
                    UnitSrv.setUnit(unitData, update);
                    Debug.Log("====== vMan switchVmanPostionBtn unit: " + JsonUtility.ToJson(unitData) + " ======");
                    UICanvasManagerInit.Instance.LoadModuleData(unitData);
                }
            }
        }
    }

    /// <summary>
    /// Maps the three framing labels to "detail", "halfbody" and "fullbody"; other texts are
    /// ignored.
    /// </summary>
    void distanceClickHandle(ClickEvent evt) {
        Label labelObj = (Label)evt.target;
        if (labelObj.text == "特写") {
            switchCameraDistanceBtn("detail");
        }
        else if (labelObj.text == "半身") {
            switchCameraDistanceBtn("halfbody");
        }
        else if (labelObj.text == "全身") {
            switchCameraDistanceBtn("fullbody");
        }
    }
    /// <summary>
    /// Same pattern as switchVmanPostionBtn, but on the distance option row. detail sets y -0.2,
    /// width 2, height 3; halfbody sets y 0, width 1, height 1.5; fullbody sets y 0.5, width 0.75,
    /// height 0.75.
    /// </summary>
    public void switchCameraDistanceBtn(string pos, bool update = true) {
        Debug.Log("====== vman switchCameraDistanceBtn pos: " + pos+" ======");


        var optionBox = rootView.Query<VisualElement>("BroadcastDWMRWDOption").First();
        Dictionary<string, string> optionList = new Dictionary<string, string>();

        GameObject currentSceneObj = null;
       


        optionBox[0].EnableInClassList("broadcast-dwmrwd-item-active", false);
        optionBox[1].EnableInClassList("broadcast-dwmrwd-item-active", false);
        optionBox[2].EnableInClassList("broadcast-dwmrwd-item-active", false);

        if(currentSceneObj == null){
            if (pos == "detail") {
                optionBox[0].EnableInClassList("broadcast-dwmrwd-item-active", true);
                optionBox[1].EnableInClassList("broadcast-dwmrwd-item-active", false);
                optionBox[2].EnableInClassList("broadcast-dwmrwd-item-active", false);
                optionList["y"] = "-0.2";
                optionList["width"] = "2";
                optionList["height"] = "3";
            }
            else if (pos == "halfbody") {
                optionBox[0].EnableInClassList("broadcast-dwmrwd-item-active", false);
                optionBox[1].EnableInClassList("broadcast-dwmrwd-item-active", true);
                optionBox[2].EnableInClassList("broadcast-dwmrwd-item-active", false);
                optionList["y"] = "0";
                optionList["width"] = "1";
                optionList["height"] = "1.5";
            }
            else if (pos == "fullbody") {
                optionBox[0].EnableInClassList("broadcast-dwmrwd-item-active", false);
                optionBox[1].EnableInClassList("broadcast-dwmrwd-item-active", false);
                optionBox[2].EnableInClassList("broadcast-dwmrwd-item-active", true);
                optionList["y"] = "0.5";
                optionList["width"] = "0.75";
                optionList["height"] = "0.75";
            }
            // Unlike the position switch, this looks up AihumanId without first checking that it
            // is non-empty, and guards on a null unit instead. It also redraws with LoadModuleData
            // rather than UpdateModuleData.
            UnitData unitData = UnitSrv.getUnit(SceneListController.Instance.AihumanId);
            if(unitData != null){
                unitData.attr.updateAttrValue(optionList);
                if (update) {
                    UnitSrv.setUnit(unitData, update);
                    Debug.Log("====== aihuman switchCameraDistanceBtn unit: " + JsonUtility.ToJson(unitData)+" ======");
                    UICanvasManagerInit.Instance.LoadModuleData(unitData);
                }
            }
        }else {
            if (pos == "detail") {
                optionBox[0].EnableInClassList("broadcast-dwmrwd-item-active", true);
                optionBox[1].EnableInClassList("broadcast-dwmrwd-item-active", false);
                optionBox[2].EnableInClassList("broadcast-dwmrwd-item-active", false);
                optionList["size"] = "6";
                optionList["y"] = "-4";
            }
            else if (pos == "halfbody") {
                optionBox[0].EnableInClassList("broadcast-dwmrwd-item-active", false);
                optionBox[1].EnableInClassList("broadcast-dwmrwd-item-active", true);
                optionBox[2].EnableInClassList("broadcast-dwmrwd-item-active", false);
                optionList["size"] = "4";
                optionList["y"] = "-3";
            }
            else if (pos == "fullbody") {
                optionBox[0].EnableInClassList("broadcast-dwmrwd-item-active", false);
                optionBox[1].EnableInClassList("broadcast-dwmrwd-item-active", false);
                optionBox[2].EnableInClassList("broadcast-dwmrwd-item-active", true);
                optionList["size"] = "2";
                optionList["y"] = "0";
            }

            UnitData unitData = SceneListController.Instance.vmanUnit;
            if(unitData != null){
                unitData.attr.updateAttrValue(optionList);
                if (update) {
                    UnitSrv.setUnit(unitData, update);
                    UICanvasManagerInit.Instance.LoadModuleData(unitData);
                }
            }
        }
    }
    /// <summary>
    /// A click on the comment holder shows the tip label and moves focus into the input field.
    /// </summary>
    void LivingCommentHolderClickHandle(ClickEvent evt) {
        evt.StopPropagation();
        var tipStaticDom = rootView.Query<Label>("LivingVCTip").First();
        tipStaticDom.style.display = DisplayStyle.Flex;

        var inputDom = rootView.Query<TextField>("LivingVCIpt").First();
        inputDom.Focus();
    }
    /// <summary>
    /// Focusing the holder does the same as clicking it, so keyboard and pointer entry behave
    /// alike.
    /// </summary>
    void LivingCommentHolderFocusHandle(FocusInEvent evt) {
        evt.StopPropagation();
        var tipStaticDom = rootView.Query<Label>("LivingVCTip").First();
        tipStaticDom.style.display = DisplayStyle.Flex;

        var inputDom = rootView.Query<TextField>("LivingVCIpt").First();
        inputDom.Focus();
    }
    /// <summary>
    /// On losing focus, the tip stays visible only while the input holds text.
    /// </summary>
    void LivingCommentIptFocusOutHandle(FocusOutEvent evt) {
        evt.StopPropagation();
        TextField iptDom = (TextField)evt.target;
        int iptTextLen = iptDom.value.Length;
        var tipStaticDom = rootView.Query<Label>("LivingVCTip").First();

        if (iptTextLen == 0) {
            tipStaticDom.style.display = DisplayStyle.None;
        }
        else {
            tipStaticDom.style.display = DisplayStyle.Flex;
        }
    }
    /// <summary>
    /// Refreshes the character counter as "n" and "/max" on every key release, and styles the send
    /// button as active only when there is text. Length counts UTF-16 code units.
    /// </summary>
    void LivingCommentIptKeyUpHandle(KeyUpEvent evt) {
        evt.StopPropagation();
        var btnDom = rootView.Query<Label>("LivingVCBtn").First();
        TextField iptDom = (TextField)evt.target;
        var amountDom = rootView.Query<Label>("LivingVCST1").First();
        var amountTotalDom = rootView.Query<Label>("LivingVCST2").First();
        amountTotalDom.text = string.Format("/{0}", commentMaxLen);
        int iptTextLen = iptDom.value.Length;
        if (iptTextLen > 0) {
            amountDom.text = string.Format("{0}", iptTextLen);
            btnDom.EnableInClassList("living-comment-sendbtn-active", true);
            btnDom.EnableInClassList("cursor-click", true);
        }
        else {
            amountDom.text = "0";
            btnDom.EnableInClassList("living-comment-sendbtn-active", false);
            btnDom.EnableInClassList("cursor-click", false);

        }
    }
    /// <summary>
    /// Does nothing for empty input. If the websocket is unavailable it returns early, so the text
    /// stays in the box for another try.
    /// </summary>
    void LivingCommentSendClickHandle(ClickEvent evt) {
        var btnDom = rootView.Query<Label>("LivingVCBtn").First();
        var inputDom = rootView.Query<TextField>("LivingVCIpt").First();
        var amountDom = rootView.Query<Label>("LivingVCST1").First();
        int iptTextLen = inputDom.value.Length;
        if (iptTextLen > 0) {
            Debug.Log(_commentIPlayReplayId);
            Debug.Log(iptTextLen);

            if (!MainContainer.Instance.BestHttpWs.getWebSocket()) {
                return;
            }
            string comment = inputDom.value;
            // Text with exactly one ':' and something after it is sent as the part after the
            // colon: "Alice:hello" sends "hello", while "hello:" and "a:b:c" are sent whole.
            string[] content_arr = comment.Split(':');
            if (content_arr.Length == 2) {
                if (content_arr[1] != "") {
                    comment = content_arr[1];
                }
            }


            if (MainContainer.Instance.BestHttpWs.getWebSocket()) {

                string token = PlayerPrefs.GetString("token");

                WebsocketStruct websocket_data = new WebsocketStruct();

                // The command follows the right-hand panel mode; any mode other than "aihuman" or
                // "question" leaves cmd unset.
                if (rightContentType == "aihuman") {
                    websocket_data.cmd = "interact.direct";
                }
                else if (rightContentType == "question") {
                    websocket_data.cmd = "interact.ask";
                }
                
                websocket_data.data = new WebsocketStructData();
                websocket_data.data.studio_id = PlayerPrefs.GetString("studio_id");
                websocket_data.data.type = "20";
                // The pending reply id rides along with the message and is cleared after sending,
                // so it applies to one message only.
                websocket_data.data.interact_id = _commentIPlayReplayId;
                websocket_data.data.content = comment;
                websocket_data.data.token = token;
                websocket_data.ext = new WebsocketStructExt();
                websocket_data.ext.title = UILocalization.GetLocalText("插播");
                MainContainer.Instance.BestHttpWs.send(websocket_data);
            }
            _commentIPlayReplayId = "";

            // After a send, the input, tip, button style and counter are all reset to their empty
            // state.
            inputDom.value = "";

            var tipStaticDom = rootView.Query<Label>("LivingVCTip").First();
            tipStaticDom.style.display = DisplayStyle.None;

            btnDom.EnableInClassList("living-comment-sendbtn-active", false);
            amountDom.text = "0";
        }
    }

    /// <summary>
    /// Runs only while pcKeepLiveStatus is set. It clears the flag, sends the close message, and
    /// calls exeStartup from a timer set to 1, so the old job is told to stop before the new one
    /// starts.
    /// </summary>
    public void reExeStartup() {
        if (pcKeepLiveStatus) {
            pcKeepLiveStatus = false;
            SocketMessage closeSpider = SocketMessage.getCloseSpider();
            ConnectManager.Instance.send(closeSpider);
            MBSingleton<UICustomUpdater>.Instance.SetTimer(1, delegate {
                exeStartup();
            });
        }
    }

    /// <summary>
    /// Starts the external job on MainContainer's coroutine runner with the studio id, token and
    /// unionid from PlayerPrefs. On completion it clears the startup and join-timeout state, then
    /// calls websocketExeSetupSuccess. The result string passed back is not read.
    /// </summary>
    void exeStartup() {
        //抖音第二种接入方案
        string liveUrl = CommentListController.Instance.LiveUrl;
        string proxyUrl = CommentListController.Instance.ProxyUrl;
        Debug.Log(string.Format("====== exeStartup:commentChannelType:{0},liveUrl:{1},proxyUrl:{2}", CommentListController.Instance.commentChannelType, liveUrl, proxyUrl));
        // exeStartupStatus is cleared as soon as a start is attempted, before either job reports
        // back.
        exeStartupStatus = false;
        string _studio_id = PlayerPrefs.GetString("studio_id");
        string _token = PlayerPrefs.GetString("token");
        string _unionid = PlayerPrefs.GetString("unionid");


        // Only UrlAndProxy passes the proxy URL through the TikTok2 job; every other channel type
        // uses startExeJob2 with the live URL alone.
        if (CommentListController.Instance.commentChannelType == CommentChannelType.UrlAndProxy) {
            MainContainer.Instance.StartCoroutine(ExeUtil.startExeJobTikTok2(_studio_id, liveUrl, _token, proxyUrl, CommonUtil.isTest, delegate (string result) {
                exeStartupOnOff = false;
                websocketJoinTimeoutStatus = false;
                websocketJoinTime = 0f;
                websocketExeSetupSuccess();
            }, _unionid));
        }
        else {
            MainContainer.Instance.StartCoroutine(ExeUtil.startExeJob2(_studio_id, liveUrl, _token, CommonUtil.isTest, delegate (string result) {
                CommonUtil.LogInfo("startExeJob");
                exeStartupOnOff = false;
                websocketJoinTimeoutStatus = false;
                websocketJoinTime = 0f;
                websocketExeSetupSuccess();
            }, _unionid));
        }
    }
}
