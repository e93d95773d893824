using System.Collections.Generic;

/// <summary>
/// Undo and redo of the canvas editor (Ctrl+Z / Ctrl+Y). A new command drops what could be redone.
/// </summary>
public class UnitCommandPool
{
    private Stack<UnitCommand> undoList = new Stack<UnitCommand>();
    private Stack<UnitCommand> redoList = new Stack<UnitCommand>();

    /// <summary>
    /// Keeps a command that was already carried out.
    /// </summary>
    public void Do(UnitCommand cmd)
    {
        undoList.Push(cmd);
        redoList.Clear();
    }

    public void Undo()
    {
        if (undoList.Count == 0)
        {
            return;
        }
        UnitCommand cmd = undoList.Pop();
        cmd.Undo();
        redoList.Push(cmd);
    }

    public void Redo()
    {
        if (redoList.Count == 0)
        {
            return;
        }
        UnitCommand cmd = redoList.Pop();
        cmd.Redo();
        undoList.Push(cmd);
    }

    public void Reset()
    {
        undoList.Clear();
        redoList.Clear();
    }
}
