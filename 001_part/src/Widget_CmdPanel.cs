using UnityEngine.UIElements;

/// <summary>
/// The edit-mode command bar over the right panel: copy, paste, undo and redo of canvas units, the
/// same commands as Ctrl+C / Ctrl+V / Ctrl+Z / Ctrl+Y.
/// </summary>
public class Widget_CmdPanel : UIBase
{
    public const string VIEW = "UI/Widget/CmdPanel";

    public override bool Load()
    {
        if (!base.Load()) { return false; }

        VisualElement copyBtn = SelfView.Q<VisualElement>("CmdPanelCopy");
        VisualElement pasteBtn = SelfView.Q<VisualElement>("CmdPanelPaste");
        VisualElement undoBtn = SelfView.Q<VisualElement>("CmdPanelUndo");
        VisualElement redoBtn = SelfView.Q<VisualElement>("CmdPanelRedo");
        copyBtn.RegisterCallback<ClickEvent>(copyClick);
        pasteBtn.RegisterCallback<ClickEvent>(pasteClick);
        undoBtn.RegisterCallback<ClickEvent>(undoClick);
        redoBtn.RegisterCallback<ClickEvent>(redoClick);
        // HoverCopyPasteBtn is true while the pointer is over one of the buttons, so the canvas can
        // tell a click on them from a click beside the selected unit.
        foreach (VisualElement btn in new VisualElement[] { copyBtn, pasteBtn, undoBtn, redoBtn })
        {
            btn.RegisterCallback<MouseEnterEvent>(btnMouseEnter);
            btn.RegisterCallback<MouseLeaveEvent>(btnMouseLeave);
        }
        return true;
    }

    private void btnMouseEnter(MouseEnterEvent evt)
    {
        UICanvasManagerInit.Instance.HoverCopyPasteBtn = true;
    }

    private void btnMouseLeave(MouseLeaveEvent evt)
    {
        UICanvasManagerInit.Instance.HoverCopyPasteBtn = false;
    }

    //复制
    private void copyClick(ClickEvent evt)
    {
        evt.StopPropagation();
        UICanvasManagerInit.Instance.copyWidget(UICanvasManagerInit.Instance.GetCurrentId());
    }

    //粘贴
    private void pasteClick(ClickEvent evt)
    {
        evt.StopPropagation();
        UICanvasManagerInit.Instance.pasteWidget();
    }

    //撤销
    private void undoClick(ClickEvent evt)
    {
        evt.StopPropagation();
        UICanvasManagerInit.Instance.CmdPool.Undo();
    }

    //重做
    private void redoClick(ClickEvent evt)
    {
        evt.StopPropagation();
        UICanvasManagerInit.Instance.CmdPool.Redo();
    }
}
