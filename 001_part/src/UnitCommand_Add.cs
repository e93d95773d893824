/// <summary>
/// A unit added to the canvas: undo deletes it, redo adds it again with the same data.
/// </summary>
public class UnitCommand_Add : UnitCommand
{
    private UnitData unit;

    public void RecordUnit(UnitData unitData)
    {
        unit = unitData.clone();
    }

    /// <summary>
    /// Deletes it as the Delete key does: its element from the canvas, the unit from the store and
    /// the server.
    /// </summary>
    public override void Undo()
    {
        CommonUtil.LogInfo("Widget=> undo add:" + unit.id);
        UICanvasManagerInit.Instance.delWidget(unit.id);
    }

    /// <summary>
    /// Adds it as it was first added: drawn on the canvas, stored and saved, attributes synced.
    /// </summary>
    public override void Redo()
    {
        CommonUtil.LogInfo("Widget=> redo add:" + unit.id);
        UnitData info = unit.clone();
        UICanvasManagerInit.Instance.LoadModuleData(info, true);
        UnitSrv.setUnit(info, true);
        UnitController.Instance.syncUnitAttr(info.id);
    }
}
