using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UIElements;
using Proyecto26;
using RSG;

/// <summary>
/// The right panel's widget editing: adds units to the current page, edits and saves the selected
/// unit's attributes, deletes, copies and layers units, and fetches the gift ranking.
/// </summary>
public partial class UnitController
{
    /// <summary>
    /// The unit the edit panels work on: the last unit added here or synced from the canvas.
    /// </summary>
    string curUnitId = "";

    /// <summary>
    /// Shared by the lock toggles of the image and video panels.
    /// </summary>
    bool lockAspectRatio;

    /// <summary>
    /// Edit panel of each unit type; text and caption share one panel.
    /// </summary>
    Dictionary<string, string> editPanelDict = new Dictionary<string, string>()
    {
        { "4", "BroadcastDWMRTextEdit" },
        { "10", "BroadcastDWMRTextEdit" },
        { "5", "BroadcastDWMRImgEdit" },
        { "6", "BroadcastDWMRVideoEdit" },
        { "13", "BroadcastDWMRQAPKEdit" },
        { "14", "RankingEditWrap" }
    };

    /// <summary>
    /// Room init: wires the panel once per room view and starts with no unit selected.
    /// </summary>
    public void widgetTextPreInit()
    {
        VisualElement root = UIName.GetRootView();
        if (!isInit || rootView != root)
        {
            Init(root);
        }
        curUnitId = "";
        showEditPanel(null);
    }

    /// <summary>
    /// Stores the unit's attributes, saves them when update is set, and makes it the unit of the
    /// edit panel. An attr given by the canvas is copied into the store; without one the stored unit
    /// was changed in place and the canvas is redrawn from it.
    /// </summary>
    public void syncUnitAttr(string unitId, bool update = true, UnitAttr attr = null)
    {
        UnitData unit = UnitSrv.getUnit(unitId);
        if (unit == null)
        {
            CommonUtil.LogError("syncUnitAttr: no unit " + unitId);
            return;
        }
        if (attr != null)
        {
            unit.attr = JsonUtility.FromJson<UnitAttr>(JsonUtility.ToJson(attr));
        }
        UnitSrv.setUnit(unit, update);
        // The presenter on the canvas is SceneListController's own copy, so it is not redrawn from
        // the store.
        if (attr == null && unit.unit_type != "9")
        {
            UICanvasManagerInit.Instance.UpdateModuleData(unit.clone());
        }
        curUnitId = unitId;
        showEditPanel(unit);
    }

