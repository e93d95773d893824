/// <summary>
/// One undoable edit of the canvas, kept by UnitCommandPool.
/// </summary>
public abstract class UnitCommand
{
    /// <summary>
    /// Puts the canvas back as it was before the edit.
    /// </summary>
    public abstract void Undo();

    /// <summary>
    /// Makes the edit again after an undo.
    /// </summary>
    public abstract void Redo();
}
