/// <summary>
/// A part of a page that builds its own elements.
/// </summary>
public interface IWidget
{
}
