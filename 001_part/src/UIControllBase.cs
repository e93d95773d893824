using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Base of every element on the canvases (text, image, video, presenter, caption, ...). Init hands
/// it its unit; from then on the "&lt;unit_type&gt;-InputUpdateHome" channel of the EventManager
/// brings the unit's updates, and "SetSiblingIndex" and the ChangePos event of "UIEventTrigger"
/// its layer and its moves. Each element takes only the updates of its own unit id, which is the
/// name of its object. An element prefab with no class of its own (text, image, QA PK ...)
/// carries this class itself. A click on the element selects its unit for editing.
/// </summary>
public class UIControllBase : MonoBehaviour, IPointerClickHandler
{
    public UnitData modeule;
    public Transform currentTrans;

    private string inputUpdateChannel;

    /// <summary>
    /// The width and height ratio TextureScale keeps; square unless an element has its own.
    /// </summary>
    protected virtual Vector2 DefaultSize => Vector2.one;

    protected virtual void Awake()
    {
        Singleton<EventManager>.Instance.Register("SetSiblingIndex", SetSiblingIndex, null);
        Singleton<EventManager>.Instance.Register("UIEventTrigger", UIEventTrigger, null);
    }

    /// <summary>
    /// A hidden element (another scene shown) is no longer selected.
    /// </summary>
    protected virtual void OnDisable()
    {
        UICanvasManagerInit.Instance.SetCurrentId(name, false);
    }

    protected virtual void OnDestroy()
    {
        UICanvasManagerInit.Instance.SetCurrentId(name, false);
        Singleton<EventManager>.Instance.UnRegister("SetSiblingIndex", SetSiblingIndex);
        Singleton<EventManager>.Instance.UnRegister("UIEventTrigger", UIEventTrigger);
        if (inputUpdateChannel != null)
        {
            Singleton<EventManager>.Instance.UnRegister(inputUpdateChannel, InputUpdateHome);
        }
    }

    protected virtual void Update()
    {
    }

    /// <summary>
    /// The unit's type is known only here (the element is made before its unit is given), so the
    /// update channel of that type is registered here.
    /// </summary>
    public virtual void Init(UnitData modeule, UICanvasManagerInit uICanvasMag)
    {
        this.modeule = modeule;
        currentTrans = transform;
        inputUpdateChannel = modeule.unit_type + "-InputUpdateHome";
        Singleton<EventManager>.Instance.Register(inputUpdateChannel, InputUpdateHome, null);
        InitLoadData(modeule);
    }

    //初始化数据信息
    protected virtual void InitLoadData(UnitData modeule)
    {
        ApplyUnitAttr(modeule);
    }

    //修改中间区域的内容
    protected virtual void InputUpdateHome(object[] param)
    {
        UnitData unit = param[0] as UnitData;
        if (currentTrans != null && unit.id == currentTrans.name)
        {
            modeule = unit;
            ApplyUnitAttr(unit);
        }
    }

    /// <summary>
    /// Fits the element's texture (its first RawImage) into size, keeping the ratio of
    /// DefaultSize: a 16:9 texture in a 1000x1000 element becomes 1000x562.5.
    /// </summary>
    protected void TextureScale(Vector2 size)
    {
        RawImage image = GetComponentInChildren<RawImage>();
        float scale = Math.Min(size.x / DefaultSize.x, size.y / DefaultSize.y);
        image.GetComponent<RectTransform>().sizeDelta = new Vector2(DefaultSize.x * scale, DefaultSize.y * scale);
    }

    /// <summary>
    /// Layer, size, position and rotation of the unit on the element. Width, height, x and y are
    /// fractions of the base screen (landscape for ScreenMode 1, else portrait); rotate is in
    /// degrees clockwise. Transparency goes to the colour of the element's own graphic, as for a
    /// background image: the CanvasGroup's alpha belongs to showing and animating the element.
    /// </summary>
    private void ApplyUnitAttr(UnitData unit)
    {
        int inputWidth;
        int inputHeight;
        if (UICanvasManagerInit.Instance.ScreenMode == 1)
        {   //横屏的情况
            inputWidth = CommonUtil.INIT_HORIZONSCREEN_WIDTH;
            inputHeight = CommonUtil.INIT_HORIZONSCREEN_HEIGHT;
        }
        else
        {   //竖屏的情况
            inputWidth = CommonUtil.INIT_SHOWSCREEN_WIDTH;
            inputHeight = CommonUtil.INIT_SHOWSCREEN_HEIGHT;
        }
        RectTransform rect = currentTrans.GetComponent<RectTransform>();
        currentTrans.SetSiblingIndex(int.Parse(unit.attr.hierarchy));
        rect.sizeDelta = new Vector2(float.Parse(unit.attr.width) * inputWidth, float.Parse(unit.attr.height) * inputHeight);
        rect.anchoredPosition = new Vector2(float.Parse(unit.attr.x) * inputWidth, float.Parse(unit.attr.y) * inputHeight);
        // A unit added without a rotation (the video pickers set none) is not rotated.
        float rotate;
        float.TryParse(unit.attr.rotate, out rotate);
        rect.rotation = Quaternion.Euler(0, 0, -rotate);

        Graphic graphic = GetComponent<Graphic>();
        float alpha;
        if (graphic != null && float.TryParse(unit.attr.transparency, out alpha))
        {
            Color color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }
    }

    /// <summary>
    /// The clicked element becomes the one selected on the canvas (the keyboard edits it from the
    /// next mouse press on) and its unit goes to the right panel.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        string lastId = UICanvasManagerInit.Instance.GetCurrentId();
        if (lastId != "" && lastId != name)
        {
            UICanvasManagerInit.Instance.SetCurrentId(lastId, false);
        }
        UICanvasManagerInit.Instance.SetCurrentId(name, true);
        UICanvasManagerInit.Instance.ClickModelUpdateModuleData(gameObject, modeule, false);
    }

    private void SetSiblingIndex(object[] param)
    {
        UnitData unit = param[0] as UnitData;
        if (currentTrans != null && unit.id == currentTrans.name)
        {
            currentTrans.SetSiblingIndex(int.Parse(unit.attr.hierarchy));
        }
    }

    /// <summary>
    /// A nudge with the arrow keys (UICanvasManagerInit.moveWidget) moves the element at once.
    /// </summary>
    private void UIEventTrigger(object[] param)
    {
        if ((UIEventType)param[0] == UIEventType.ChangePos)
        {
            InputUpdateHome(new object[] { param[1] });
        }
    }
}
