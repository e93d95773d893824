/// <summary>
/// A unit's object on the canvas and its number.
/// </summary>
public class UnitDataPro
{
    public int number;
    public UnityEngine.GameObject newObj;
}
