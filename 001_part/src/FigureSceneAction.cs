using System;

/// <summary>
/// An action of a presenter.
/// </summary>
[Serializable]
public class FigureSceneAction
{
    public string id;
    public string name;
}
