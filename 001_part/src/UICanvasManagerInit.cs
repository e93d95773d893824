/*
 * Builds, shows, hides and destroys the widgets of a scene on a back and a front "PlayGameParent"
 * container, keying each object by its unit id. LoadModuleData keeps a clone of each UnitData in
 * ServerDataControll.ModuleDataDic. It then either reuses the object cached for that id, from
 * _allBackObj for backgrounds and _allCreatObj for the rest, or instantiates one of the prefabs
 * loaded in Start. Awake must run before Start, and Start before any load, because the prefab
 * fields and container references stay null until then. A hidden mask object acts as the edit
 * lock. LateUpdate turns mouse and keyboard input into selection, copy/paste, undo/redo, delete
 * and arrow-key moves, and each move goes into a command pushed to CmdPool when the key is
 * released.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using System.Collections.Generic;
using System;
using TMPro;

/// <summary>
/// Control the UI Layout And Move
/// </summary>
public class UICanvasManagerInit : MonoBehaviour
{

    /// <summary>
    /// instance
    /// </summary>
    public static UICanvasManagerInit Instance;
    /// <summary>
    /// canvas Transform
    /// </summary>
    Transform canvasTrans;


    /// <summary>
    /// The UI module will be instantiated into the object
    /// </summary>
    Transform transModuleParent;

    //背景
    Transform transBackParent;

    /// <summary>
    /// Image module prefab
    /// </summary>
    GameObject DefImageObj;

    /// <summary>
    /// Text module prefab
    /// </summary>
    GameObject DefTextObj;

    /// <summary>
    /// Video module prefab
    /// </summary>
    GameObject DefVideo1Obj;

    /// <summary>
    /// AiHuman module prefab
    /// </summary>
    GameObject AiHumanObj;

    /// <summary>
    /// AiHuman 3 module prefab
    /// </summary>

    GameObject AiHuman3Obj;

    /// <summary>
    /// AiHuman live module prefab
    /// </summary>
    GameObject AiHumanLiveObj;

    /// <summary>
    /// Background Video module prefab
    /// </summary>
    GameObject BgVideoObj;

    /// <summary>
    /// Caption module prefab
    /// </summary>
    GameObject CaptionTextObj;
    /// <summary>
    /// Video Webm Obj modele prefab
    /// </summary>
    
    GameObject VideoWebmObj;
    /// <summary>
    /// PK Obj modele prefab
    /// </summary>

    GameObject PKObj;
     /// <summary>
    /// AiHuman live module prefab
    /// </summary>
    GameObject AiHumanLive2dObj;
    /// <summary>
    /// Prefab for unit type 14, loaded from "Prefab/DefRanking" in Start.
    /// </summary>
    GameObject RankingObj;

    /// <summary>
    /// background parent has the iPhone model and a canvas (background images)
    /// </summary>
    GameObject _backCavasParent;
    /// <summary>
    /// background parent with four canvases 
    /// </summary>
    GameObject _frontCanvasParent;
    /// <summary>
    /// IPhone7P model
    /// </summary>
    GameObject _modelParent;

    /// <summary>
    /// IPhone7P model parent
    /// </summary>
    GameObject _videoParent;

    //RawImage moudle prefab
    RawImage BgRawImage;

    /// <summary>
    /// Disabled child "Mask" under Front_Canvas/BackGround, found in Start; while it is active
    /// CanEdit is false and LateUpdate ignores all editing input.
    /// </summary>
    GameObject _mask;

    GameObject _playMoveUI;

    List<UnitData> temp;

    /// <summary>
    /// Object built by the latest second pass of LoadModuleData; reset to null before each build so
    /// a type that creates nothing returns 0.
    /// </summary>
    GameObject go;

    bool isLoad;

    /// <summary>
    /// Init the Ui layout
    /// </summary>
    void Awake () {
        // Last instance to wake wins; Unity runs every scene Awake before any Start, so other
        // scripts can use Instance from their Start.
        Instance = this;

        //获取画布transform
        canvasTrans = GameObject.Find ("Front_Canvas").transform;
        
        //获取各个模块从属对象的transform
        transModuleParent = GameObject.Find ("Front_Canvas/BackGround/PlayGameParent").transform;
        //背景
        transBackParent = GameObject.Find ("Back_Canvas/BackGround/PlayGameParent").transform;
    }

    /// <summary>
    /// Repeats the transform lookups of Awake and the two container lookups of Start, but reloads
    /// no prefabs and does not refresh _modelParent or _mask.
    /// </summary>
    public void ReInit()
    {
        //获取画布transform
        canvasTrans = GameObject.Find("Front_Canvas").transform;

        //获取各个模块从属对象的transform
        transModuleParent = GameObject.Find("Front_Canvas/BackGround/PlayGameParent").transform;
        //背景
        transBackParent = GameObject.Find("Back_Canvas/BackGround/PlayGameParent").transform;
        // Both containers are found by name anywhere under their canvas, not by the fixed path
        // used for transModuleParent and transBackParent.
        _backCavasParent = Utils_tools.FindDeepChild(GameObject.Find("Back_Canvas"), "PlayGameParent").gameObject;
        _frontCanvasParent = Utils_tools.FindDeepChild(GameObject.Find("Front_Canvas"), "PlayGameParent").gameObject;
    }


    /// <summary>
    /// Destroys every front element and rebuilds it from stored data. Names are collected first
    /// because Destroy is deferred to the end of the frame, and the cache entries go with them, so
    /// that LoadModuleData builds new objects instead of reusing the dying ones. Each name must be
    /// a key in ModuleDataDic, or the lookup throws.
    /// </summary>
    public void DragWindow()
    {
        //移除已有的数据
        List<string> tempKeyList = new List<string>();
        //移除前景
        int childCount = _frontCanvasParent.transform.childCount;
        // childCount is read once; Destroy only takes effect at the end of the frame, so every
        // child keeps its index while the loop runs.
        for (int i = 0; i < childCount; i++)
        {
            GameObject child = _frontCanvasParent.transform.GetChild(i).gameObject;
            tempKeyList.Add(child.name);
            GameObject.Destroy(child);
            // Without this removal the first pass of LoadModuleData would find the cached entry
            // and reactivate the object being destroyed.
            Singleton<ServerDataControll>.Instance._allCreatObj.Remove(child.name);
        }
        foreach (var item in tempKeyList)
        {
            UnitData unitData = Singleton<ServerDataControll>.Instance.ModuleDataDic[item];
            // Passes the stored data back in, so LoadModuleData overwrites the entry with a clone
            // of itself; the empty type means no alpha or realtime hiding is applied.
            LoadModuleData(unitData,true);
        }
    }

    // Use this for initialization
   
    void Start () {
        // Logs the screen size in pixels, as "1920::1080" on a 1920 by 1080 display.
        UnityEngine.Debug.Log(Screen.width.ToString() + "::" + Screen.height.ToString());

        //从指定路径加载模块预制体
        DefImageObj = Resources.Load<GameObject> ("Prefab/DefImage");
        DefTextObj = Resources.Load<GameObject>("Prefab/DefText");
        // This video prefab serves type 2 on the back container and type 6 on the front container
        // whenever the URL is not .webm.
        DefVideo1Obj = Resources.Load<GameObject>("Prefab/DefVideo2");
        AiHumanObj = Resources.Load<GameObject>("Prefab/AiHumanTransparent");
        AiHuman3Obj = Resources.Load<GameObject>("Prefab/AiHumanGreen");
        AiHumanLiveObj = Resources.Load<GameObject>("Prefab/TCPlayer");
        AiHumanLive2dObj = Resources.Load<GameObject>("Prefab/AiHumanLive2D");
        // Loaded as a RawImage component; LoadModuleData instantiates its gameObject for image
        // backgrounds.
        BgRawImage = Resources.Load<RawImage>("Prefab/BgRawImage");
        BgVideoObj = Resources.Load<GameObject>("Prefab/BgVideo");
        CaptionTextObj = Resources.Load<GameObject>("Prefab/CaptionText");
        VideoWebmObj = Resources.Load<GameObject>("Prefab/Webm");
        RankingObj = Resources.Load<GameObject>("Prefab/DefRanking");
        PKObj = Resources.Load<GameObject>("Prefab/QAPK");

        _backCavasParent = Utils_tools.FindDeepChild(GameObject.Find("Back_Canvas"), "PlayGameParent").gameObject;
        _frontCanvasParent = Utils_tools.FindDeepChild(GameObject.Find("Front_Canvas"), "PlayGameParent").gameObject;
        // ShowHideObj toggles this object's children along with the two containers.
        _modelParent = GameObject.Find("ModelParent");
        //hook
        GameObject _glass = GameObject.Find("Front_Canvas").transform.Find("BackGround").gameObject;

        // GameObject.Find skips inactive objects, so the mask, which starts hidden, is searched
        // for under its visible BackGround parent.
        _mask = Utils_tools.FindDisableChild(_glass, "Mask");
        // Throws if the mask was not found, so Start stops here without it.
        UnityEngine.Debug.Log("mask:"+_mask.name);
    }

    /// <summary>
    /// Fits targetObj to a centered 9:16 column of full screen height and records the resulting
    /// anchors. Height * 9 / 16 uses integer division: on a 1920 by 1080 screen right_width is 607,
    /// the side margin is (1920 − 607) / 2 = 656.5, so anchorMin.x ≈ 0.342 and anchorMax.x ≈ 0.658.
    /// </summary>
    public void SetObjPoint(GameObject targetObj)
    {
        var Width = UnityEngine.Screen.width;
        var Height = UnityEngine.Screen.height;
        float right_width = Height * 9 / 16;
        targetObj.transform.GetComponent<RectTransform>().anchorMin = new Vector2((Width - right_width) / 2 / Width, 0);
        targetObj.transform.GetComponent<RectTransform>().anchorMax = new Vector2(((Width - right_width) / 2 + right_width) / Width, 1);


        //记录最终的值
        Singleton<ServerDataControll>.Instance.vector2AnchorMin = targetObj.transform.GetComponent<RectTransform>().anchorMin;
        Singleton<ServerDataControll>.Instance.vector2AnchorMax = targetObj.transform.GetComponent<RectTransform>().anchorMax;


        // Centers the rect after the anchors change, then sets its size in pixels to right_width
        // by Height relative to those anchors.
        targetObj.transform.GetComponent<RectTransform>().localPosition = Vector3.zero;
        targetObj.transform.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, right_width);
        targetObj.transform.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Height);

    }

    /// <summary>
    /// True exactly when the mask is hidden; LateUpdate checks it every frame.
    /// </summary>
    public bool CanEdit => !_mask.activeSelf;

    /// <summary>
    /// Locks editing by showing the mask and closes the command panel.
    /// </summary>
    public void DontEdit()
    {
        UnityEngine.Debug.Log("DontEdit");
        _mask.SetActive(true);

        MBSingleton<UIManager>.Instance.CloseUI("UI/Widget/CmdPanel");
    }

    /// <summary>
    /// Unlocks editing and shows the command panel attached to the "BroadcastDWMRight" view.
    /// </summary>
    public void DoEdit()
    {
        UnityEngine.Debug.Log("DoEdit");
        _mask.SetActive(false);

        MBSingleton<UIManager>.Instance.ShowUI("UI/Widget/CmdPanel", UIName.GetAttchView("BroadcastDWMRight"));

        // Clears the clipboard and the undo history so nothing copied or recorded before the lock
        // carries over into the new edit session.
        cancelCopyWidget();
        resetCommandPool();
    }

    /// <summary>
    /// Sets the active state of every direct child of the back container, the front container and
    /// the model parent; the caches and ModuleDataDic are not touched.
    /// </summary>
    public void ShowHideObj(bool isShow)
    {
        //背景控制
        int childCount = _backCavasParent.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            _backCavasParent.transform.GetChild(i).gameObject.SetActive(isShow);
        }
        //前景
        childCount = _frontCanvasParent.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            _frontCanvasParent.transform.GetChild(i).gameObject.SetActive(isShow);
        }
        childCount = _modelParent.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            _modelParent.transform.GetChild(i).gameObject.SetActive(isShow);
        }
    }

    //资源重置
    public void ResetScene()
    {
        //背景控制
        int childCount = _backCavasParent.transform.childCount;
        // Hides every background object regardless of its type.
        for (int i = 0; i < childCount; i++)
        {
            _backCavasParent.transform.GetChild(i).gameObject.SetActive(false);
        }
        List<string> backKeyList = new List<string>();
        List<string> otherKeyList = new List<string>();
        //移除已有的数据
        foreach (KeyValuePair<string, UnitData> item in Singleton<ServerDataControll>.Instance.ModuleDataDic)
        {
            UnitData unitData = item.Value;
            // Ids of types "8" and "9" are collected into the set whose front objects stay
            // visible; every other front object is only hidden, so its cache entry survives for
            // later reuse by LoadModuleData.
            if (unitData.unit_type == "8"|| unitData.unit_type == "9") //背景和ai人和tts保留
            {
                backKeyList.Add(item.Key);
            }
            else
            {
                otherKeyList.Add(item.Key);
            }
        }
        //移除前景
        childCount = _frontCanvasParent.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            GameObject child = _frontCanvasParent.transform.GetChild(i).gameObject;
            // Front objects are matched to their data by name, since LoadModuleData names each
            // object after its unit id.
            if (!backKeyList.Contains(child.name))
            {
                child.SetActive(false);
            }
        }
        // Logs the front child count, which includes both kept and hidden objects.
        CommonUtil.LogInfo($"ResetScene count:{childCount}");

    }
    /// <summary>
    /// Unlike ResetScene, destroys objects and removes their data: every background object goes,
    /// and front objects and entries are removed for all ids except type "8". The data of type "8"
    /// units stays in ModuleDataDic.
    /// </summary>
    public void ClearAll()
    {

        //背景控制
        int childCount = _backCavasParent.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            // Destroy is deferred until the end of the frame, so the indices stay valid during the
            // loop.
            GameObject.Destroy(_backCavasParent.transform.GetChild(i).gameObject);
        }

        List<string> backKeyList = new List<string>();
        List<string> otherKeyList = new List<string>();
        //移除已有的数据
        foreach (KeyValuePair<string, UnitData> item in Singleton<ServerDataControll>.Instance.ModuleDataDic)
        {
            UnitData unitData = item.Value;
            // Only type "8" counts as kept here, so presenters of type "9" are destroyed, unlike
            // in ResetScene.
            if (unitData.unit_type == "8") //背景保留
            {
                backKeyList.Add(item.Key);
            }
            else
            {
                otherKeyList.Add(item.Key);
            }
        }
        //移除前景
        childCount = _frontCanvasParent.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            GameObject child = _frontCanvasParent.transform.GetChild(i).gameObject;
            if (!backKeyList.Contains(child.name))
            {
                GameObject.Destroy(child);
            }
        }
        //前景元素数据移除
        foreach (var item in otherKeyList)
        {
            // Keys are removed in a separate loop over a copied list, because changing
            // ModuleDataDic while the foreach above enumerates it would throw
            // InvalidOperationException.
            if (Singleton<ServerDataControll>.Instance.ModuleDataDic.ContainsKey(item))
            {
                Singleton<ServerDataControll>.Instance.ModuleDataDic.Remove(item);
            }
            if (Singleton<ServerDataControll>.Instance._allCreatObj.ContainsKey(item))
            {
                Singleton<ServerDataControll>.Instance._allCreatObj.Remove(item);
            }
            
        }
        //背景移除
        Singleton<ServerDataControll>.Instance._allBackObj.Clear();
    }
   

    /// <summary>
    /// 1 selects the horizontal initial width and height in LoadModuleData; any other value selects
    /// the show-screen pair.
    /// </summary>
    public int ScreenMode = 2;

        /// <summary>
        /// Load UI module
        /// </summary>
        /// <param name="unitData"></param>
        /// <returns></returns>
        public int LoadModuleData(UnitData unitData, bool isEdit = true, string type = "")
    {
        // Returns the instance id of the object that now shows unitData, or 0. isEdit is passed to
        // VideoScale2.ResetVideo. A type of "animation" starts text, image and video objects at
        // alpha 0, and "realtime" creates them inactive.
        UnityEngine.Debug.Log("LoadModuleData:" + JsonUtility.ToJson(unitData));
        CommonUtil.LogDebug($"LoadModuleData=> type:{unitData.unit_type},hierarchy:{unitData.attr.hierarchy}");
        int initWidth = 0;
        int initHeight = 0;
        if (ScreenMode == 1)
        {
            initWidth = CommonUtil.INIT_HORIZONSCREEN_WIDTH;
            initHeight = CommonUtil.INIT_HORIZONSCREEN_HEIGHT;
        }
        else
        {
            initWidth = CommonUtil.INIT_SHOWSCREEN_WIDTH;
            initHeight = CommonUtil.INIT_SHOWSCREEN_HEIGHT;
        }
        UnitData oldUnit;
        if (!Singleton<ServerDataControll>.Instance.ModuleDataDic.ContainsKey(unitData.id))
        {
            UnityEngine.Debug.Log("LoadModuleData: data not exist");
            // A clone is stored rather than the caller's instance; on first sight oldUnit is a
            // clone of the new data, so its mat_id always matches.
            Singleton<ServerDataControll>.Instance.ModuleDataDic.Add(unitData.id, unitData.clone());
            oldUnit = unitData.clone();
        }
        else
        {
            // oldUnit holds the previous data so the background branch can tell whether its
            // material changed before the entry is replaced.
            oldUnit = Singleton<ServerDataControll>.Instance.ModuleDataDic[unitData.id].clone();
            UnityEngine.Debug.Log("LoadModuleData oldUnit:" + JsonUtility.ToJson(oldUnit));
            Singleton<ServerDataControll>.Instance.ModuleDataDic[unitData.id] = unitData.clone();
        }
        // First pass: reuse an existing object for this id when possible and return early. An
        // unparsable unit_type skips both passes and falls through to the final return with no
        // object.
        if (int.TryParse(unitData.unit_type, out int unitType))
        {

            GameObject existObj = null;
            // A background hides every existing background first, so at most the one loaded now
            // ends up visible.
            if (unitType == 1)
            {
                //先隐藏现有背景
                int childCount = _backCavasParent.transform.childCount;
                for (int i = 0; i < childCount; i++)
                {
                    _backCavasParent.transform.GetChild(i).gameObject.SetActive(false);
                }
                if (Singleton<ServerDataControll>.Instance._allBackObj.ContainsKey(unitData.id))
                {
                    //如果数据未修改，则直接显示即可
                    if (oldUnit.attr.mat_id == unitData.attr.mat_id)
                    {
                        // Same material: the cached background is shown again and returned below;
                        // a video background also restarts its playback for this id.
                        Singleton<ServerDataControll>.Instance._allBackObj[unitData.id].newObj.SetActive(true);
                        existObj = Singleton<ServerDataControll>.Instance._allBackObj[unitData.id].newObj;
                        //是否是视频背景
                        BgVideoControl bgVideo = existObj.GetComponent<BgVideoControl>();
                        if(bgVideo != null)
                        {
                            bgVideo.ResetVideo(unitData.id);
                        }

                    }
                    //已经创建，但数据发生修改，则删除原来的object
                    else
                    {
                        CommonUtil.LogInfo("LoadModuleData background destory!" + unitData.id);
                        // Changed material: the old object is destroyed and existObj stays null,
                        // so the second pass builds a new one and overwrites the cache entry.
                        GameObject.Destroy(Singleton<ServerDataControll>.Instance._allBackObj[unitData.id].newObj);
                    }
                }
            }
            else if(unitType!=9)
            {
                // Every type except 1 and 9 looks in _allCreatObj; the cached object is hidden
                // here and reactivated by the matching branch below. Type 9 never skips this
                // lookup by reuse and is always rebuilt.
                if (Singleton<ServerDataControll>.Instance._allCreatObj.ContainsKey(unitData.id))
                {
                    Singleton<ServerDataControll>.Instance._allCreatObj[unitData.id].newObj.SetActive(false);
                    existObj = Singleton<ServerDataControll>.Instance._allCreatObj[unitData.id].newObj;
                }
            }
            // Captions are moved to the sibling index given by hierarchy and their text is
            // refreshed; int.Parse throws if hierarchy is not an integer.
            if (existObj != null && unitType==10)
            {
                existObj.SetActive(true);
                existObj.transform.SetSiblingIndex(int.Parse(unitData.attr.hierarchy));
                existObj.GetComponent<CaptionComponent>().UpdateSubtitles();
                return existObj.GetInstanceID();
            }
            // Reused PK widgets reload the activity list for their activity_id.
            if (existObj != null && unitType == 13)
            {
                existObj.SetActive(true);
                existObj.transform.SetSiblingIndex(int.Parse(unitData.attr.hierarchy));
                ActivityController.Instance.refreshActivityList(ActivityController.UseActivityType.PK, unitData.attr.activity_id);
                return existObj.GetInstanceID();
            }
            // Reused ranking widgets reload their activity list the same way, but their title text
            // is not refreshed here.
            if (existObj != null && unitType == 14)
            {
                existObj.SetActive(true);
                existObj.transform.SetSiblingIndex(int.Parse(unitData.attr.hierarchy));
                ActivityController.Instance.refreshActivityList(ActivityController.UseActivityType.Ranking, unitData.attr.activity_id);
                return existObj.GetInstanceID();
            }
            // Generic reuse for the remaining types, including backgrounds with an unchanged
            // material.
            if (existObj != null && unitType != 9)
            {
                // Types 4, 5 and 6 must carry a CanvasGroup; an animation load keeps the object
                // invisible until the animation raises alpha.
                if(( unitType == 4 || unitType == 5 || unitType == 6) && type=="animation")//动画时，已经创建
                {
                    existObj.GetComponent<CanvasGroup>().alpha = 0;
                }
                else if (unitType == 4 || unitType == 5 || unitType == 6)
                {
                    // Other loads set alpha back to 1, undoing any earlier animation load that
                    // left it at 0.
                    existObj.GetComponent<CanvasGroup>().alpha = 1;
                }

                existObj.SetActive(true);
                existObj.transform.SetSiblingIndex(int.Parse(unitData.attr.hierarchy));
                // Only video widgets have VideoScale2; the isEdit flag is passed on to its reset.
                VideoScale2 videoScale = existObj.GetComponent<VideoScale2>();
                if(videoScale != null)
                {
                    videoScale.ResetVideo(isEdit);
                }
                return existObj.GetInstanceID();
            }
        }
           
        // Second pass: build a new object. Types 3, 7 and 8, and unknown values, create nothing,
        // so no object is cached under this id.
        go = null;
        // Cache record for this id, filled in and stored after the switch.
        UnitDataPro tUnit = new UnitDataPro();
        // Each load overwrites the global studio id with this unit's value.
        Singleton<ServerDataControll>.Instance.studio_id = unitData.studio_id;
        
        int typeInt = 0;
        if (int.TryParse(unitData.unit_type, out typeInt))
        {
            UnityEngine.Debug.Log($"====== num: {typeInt} ======");
            switch (typeInt)
            {
                // Hides all backgrounds again, because a changed-material background reaches this
                // case after the first pass.
                case 1:
                    UnityEngine.Debug.Log("LoadModuleData: new load");
                    //背景控制
                    int childCount = _backCavasParent.transform.childCount;
                    for (int i = 0; i < childCount; i++)
                    {
                        _backCavasParent.transform.GetChild(i).gameObject.SetActive(false);
                    }

                    // mat_type "2" is a video background; it is cached only after the switch,
                    // unlike the image branch.
                    if (unitData.attr.mat_type == "2")//视频背景
                    {
                        go = GameObject.Instantiate(BgVideoObj, _backCavasParent.transform);
                        go.name = unitData.id;
                        go.GetComponent<BgVideoControl>().SetData(unitData);
                    }
                    else
                    {
                        go = GameObject.Instantiate(BgRawImage.gameObject, _backCavasParent.transform);
                        go.name = unitData.id;

                        //缓存对象
                        tUnit.number = 1;
                        tUnit.newObj = go;
                        if (Singleton<ServerDataControll>.Instance._allBackObj.ContainsKey(unitData.id))
                        {
                            Singleton<ServerDataControll>.Instance._allBackObj[unitData.id] = tUnit;
                        }
                        else
                        {
                            Singleton<ServerDataControll>.Instance._allBackObj.Add(unitData.id, tUnit);
                        }
                        // Uses the "0" studio folder when a file named by mat_id exists in its
                        // material cache, and otherwise falls back to the unit's own studio_id.
                        var targetStuId = "0";
                        if (!System.IO.File.Exists(Application.persistentDataPath + "/materialcache/0/" + unitData.attr.mat_id))
                        {
                            //没找到0用户的，用原来的
                            targetStuId = unitData.studio_id;
                        }
                        //加载图片
                        CoroutineHelper.Instance.DownLoadCourseImage(new List<ImageData>() { new ImageData { name = unitData.id, url = unitData.attr.mat_url, mat_id= unitData.attr.mat_id,studio_id= targetStuId} }, delegate (ImageData image)
                        {
                            // The callback can run after this method returns; if the id left
                            // _allBackObj in the meantime, as ClearAll does, the texture is
                            // dropped.
                            Debug.Log("LoadModuleData DownLoadCourseImage:" + image.name);
                            if (!Singleton<ServerDataControll>.Instance._allBackObj.ContainsKey(image.name))
                            {
                                return;
                            }
                            Debug.Log("LoadModuleData DownLoadCourseImage existkey: " + image.name);
                            // The texture goes to whatever object is cached under the id when the
                            // callback runs, which can be a newer one than the object created
                            // here.
                            Singleton<ServerDataControll>.Instance._allBackObj[image.name].newObj.GetComponent<RawImage>().texture = image.texture;
                            float alpha;
                            // Transparency is applied only when it parses; "0.5" gives a white
                            // tint with alpha 0.5, and a value that fails to parse leaves the
                            // prefab color unchanged.
                            if (float.TryParse(unitData.attr.transparency, out alpha))
                            {
                                Singleton<ServerDataControll>.Instance._allBackObj[image.name].newObj.GetComponent<RawImage>().color = new Color(1, 1, 1, alpha);
                            }
                        });
                    }
                    break;
                // Type 2 is a video placed on the back container but cached in _allCreatObj,
                // because only type 1 uses _allBackObj.
                case 2:
                    go = GameObject.Instantiate(DefVideo1Obj, _backCavasParent.transform);
                    UIControllBase scp1 = go.GetComponent<UIControllBase>();
                    go.name = unitData.id;
                    scp1.Init(Singleton<ServerDataControll>.Instance.ModuleDataDic[go.name], this);
                    break;
                // Types 3, 7 and 8 build nothing, so go stays null.
                case 3:
                    break;
                case 4:
                    go = GameObject.Instantiate(DefTextObj, transModuleParent);
                    go.name = unitData.id;
                    if (type == "animation")
                    {
                        go.GetComponent<CanvasGroup>().alpha = 0;
                    }
                    //实时推流需要先隐藏后加载
                    if(type == "realtime")
                    {
                        go.SetActive(false);
                    }
                    // The name is set before Init because the stored clone is looked up by
                    // go.name.
                    go.GetComponent<UIControllBase>().Init(Singleton<ServerDataControll>.Instance.ModuleDataDic[go.name], this);
                    break;
                case 5:
                    go = GameObject.Instantiate(DefImageObj, transModuleParent);
                    go.name = unitData.id;
                    if (type == "animation")
                    {
                        go.GetComponent<CanvasGroup>().alpha = 0;
                    }
                    //实时推流需要先隐藏后加载
                    if (type == "realtime")
                    {
                        go.SetActive(false);
                    }
                    go.GetComponent<UIControllBase>().Init(Singleton<ServerDataControll>.Instance.ModuleDataDic[go.name], this);
                    break;
                // The culture-sensitive, case-sensitive IndexOf picks the webm prefab: "clip.webm"
                // gives videotype 2, and "clip.mp4" or "clip.WEBM" gives 1.
                case 6:
                    {
                        int videotype = 1;
                        if (unitData.attr.mat_url.IndexOf(".webm") != -1)
                        {
                            videotype = 2;
                        }
                        if (videotype == 1)
                        {
                            go = GameObject.Instantiate(DefVideo1Obj, transModuleParent);
                        }
                        else
                        {
                            go = GameObject.Instantiate(VideoWebmObj, transModuleParent);
                        }

                        UIControllBase scp = go.GetComponent<UIControllBase>();
                        go.name = unitData.id;
                        if (type == "animation")
                        {
                            go.GetComponent<CanvasGroup>().alpha = 0;
                        }
                        //实时推流需要先隐藏后加载
                        if (type == "realtime")
                        {
                            go.SetActive(false);
                        }
                        // Init runs after the optional hiding, so a realtime video is initialized
                        // while inactive.
                        scp.Init(Singleton<ServerDataControll>.Instance.ModuleDataDic[go.name], this);
                        VideoScale2 vs = go.GetComponent<VideoScale2>();
                        if (vs != null)
                        {
                            vs.ResetVideo(isEdit);
                        }
                        break;
                    }
                case 7:
                    break;
                case 8:
                    break;
                case 9://数字人
                    {
                        UnityEngine.Debug.Log("loadModuleData unitData:" + JsonUtility.ToJson(unitData));
                        // Stops the presenters that are playing; the one built earlier under this
                        // id is destroyed, as the new one takes its place in the cache.
                        removeAiHuman();
                        if (Singleton<ServerDataControll>.Instance._allCreatObj.ContainsKey(unitData.id))
                        {
                            GameObject.Destroy(Singleton<ServerDataControll>.Instance._allCreatObj[unitData.id].newObj);
                        }
                        //直接参照正确的人数据
                        if (unitData.attr.figure_type == 11)
                        {
                            // figure_type 11 turns on Live2D mode in RoomController for this and
                            // later presenter loads; any other value turns it off.
                            RoomController.Instance.UsingLive2d = true;
                        }
                        else
                        {
                            RoomController.Instance.UsingLive2d = false;
                        }
                          
                        // Checked in this order: Live2D first, then realtime streaming, then
                        // green-screen material "4", and the transparent presenter last.
                        if (RoomController.Instance.UsingLive2d)//Live2d
                        {
                            go = GameObject.Instantiate(AiHumanLive2dObj, transModuleParent);
                        }
                        else if (RoomController.Instance.RealtimeLiving)//实时推流数字人
                        {
                            go = GameObject.Instantiate(AiHumanLiveObj, transModuleParent);
                        }
                        else if (unitData.attr.mat_type == "4")//绿幕
                        {
                            go = GameObject.Instantiate(AiHuman3Obj, transModuleParent);
                        }
                        else
                        {
                            go = GameObject.Instantiate(AiHumanObj, transModuleParent);
                        }
                        UIControllBase scp = go.GetComponent<UIControllBase>();
                        go.name = unitData.id;
                        scp.Init(Singleton<ServerDataControll>.Instance.ModuleDataDic[go.name], this);
                        break;
                    }
                case 10:
                    {
                        UnityEngine.Debug.Log("====== 字幕 ======");
                        go = GameObject.Instantiate(CaptionTextObj, transModuleParent);
                        go.name = unitData.id;
                        // Captions always start fully visible, whatever type was requested.
                        go.GetComponent<CanvasGroup>().alpha = 1;
                        CaptionComponent scp = go.GetComponent<CaptionComponent>();
                        scp.Init(Singleton<ServerDataControll>.Instance.ModuleDataDic[go.name], this);
                        scp.UpdateSubtitles();
                        break;
                    }
                case 13:
                    {
                        
                        // The PK widget loads its activity list right after Init.
                        go = GameObject.Instantiate(PKObj, transModuleParent);
                        go.name = unitData.id;
                        UIControllBase scp = go.GetComponent<UIControllBase>();
                        scp.Init(Singleton<ServerDataControll>.Instance.ModuleDataDic[go.name], this);
                        ActivityController.Instance.refreshActivityList(ActivityController.UseActivityType.PK, unitData.attr.activity_id);//load
                        break;
                    }
                case 14:
                    {

                        // The ranking id is published before the object exists, so the activity
                        // refresh below can refer to it.
                        ActivityController.Instance.RankingId = unitData.id;
                        go = GameObject.Instantiate(RankingObj, transModuleParent);
                        go.name = unitData.id;
                        UIControllBase scp = go.GetComponent<UIControllBase>();
                        scp.Init(Singleton<ServerDataControll>.Instance.ModuleDataDic[go.name], this);
                        // The new object is found again by its id name, and its "hdtitle" child
                        // gets the rank name when it exists.
                        var titleObj = Utils_tools.FindDeepChild(GameObject.Find(unitData.id), "hdtitle");//修改名称
                        if (titleObj != null)
                        {
                            var textGui = titleObj.gameObject.GetComponent<TextMeshProUGUI>();
                            textGui.text = unitData.attr.rank_name;
                        }
                        ActivityController.Instance.refreshActivityList(ActivityController.UseActivityType.Ranking, unitData.attr.activity_id);//load
                        break;
                    }
                   
            }
        }
        // typeInt is 0 when unit_type does not parse, but then nothing is cached below.
        tUnit.number = typeInt;
        tUnit.newObj = go;

        // The entry is written for every parsable type even when go is null, so types 3, 7 and 8
        // store a record whose newObj is null.
        if (int.TryParse(unitData.unit_type, out int type2))
        {
            if (type2 == 1)
            {
                if (Singleton<ServerDataControll>.Instance._allBackObj.ContainsKey(unitData.id))
                {
                    Singleton<ServerDataControll>.Instance._allBackObj[unitData.id] = tUnit;
                }
                else
                {
                    Singleton<ServerDataControll>.Instance._allBackObj.Add(unitData.id, tUnit);
                }
            }
            else
            {

                if (Singleton<ServerDataControll>.Instance._allCreatObj.ContainsKey(unitData.id))
                {
                    Singleton<ServerDataControll>.Instance._allCreatObj[unitData.id] = tUnit;
                }
                else
                {
                    Singleton<ServerDataControll>.Instance._allCreatObj.Add(unitData.id, tUnit);
                }
            }
        }
        // 0 when this call created nothing.
        return go ? go.GetInstanceID() : 0;
    }

    /// <summary>
    /// Asks every direct front child that has a TCPlayer to replay.
    /// </summary>
    public void UpdateHumanUrl()
    {
        //将AiHuman清除
        int childCount = transModuleParent.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = transModuleParent.GetChild(i);
            if (child)
            {
                TCPlayer scp = child.GetComponent<TCPlayer>();
                if (scp)
                {
                    scp.rePlay();
                }
            }
        }
    }
    /// <summary>
    /// Stops every direct front child that implements IAiHuman; grandchildren are not searched.
    /// </summary>
    public void StopAniHuman()
    {
        //将AiHuman清除
        int childCount = transModuleParent.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = transModuleParent.GetChild(i);
            if (child)
            {
                IAiHuman scp = child.GetComponent<IAiHuman>();
                if (scp != null)
                {
                    CommonUtil.LogDebug("StopAniHuman:"+ scp);
                    scp.StopPlay();
                }
            }
        }
    }
    /// <summary>
    /// Only stops presenters; destroying them is left to the caller.
    /// </summary>
    private void removeAiHuman()
    {
        //先停下来
        StopAniHuman();
    }

    /// <summary>
    /// Copies any texture into a readable RGB24 Texture2D, which drops alpha. ReadPixels reads from
    /// the active RenderTexture, so the blit target must be made active first, and the previous
    /// active target is restored before the temporary one is released.
    /// </summary>
    Texture2D TextureToTexture2D(Texture texture,int width,int height)
    {
        Texture2D texture2D = new Texture2D(width, height, TextureFormat.RGB24, false);
        RenderTexture currentRT = RenderTexture.active;
        RenderTexture renderRT = RenderTexture.GetTemporary(width, height, 32);
        Graphics.Blit(texture, renderRT);

        RenderTexture.active = renderRT;
        //这种写法，会被认为texture是设置成可写的种格式
        texture2D.ReadPixels(new UnityEngine.Rect(0, 0, renderRT.width, renderRT.height), 0, 0);
        texture2D.Apply();

        RenderTexture.active = currentRT;
        RenderTexture.ReleaseTemporary(renderRT);
        return texture2D;
    }

    /// <summary>
    /// Synchronous UI
    /// </summary>
    /// <param name="unitData"></param>
    public void UpdateModuleData(UnitData unitData)
    {
        // Only ids already in ModuleDataDic are updated, and the caller's instance is stored as
        // is, without a clone. For the listed types an event named after the type is sent, so type
        // 5 sends "5-InputUpdateHome"; types 1, 3, 7 and 8 are only stored.
        UnityEngine.Debug.Log("UpdateModuleData:" +JsonUtility.ToJson(unitData));
        if (Singleton<ServerDataControll>.Instance.ModuleDataDic.ContainsKey(unitData.id))
        {
            Singleton<ServerDataControll>.Instance.ModuleDataDic[unitData.id] = unitData;
            if (int.TryParse(unitData.unit_type, out int unitType))
            {
                UnityEngine.Debug.Log($"====== num1: {unitType} ======");
                switch (unitType)
                {
                    case 2:
                    case 4:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 13:
                    case 14:
                        // A webm video also sends "1000-InputUpdateHome" before its
                        // "6-InputUpdateHome" event.
                        if (unitType == 6 && unitData.attr.mat_url.IndexOf(".webm") != -1)
                        {
                            Singleton<EventManager>.Instance.Send("1000-InputUpdateHome",
                                Singleton<ServerDataControll>.Instance.ModuleDataDic[unitData.id]);
                        }
                        if (unitType == 14 )
                        {
                            // Rankings update their title text directly before notifying
                            // listeners.
                            var titleObj = Utils_tools.FindDeepChild(GameObject.Find(unitData.id), "hdtitle");//修改名称
                            if (titleObj != null)
                            {
                                var textGui = titleObj.gameObject.GetComponent<TextMeshProUGUI>();
                                textGui.text = unitData.attr.rank_name;
                            }
                            Singleton<EventManager>.Instance.Send("14-InputUpdateHome",
                               Singleton<ServerDataControll>.Instance.ModuleDataDic[unitData.id]);
                        }
                        else
                        {
                            Singleton<EventManager>.Instance.Send($"{unitType}-InputUpdateHome",
                                Singleton<ServerDataControll>.Instance.ModuleDataDic[unitData.id]);
                        }
                        break;

                }
            }
        }

    }

    public void SetSiblingIndex(UnitData unitData)
    {
        // Only forwards the data to listeners of "SetSiblingIndex"; no object is reordered here.
        Singleton<EventManager>.Instance.Send("SetSiblingIndex", unitData);
    }

    //=====选中实体的form 单独处理
    List<string> editDIs = new List<string>();
    string currentId = "";
    string lastId = "";
    /// <summary>
    /// on adds the id without creating duplicates; off removes every occurrence.
    /// </summary>
    public void SetCurrentId(string id,bool on)
    {
        if (on)
        {
            if (!editDIs.Contains(id))
            {
                editDIs.Add(id);
            }
        }
        else
        {
            editDIs.RemoveAll(x => x == id);
        }
        CommonUtil.LogInfo($"SetCurrentId id:{id},on:{on}");
    }

    /// <summary>
    /// currentId changes only on a left-button press in LateUpdate and is cleared after a delete.
    /// </summary>
    public string GetCurrentId()
    {
        return currentId;
    }
    public string GetLastId()
    {
        return lastId;
    }

    public bool HoverCopyPasteBtn { get; set; }

    //提交团队数据同步,这里要分类
    public void ClickModelUpdateModuleData(GameObject obj,UnitData unitData, bool update = true) {

        // obj is used only in the log; the caller's instance replaces the stored data before the
        // attributes are synced.
        UnityEngine.Debug.Log("ClickModelUpdateModuleData:id::"+unitData.id +":::"+ obj.name+":"+ JsonUtility.ToJson(unitData));
        Singleton<ServerDataControll>.Instance.ModuleDataDic[unitData.id] = unitData;

        UnitController.Instance.syncUnitAttr(unitData.id, update, unitData.attr);
    }


    /// <summary>
    /// Editing input is read only while the room status is "0" and the mask is hidden. LateUpdate
    /// runs after every Update, so SetCurrentId calls made in Update in the same frame are already
    /// counted.
    /// </summary>
    void LateUpdate()
    {
        if (RoomController.Instance.RoomInfo?.status == "0" && CanEdit)
        {
            if (Input.GetMouseButtonDown(0))
            {
                lastId = currentId;
                // One listed id selects it, as ["a"] gives "a"; none or several, as ["a","b"],
                // clear the selection.
                currentId = editDIs.Count == 1 ? editDIs[0] : "";
                CommonUtil.LogInfo("Widget=> select edit id:" + currentId + ",lastId:" + lastId);
            }
            // Only the left Control key is checked; copy with no selection clears the clipboard.
            if (Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKeyDown(KeyCode.C))
                {
                    copyWidget(currentId);
                }
                else if (Input.GetKeyDown(KeyCode.V))
                {
                    pasteWidget();
                }
            }

            //撤销重做
            if (Input.GetKey(KeyCode.LeftControl))
            {
                // Undo and redo need no selection, so they run before the early return below.
                if (Input.GetKeyDown(KeyCode.Z))
                {
                    // Undo Event
                    CmdPool.Undo();
                }
                else if (Input.GetKeyDown(KeyCode.Y))
                {
                    // redo Event
                    CmdPool.Redo();
                }

            }

            // Delete and arrow moves need a selected id.
            if (string.IsNullOrEmpty(currentId))
            {
                return;
            }
            if (Input.GetKeyDown(KeyCode.Delete))
            {

                // Deletion runs once per key press; currentId is then cleared so the moves below
                // do nothing.
                delWidget(currentId);
                currentId = "";
            }
            // GetKey repeats every frame while held: at 60 frames per second one second of Up adds
            // about 0.12 to y, and two held arrows move on both axes.
            if (Input.GetKey(KeyCode.UpArrow))
            {
                moveWidget(KeyCode.UpArrow, currentId);
            }
            if (Input.GetKey(KeyCode.DownArrow))
            {
                moveWidget(KeyCode.DownArrow, currentId);
            }
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                moveWidget(KeyCode.LeftArrow, currentId);
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                moveWidget(KeyCode.RightArrow, currentId);
            }

            // Releasing any arrow commits the move; if another arrow stays held, the next frame
            // opens a new command.
            if (Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.DownArrow) || Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.RightArrow))
            {
                moveWidgetEnd();
            }
        }
    }

    /// <summary>
    /// Destroys the object first, then tells UnitController to delete the unit.
    /// </summary>
    public void delWidget(string unitId)
    {
        CommonUtil.LogInfo("Widget=> delWidget;"+unitId);
        delUnitObject(unitId);
        UnitController.Instance.delUnit(unitId);
    }
    public void delUnitObject(string unitId)
    {
        //隐藏:脚本隐藏不行。由于删除需要还原，直接做了真删除。
        if (Singleton<ServerDataControll>.Instance.ModuleDataDic[unitId].unit_type == "9")//delete num
        {
            // Removing a presenter clears SceneListController's reference, hides top-bar buttons 0
            // and 1, shows button 2 and makes the "LiveMLTTitle2" label visible.
            SceneListController.Instance.AihumanId = "";
            SceneListController.Instance.aihumanUnit = null;
            RoomController.Instance.topBar.ShowBtn(0, false);
            RoomController.Instance.topBar.ShowBtn(1, false);
            RoomController.Instance.topBar.ShowBtn(2, true);
            UIName.GetRootView().Q<Label>("LiveMLTTitle2").style.visibility = Visibility.Visible;
        }
        // Both indexers throw KeyNotFoundException for an unknown id; the object is destroyed only
        // if it is still alive, which also covers a null newObj.
        if (Singleton<ServerDataControll>.Instance._allCreatObj[unitId].newObj)
        {
            GameObject.Destroy(Singleton<ServerDataControll>.Instance._allCreatObj[unitId].newObj);
        }
        Singleton<ServerDataControll>.Instance._allCreatObj.Remove(unitId);
    }
    /// <summary>
    /// Clipboard holding a clone taken at copy time rather than the live entry.
    /// </summary>
    UnitData unit_copy;
    public void copyWidget(string unitId)
    {
        if (string.IsNullOrEmpty(unitId))
        {
            cancelCopyWidget();
            return;
        }
        CommonUtil.LogInfo("Widget=> copyWidget;"+unitId);
        string type = Singleton<ServerDataControll>.Instance.ModuleDataDic[unitId].unit_type;
        // Only text, image and video widgets can be copied; copying any other type clears the
        // clipboard.
        if (type == "4" || type == "5" || type == "6")
        {
            CommonUtil.LogInfo("Widget=> save copy id, type;" + type);
            unit_copy = Singleton<ServerDataControll>.Instance.ModuleDataDic[unitId].clone();
        }
        else
        {
            cancelCopyWidget();
        }
    }
    public void cancelCopyWidget()
    {
        if (unit_copy != null)
        {
            CommonUtil.LogInfo("Widget=> save copy cancel!");
            unit_copy = null;
        }
    }

    public void pasteWidget()
    {
        // The clipboard is kept after pasting, so each Ctrl+V adds another copy.
        if (unit_copy != null)
        {
            CommonUtil.LogInfo("Widget=> pasteWidget;"+unit_copy.id);
            UnitController.Instance.addCopyUnit(unit_copy);
        }
    }

     /// <summary>
     /// Does nothing for an unknown id, since Remove on a missing key only returns false.
     /// </summary>
     public void gameObjectDestroy(string unitId)
    { 
        if (Singleton<ServerDataControll>.Instance._allCreatObj.ContainsKey(unitId))
        {
            GameObject.Destroy(Singleton<ServerDataControll>.Instance._allCreatObj[unitId].newObj);
        }
        Singleton<ServerDataControll>.Instance._allCreatObj.Remove(unitId);

    }

   

    /// <summary>
    /// Passes alpha to every direct front child that has an AiHuman.
    /// </summary>
    public void ShowAihuman(int alpha=1)
    {
        //将AiHuman清除
        int childCount = transModuleParent.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = transModuleParent.GetChild(i);
            if (child)
            {

                AiHuman scp = child.GetComponent<AiHuman>();

                if (scp)
                {
                    scp.ShowAihuman(alpha);
                }
            }
        }
    }
    //属性修改操作cmd
    UnitCommand_Modify move_cmd;
    /// <summary>
    /// Step per frame in the units of attr.x and attr.y. Values are stored with three decimals, so
    /// "0.500" moved up becomes "0.502"; text that does not parse counts as 0, so "abc" becomes
    /// "0.002".
    /// </summary>
    const float MOVE_DELTA = 0.002f;
    public void moveWidget(KeyCode code, string unitId)
    {
        CommonUtil.LogInfo($"Widget=> moveWidget code{code},unitId:{unitId}");
        // The indexer throws for an unknown id, so the null check only catches a null stored
        // value.
        UnitData unit = Singleton<ServerDataControll>.Instance.ModuleDataDic[unitId];
        if (unit != null)
        {
            if (move_cmd == null)
            {
                move_cmd = new UnitCommand_Modify();
                // The state before the first step is recorded once, so a whole key hold becomes
                // one undo step.
                move_cmd.RecordBegin(unit);
            }

            CommonUtil.LogInfo("Widget=> save copy id, type;" + unit.unit_type);
            
            float tempValue = 0;
            if (code == KeyCode.UpArrow)
            {
                float.TryParse(unit.attr.y, out tempValue);
                tempValue += MOVE_DELTA;
                unit.attr.y = tempValue.ToString("0.000");
            }
            else if (code == KeyCode.DownArrow)
            {
                float.TryParse(unit.attr.y, out tempValue);
                tempValue -= MOVE_DELTA;
                unit.attr.y = tempValue.ToString("0.000");
            }
            else if (code == KeyCode.LeftArrow)
            {
                float.TryParse(unit.attr.x, out tempValue);
                tempValue -= MOVE_DELTA;
                unit.attr.x = tempValue.ToString("0.000");
            }
            else if (code == KeyCode.RightArrow)
            {
                float.TryParse(unit.attr.x, out tempValue);
                tempValue += MOVE_DELTA;
                unit.attr.x = tempValue.ToString("0.000");
            }
            // Listeners move the object every frame, but the server sync waits until the key is
            // released.
            Singleton<EventManager>.Instance.Send("UIEventTrigger", new object[] { UIEventType.ChangePos, unit });
        }
    }
    /// <summary>
    /// Commits the move of currentId: syncs the attributes, then records the end state and pushes
    /// the command. It throws if currentId is not in ModuleDataDic.
    /// </summary>
    public void moveWidgetEnd()
    {
        CommonUtil.LogInfo("Widget=> moveWidgetEnd,unitId:"+ currentId);
        UnitData unit = Singleton<ServerDataControll>.Instance.ModuleDataDic[currentId];
        if (unit != null)
        {

            UnitController.Instance.syncUnitAttr(unit.id, true, unit.attr);
            if (move_cmd != null)
            {
                move_cmd.RecordEnd(unit);
                // Goes through the static Instance, which is this object when only one manager
                // exists.
                Instance.CmdPool.Do(move_cmd);
                move_cmd = null;
            } 
            else
            {
                CommonUtil.LogError("Widget=> mov_context is null!unitId:"+currentId);
            }
        }
    }

    /// <summary>
    /// Undo/redo history of unit commands, used by LateUpdate and cleared by resetCommandPool.
    /// </summary>
    public UnitCommandPool CmdPool = new UnitCommandPool();

    /// <summary>
    /// Drops the history and any open move so an interrupted arrow hold is not committed later.
    /// </summary>
    public void resetCommandPool()
    {
        CmdPool.Reset();
        move_cmd = null;
    }

}
