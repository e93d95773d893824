/// <summary>
/// A part of a page that builds its own elements and releases them in Dispose.
/// </summary>
public interface IWidget
{
    void Dispose();
}