    /// <summary>
    /// Deletes the unit on the server, then takes it out of the page lists and the canvas data. The
    /// canvas object itself is destroyed by UICanvasManagerInit.delWidget before this call.
    /// </summary>
    public void delUnit(string unitId)
    {
        if (curUnitId == unitId)
        {
            curUnitId = "";
            showEditPanel(null);
        }
        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/delStudioUnit",
            Method = "POST",
            Timeout = 10,
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            },
            SimpleForm = new Dictionary<string, string> {
                { "studio_id", PlayerPrefs.GetString("studio_id") },
                { "unit_id", unitId },
            }
        };
        IPromise promise = RestClient.Request(req).Then(response =>
        {
            CommonUtil.LogInfo("delUnit:" + response.Text);
            ResultData resultData = JsonUtility.FromJson<ResultData>(response.Text);
            if (resultData.code == 0)
            {
                foreach (var pageUnits in UnitSrv.PageUnitList.Values)
                {
                    pageUnits.Remove(unitId);
                }
                Singleton<ServerDataControll>.Instance.ModuleDataDic.Remove(unitId);
                // 页面有变化，重新截取封面
                UnitSrv.LatestUpdate = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            }
            else if (resultData.code == 403)
            {
                MainContainer.Instance.viewSwitch("noMember");
            }
            else
            {
                Toast.ShowDialog("删除组件失败", resultData.message, false, null, null);
            }
        });
        promise.Catch(err =>
        {
            CommonUtil.LogError("delUnit err:" + err.Message + "\n" + err.StackTrace);
            Toast.ShowDialog("操作失败", "网络连接失败，请检查网络", false, null, null);
        });
    }

    /// <summary>
    /// Ctrl+V: a new unit on the current page with the copied unit's attributes, on the top layer.
    /// </summary>
    public void addCopyUnit(UnitData unit)
    {
        addPageUnit(unit.unit_type, unit.name, unit.attr.mat_id, attr =>
        {
            JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(unit.attr), attr);
        });
    }

    /// <summary>
    /// The layer above every drawn unit of the page: the highest hierarchy plus one, "0" on an empty
    /// page. Backgrounds (type 1) and type 8 units have no layer.
    /// </summary>
    public string getNextHierarchy(string pageId)
    {
        int next = 0;
        foreach (UnitData unit in pageLayerList(pageId))
        {
            next = Math.Max(next, int.Parse(unit.attr.hierarchy) + 1);
        }
        return next.ToString();
    }

    /// <summary>
    /// Gift ranking. "init" comes with the scene's ranking unit and makes it the one shown; "normal"
    /// comes every 3 s with an empty unit id, which asks for the room-wide list. The reply is handed
    /// to the shown ranking unit on "14-RankListUpdate" (unit id, reply text).
    /// </summary>
    public void getRankList(UnitData unit, string mode)
    {
        if (mode == "init")
        {
            curRankingData = unit;
        }
        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/rankList?studio_id=" + PlayerPrefs.GetString("studio_id") + "&unit_id=" + unit.id,
            Method = "GET",
            Timeout = 10,
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            }
        };
        IPromise promise = RestClient.Request(req).Then(response =>
        {
            ResultData resultData = JsonUtility.FromJson<ResultData>(response.Text);
            if (resultData.code == 0)
            {
                Singleton<EventManager>.Instance.Send("14-RankListUpdate", curRankingData.id, response.Text);
            }
            else
            {
                CommonUtil.LogError("getRankList: " + resultData.message);
            }
        });
        promise.Catch(err =>
        {
            CommonUtil.LogError("getRankList err:" + err.Message);
        });
    }

    /// <summary>
    /// Dropdown "widgetTextFontSize": shows the size and applies it to the selected text.
    /// </summary>
    public void changeFontSize(string value, string text)
    {
        DropdownController.Instance.dropdownChange("WidgetTextFontSizeDropdown", value, text);
        UnitData unit = selectedUnit("4", "10");
        if (unit == null)
        {
            return;
        }
        unit.attr.font_size = value;
        syncUnitAttr(unit.id);
    }

    /// <summary>
    /// Dropdown "widgetTextFont": shows the font and applies it to the selected text.
    /// </summary>
    public void changeFont(string value, string text)
    {
        DropdownController.Instance.dropdownChange("WidgetTextFontDropdown", value, text);
        UnitData unit = selectedUnit("4", "10");
        if (unit == null)
        {
            return;
        }
        unit.attr.font = value;
        syncUnitAttr(unit.id);
    }

    //===== 添加组件

    void widgetTextAddHandler(ClickEvent evt)
    {
        addPageUnit("4", "文字", "", attr =>
        {
            setDefaultAttr(attr, "0.5", "0.1");
            attr.content = "请输入文字";
            attr.color = "#FFFFFF";
            attr.bg_color = "";
            attr.font = DEF_FONT_TEXT;
            attr.font_size = "6";
        });
    }

    void widgetCaptionTextAddHandler(ClickEvent evt)
    {
        addPageUnit("10", "字幕", "", attr =>
        {
            setDefaultAttr(attr, "0.8", "0.1");
            attr.y = "0.1";
            attr.color = "#FFFFFF";
            attr.bg_color = "";
            attr.font = DEF_FONT_SUBTITLE;
            attr.font_size = "6";
        });
    }

    /// <summary>
    /// Picks a local image, uploads it as material of the page, then adds an image unit for it.
    /// </summary>
    void widgetImgClickHandle(ClickEvent evt)
    {
        string filename = LocalDialog.OpenImageFile();
        if (string.IsNullOrEmpty(filename))
        {
            return;
        }
        if (!LocalDialog.CheckUploadSize(filename))
        {
            Toast.ShowDialog("操作失败", "仅支持小于150M的文件上传", false, null, null);
            return;
        }
        MainContainer.Instance.startUploadMaterial(PlayerPrefs.GetString("studio_id"), PlayerPrefs.GetString("page_id"), "5", "", filename, www =>
        {
            if (www.result != UnityWebRequest.Result.Success)
            {
                Toast.ShowDialog("上传失败", "网络链接失败，请检查网络", false, null, null);
                return;
            }
            var result = JsonUtility.FromJson<ResultData<MaterialData>>(www.downloadHandler.text);
            if (result.code != 0)
            {
                Toast.ShowDialog("提示", result.message, false, null, null);
                return;
            }
            addPageUnit("5", "图片", result.data.id, attr =>
            {
                setDefaultAttr(attr, "0.3", "0.3");
                attr.mat_id = result.data.id;
                attr.mat_url = result.data.url;
            });
        });
    }

    /// <summary>
    /// The video entry opens the video picker (Dialog_OfflineVideo), which adds the video unit.
    /// </summary>
    void widgetVideoMode(ClickEvent evt, string mode)
    {
        videoType = mode;
        MBSingleton<UIManager>.Instance.ShowUI("UI/Uxml/OfflineVideo", UIName.GetAttchView("Root_Dialogs"), videoType);
    }

    void widgetQAPKClickHandle(ClickEvent evt)
    {
        addPageUnit("13", "答题PK", "", attr =>
        {
            setDefaultAttr(attr, "0.5", "0.3");
            attr.activity_id = "";
            // 答题时长和间隔（秒），进入场景时按数字读取
            attr.duration = "30";
            attr.pause = "5";
        });
    }

    void widgetRankingAdd(ClickEvent evt)
    {
        addPageUnit("14", "排行榜", "", attr =>
        {
            setDefaultAttr(attr, "0.3", "0.4");
            attr.activity_id = "";
            attr.rank_name = "礼物排行榜";
        });
    }

    //===== 文字属性

    /// <summary>
    /// The colour value holds swatches (tooltip = colour): a click on a swatch sets the colour, a
    /// click on the value itself opens or closes the swatches.
    /// </summary>
    void widgetTextColorClick(ClickEvent evt)
    {
        string color = menuValue(evt);
        if (color == null)
        {
            return;
        }
        UnitData unit = selectedUnit("4", "10");
        if (unit == null)
        {
            return;
        }
        unit.attr.color = color;
        syncUnitAttr(unit.id);
    }

    void widgetTextBgColorClick(ClickEvent evt)
    {
        string color = menuValue(evt);
        if (color == null)
        {
            return;
        }
        UnitData unit = selectedUnit("4", "10");
        if (unit == null)
        {
            return;
        }
        unit.attr.bg_color = color;
        syncUnitAttr(unit.id);
    }

    /// <summary>
    /// No background colour: the text is drawn on a transparent background.
    /// </summary>
    void widgetTextBgColorClear(ClickEvent evt)
    {
        UnitData unit = selectedUnit("4", "10");
        if (unit == null)
        {
            return;
        }
        unit.attr.bg_color = "";
        syncUnitAttr(unit.id);
    }

    void widgetTextStyleClickHandle(ClickEvent evt)
    {
        string style = menuValue(evt);
        if (style == null)
        {
            return;
        }
        UnitData unit = selectedUnit("4", "10");
        if (unit == null)
        {
            return;
        }
        unit.attr.font_style = style;
        syncUnitAttr(unit.id);
    }

    void widgetTextStyleMouseEnterHandle(MouseEnterEvent evt)
    {
        menuShow(evt.currentTarget, true);
    }

    void widgetTextStyleMouseLeaveHandle(MouseLeaveEvent evt)
    {
        menuShow(evt.currentTarget, false);
    }

    void widgetTextAlignClickHandle(ClickEvent evt)
    {
        string align = menuValue(evt);
        if (align == null)
        {
            return;
        }
        UnitData unit = selectedUnit("4", "10");
        if (unit == null)
        {
            return;
        }
        unit.attr.align = align;
        syncUnitAttr(unit.id);
    }

    void widgetTextAlignMouseEnterHandle(MouseEnterEvent evt)
    {
        menuShow(evt.currentTarget, true);
    }

    void widgetTextAlignMouseLeaveHandle(MouseLeaveEvent evt)
    {
        menuShow(evt.currentTarget, false);
    }

    /// <summary>
    /// Every TextField of the edit panels names the attribute it edits in its tooltip (x, y, width,
    /// height, rotate, content, rank_name, duration, pause ...). A changed value is saved.
    /// </summary>
    void widgetTextFieldFocusOut(FocusOutEvent evt)
    {
        TextField field = evt.currentTarget as TextField;
        UnitData unit = selectedUnit();
        if (field == null || unit == null)
        {
            return;
        }
        var attrField = typeof(UnitAttr).GetField(field.tooltip);
        if (attrField == null || attrField.FieldType != typeof(string) || (string)attrField.GetValue(unit.attr) == field.value)
        {
            return;
        }
        Dictionary<string, string> values = new Dictionary<string, string>();
        values[field.tooltip] = field.value;
        // 锁定宽高比：改宽或高时另一边按原比例变化
        if (lockAspectRatio && (unit.unit_type == "5" || unit.unit_type == "6") && (field.tooltip == "width" || field.tooltip == "height"))
        {
            float width, height, value;
            if (float.TryParse(unit.attr.width, out width) && float.TryParse(unit.attr.height, out height) && float.TryParse(field.value, out value)
                && width > 0 && height > 0)
            {
                if (field.tooltip == "width")
                {
                    values["height"] = (height * value / width).ToString("0.000");
                }
                else
                {
                    values["width"] = (width * value / height).ToString("0.000");
                }
            }
        }
        unit.attr.updateAttrValue(values);
        syncUnitAttr(unit.id);
    }

    /// <summary>
    /// One state for both lock toggles; "active" marks them while it is on.
    /// </summary>
    void widgetLockAspectRatioHandler(ClickEvent evt)
    {
        lockAspectRatio = !lockAspectRatio;
        rootView.Q<VisualElement>("BroadcastDWMRImgEdit").Q<VisualElement>("BroadcastDWMRLockToggle").EnableInClassList("active", lockAspectRatio);
        rootView.Q<VisualElement>("BroadcastDWMRVideoEdit").Q<VisualElement>("BroadcastDWMRLockToggle").EnableInClassList("active", lockAspectRatio);
    }

    //===== 视频音量

    void videoVolumnUp(ClickEvent evt)
    {
        changeVolume(1);
    }

    void videoVolumnDown(ClickEvent evt)
    {
        changeVolume(-1);
    }

    void videVolumnMute(ClickEvent evt)
    {
        UnitData unit = selectedUnit("6");
        if (unit == null)
        {
            return;
        }
        unit.attr.silence = unit.attr.silence == "1" ? "0" : "1";
        syncUnitAttr(unit.id);
    }

    /// <summary>
    /// Volume runs from 0 to 10, as the video element reads it.
    /// </summary>
    void changeVolume(int step)
    {
        UnitData unit = selectedUnit("6");
        if (unit == null)
        {
            return;
        }
        float volume;
        float.TryParse(unit.attr.volume, out volume);
        unit.attr.volume = Math.Min(Math.Max(volume + step, 0), 10).ToString();
        syncUnitAttr(unit.id);
    }

    //===== 层级

    void widgetTextLayerLevelClickHandle(ClickEvent evt)
    {
        changeLayerLevel(evt, "4", "10");
    }

    void widgetTextLayerLevelMouseEnterHandle(MouseEnterEvent evt)
    {
        menuShow(evt.currentTarget, true);
    }

    void widgetTextLayerLevelMouseLeaveHandle(MouseLeaveEvent evt)
    {
        menuShow(evt.currentTarget, false);
    }

    void widgetImgLayerLevelClickHandle(ClickEvent evt)
    {
        changeLayerLevel(evt, "5");
    }

    void widgetImgLayerLevelMouseEnterHandle(MouseEnterEvent evt)
    {
        menuShow(evt.currentTarget, true);
    }

    void widgetImgLayerLevelMouseLeaveHandle(MouseLeaveEvent evt)
    {
        menuShow(evt.currentTarget, false);
    }

    void widgetVideoLayerLevelClickHandle(ClickEvent evt)
    {
        changeLayerLevel(evt, "6");
    }

    void widgetVideoLayerLevelMouseEnterHandle(MouseEnterEvent evt)
    {
        menuShow(evt.currentTarget, true);
    }

    void widgetVideoLayerLevelMouseLeaveHandle(MouseLeaveEvent evt)
    {
        menuShow(evt.currentTarget, false);
    }

    void widgetQAPKLayerLevelClickHandle(ClickEvent evt)
    {
        changeLayerLevel(evt, "13");
    }

    void widgetQAPKLayerLevelMouseEnterHandle(MouseEnterEvent evt)
    {
        menuShow(evt.currentTarget, true);
    }

    void widgetQAPKLayerLevelMouseLeaveHandle(MouseLeaveEvent evt)
    {
        menuShow(evt.currentTarget, false);
    }

    void widgetRankingLayerLevelClickHandle(ClickEvent evt)
    {
        changeLayerLevel(evt, "14");
    }

    void widgetRankingLayerLevelMouseEnter(MouseEnterEvent evt)
    {
        menuShow(evt.currentTarget, true);
    }

    void widgetRankingLayerLevelMouseLeave(MouseLeaveEvent evt)
    {
        menuShow(evt.currentTarget, false);
    }

    /// <summary>
    /// Moves the selected unit one layer up or down, or to the top or bottom (option tooltips "up",
    /// "down", "top", "bottom"), then numbers the page's layers 0..n-1 again and saves every unit
    /// whose layer changed.
    /// </summary>
    void changeLayerLevel(ClickEvent evt, params string[] types)
    {
        string level = menuValue(evt);
        UnitData unit = selectedUnit(types);
        if (level == null || unit == null)
        {
            return;
        }
        List<UnitData> layers = pageLayerList(unit.studio_page_id);
        int index = layers.FindIndex(x => x.id == unit.id);
        if (index < 0)
        {
            return;
        }
        layers.RemoveAt(index);
        switch (level)
        {
            case "up":
                index = Math.Min(index + 1, layers.Count);
                break;
            case "down":
                index = Math.Max(index - 1, 0);
                break;
            case "top":
                index = layers.Count;
                break;
            case "bottom":
                index = 0;
                break;
            default:
                return;
        }
        layers.Insert(index, unit);
        for (int i = 0; i < layers.Count; i++)
        {
            if (layers[i] != unit && layers[i].attr.hierarchy != i.ToString())
            {
                layers[i].attr.hierarchy = i.ToString();
                syncUnitAttr(layers[i].id);
            }
        }
        // 选中的组件最后保存，保持选中
        unit.attr.hierarchy = index.ToString();
        syncUnitAttr(unit.id);
    }

    //===== 答题PK和排行榜活动

    /// <summary>
    /// Reloads the questions of the selected QA-PK unit, which the live QA-PK plays.
    /// </summary>
    void widgetQAPKQuestionClick(ClickEvent evt)
    {
        UnitData unit = selectedUnit("13");
        if (unit == null)
        {
            return;
        }
        QAPKSrv.pkInfo(PlayerPrefs.GetString("studio_id"), unit.id, res =>
        {
            ResultData<PKQuestion[]> resultData = JsonUtility.FromJson<ResultData<PKQuestion[]>>(res.Text);
            if (resultData.code == 0)
            {
                RoomController.Instance.PKQuestionList[unit.id] = new List<PKQuestion>(resultData.data);
            }
            else
            {
                Toast.ShowDialog("提示", resultData.message, false, null, null);
            }
        });
    }

    void rankingActivityAddClick(ClickEvent evt)
    {
        rootView.Q<VisualElement>("PkAAWrap").style.display = DisplayStyle.Flex;
    }

    void rankingActivityCloseClick(ClickEvent evt)
    {
        rootView.Q<VisualElement>("PkAAWrap").style.display = DisplayStyle.None;
    }

    /// <summary>
    /// Closes the activity window and reloads the activity list of the selected QA-PK or ranking
    /// unit, so an activity added there can be chosen.
    /// </summary>
    void rankingActivitySaveClick(ClickEvent evt)
    {
        rootView.Q<VisualElement>("PkAAWrap").style.display = DisplayStyle.None;
        UnitData unit = selectedUnit("13", "14");
        if (unit == null)
        {
            return;
        }
        ActivityController.UseActivityType type = unit.unit_type == "13" ? ActivityController.UseActivityType.PK : ActivityController.UseActivityType.Ranking;
        ActivityController.Instance.refreshActivityList(type, unit.attr.activity_id);
    }

    //===== 删除组件

    void delTextWidgetClickHanlde(ClickEvent evt)
    {
        delSelectedUnit("4", "10");
    }

    void delQAPKWidgetClickHanlde(ClickEvent evt)
    {
        delSelectedUnit("13");
    }

    void delWidgetClickHanlde(ClickEvent evt, string type)
    {
        if (type == "image")
        {
            delSelectedUnit("5");
        }
        else if (type == "video")
        {
            delSelectedUnit("6");
        }
        else if (type == "ranking")
        {
            delSelectedUnit("14");
        }
    }

    void delSelectedUnit(params string[] types)
    {
        UnitData unit = selectedUnit(types);
        if (unit == null)
        {
            return;
        }
        UICanvasManagerInit.Instance.delWidget(unit.id);
    }

    //===== 内部方法

    /// <summary>
    /// Creates a unit on the server for the current page, fills its attributes, puts it on the top
    /// layer, draws it, stores and saves it, and records the add for undo (as Dialog_OfflineVideo).
    /// </summary>
    void addPageUnit(string unitType, string name, string matId, Action<UnitAttr> fillAttr)
    {
        string studio_id = PlayerPrefs.GetString("studio_id");
        string page_id = PlayerPrefs.GetString("page_id");
        try
        {
            UnitSrv.addStudioUnit(studio_id, unitType, page_id, matId, response =>
            {
                CommonUtil.LogInfo("addPageUnit:" + response.Text);
                var data = JsonUtility.FromJson<ResultData<UnitData>>(response.Text);
                if (data.code == 0)
                {
                    UnitData info = data.data;
                    info.name = name;
                    info.unit_type = unitType;
                    info.studio_page_id = page_id;
                    info.studio_id = studio_id;
                    fillAttr(info.attr);
                    info.attr.hierarchy = getNextHierarchy(page_id);
                    UICanvasManagerInit.Instance.LoadModuleData(info, true);
                    UnitSrv.setUnit(info);
                    syncUnitAttr(info.id);
                    UnitCommand_Add cmdAdd = new UnitCommand_Add();
                    cmdAdd.RecordUnit(info);
                    UICanvasManagerInit.Instance.CmdPool.Do(cmdAdd);
                }
                else if (data.code == 403)
                {
                    MainContainer.Instance.viewSwitch("noMember");
                }
                else
                {
                    Toast.ShowDialog("添加组件失败", data.message, false, null, null);
                }
            });
        }
        catch (Exception)
        {
            Toast.ShowDialog("添加组件失败", "网络连接失败，请检查网络", false, null, null);
        }
    }

    /// <summary>
    /// Centred, unrotated, no entrance animation; the canvas elements parse these as numbers.
    /// </summary>
    void setDefaultAttr(UnitAttr attr, string width, string height)
    {
        attr.x = "0.5";
        attr.y = "0.5";
        attr.width = width;
        attr.height = height;
        attr.rotate = "0";
        attr.animation_start = "0";
    }

    /// <summary>
    /// The page's drawn units in layer order (as the scene loaders sort them: layer, then id).
    /// </summary>
    List<UnitData> pageLayerList(string pageId)
    {
        List<UnitData> layers = new List<UnitData>();
        if (!UnitSrv.PageUnitList.ContainsKey(pageId))
        {
            return layers;
        }
        foreach (var item in UnitSrv.PageUnitList[pageId])
        {
            UnitData unit = UnitSrv.getUnit(item.Key);
            if (unit == null || unit.unit_type == "1" || unit.unit_type == "8")
            {
                continue;
            }
            layers.Add(unit);
        }
        layers.Sort((a, b) => string.CompareOrdinal(int.Parse(a.attr.hierarchy).ToString("D3") + "-" + a.id, int.Parse(b.attr.hierarchy).ToString("D3") + "-" + b.id));
        return layers;
    }

    /// <summary>
    /// The unit of the edit panels when it is of one of the given types (any type when none given).
    /// </summary>
    UnitData selectedUnit(params string[] types)
    {
        if (string.IsNullOrEmpty(curUnitId))
        {
            return null;
        }
        UnitData unit = UnitSrv.getUnit(curUnitId);
        if (unit == null || (types.Length > 0 && Array.IndexOf(types, unit.unit_type) < 0))
        {
            return null;
        }
        return unit;
    }

    /// <summary>
    /// A menu holds its options (tooltip = value). A click on an option gives its value and closes
    /// the menu; a click on the menu itself opens or closes it and gives null.
    /// </summary>
    string menuValue(ClickEvent evt)
    {
        VisualElement menu = evt.currentTarget as VisualElement;
        VisualElement option = evt.target as VisualElement;
        if (option == menu || string.IsNullOrEmpty(option.tooltip))
        {
            menu.EnableInClassList("active", !menu.ClassListContains("active"));
            return null;
        }
        menu.EnableInClassList("active", false);
        return option.tooltip;
    }

    void menuShow(IEventHandler menu, bool show)
    {
        (menu as VisualElement).EnableInClassList("active", show);
    }

    /// <summary>
    /// Shows the edit panel of the unit's type with the unit's values and hides the others; null
    /// hides them all.
    /// </summary>
    void showEditPanel(UnitData unit)
    {
        if (rootView == null)
        {
            return;
        }
        string panelName = "";
        if (unit != null && editPanelDict.ContainsKey(unit.unit_type))
        {
            panelName = editPanelDict[unit.unit_type];
        }
        foreach (string name in new HashSet<string>(editPanelDict.Values))
        {
            rootView.Q<VisualElement>(name).style.display = name == panelName ? DisplayStyle.Flex : DisplayStyle.None;
        }
        if (panelName == "")
        {
            return;
        }
        VisualElement panel = rootView.Q<VisualElement>(panelName);
        panel.Query<TextField>().ForEach((field) =>
        {
            var attrField = typeof(UnitAttr).GetField(field.tooltip);
            if (attrField != null && attrField.FieldType == typeof(string))
            {
                field.SetValueWithoutNotify((string)attrField.GetValue(unit.attr));
            }
        });
        if (panelName == "BroadcastDWMRTextEdit")
        {
            string font = replaceMissingFont(unit.attr.font);
            DropdownController.Instance.dropdownChange("WidgetTextFontSizeDropdown", unit.attr.font_size, unit.attr.font_size);
            DropdownController.Instance.dropdownChange("WidgetTextFontDropdown", font, font);
            rootView.Q<VisualElement>("WidgetTextCVal").tooltip = unit.attr.color;
            rootView.Q<VisualElement>("WidgetTextCBgVal").tooltip = unit.attr.bg_color;
        }
        else if (panelName == "BroadcastDWMRVideoEdit")
        {
            rootView.Q<VisualElement>("LiveVideoMute").EnableInClassList("active", unit.attr.silence == "1");
        }
    }
}
