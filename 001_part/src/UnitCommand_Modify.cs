/// <summary>
/// An attribute change of one unit (e.g. a move with the arrow keys): the unit as it was before and
/// after, so undo and redo can put either back.
/// </summary>
public class UnitCommand_Modify : UnitCommand
{
    private UnitData before;
    private UnitData after;

    /// <summary>
    /// Copies the unit before the change; the caller goes on changing the same instance.
    /// </summary>
    public void RecordBegin(UnitData unit)
    {
        before = unit.clone();
    }

    public void RecordEnd(UnitData unit)
    {
        after = unit.clone();
    }

    public override void Undo()
    {
        CommonUtil.LogInfo("Widget=> undo modify:" + before.id);
        apply(before);
    }

    public override void Redo()
    {
        CommonUtil.LogInfo("Widget=> redo modify:" + after.id);
        apply(after);
    }

    /// <summary>
    /// A copy of the recorded unit goes to the unit store, which saves it on the server, and to the
    /// canvas, which redraws its element.
    /// </summary>
    private void apply(UnitData recorded)
    {
        UnitData unit = recorded.clone();
        UnitSrv.setUnit(unit, true);
        UICanvasManagerInit.Instance.UpdateModuleData(unit);
    }
}
