/// <summary>
/// Sizes of the embedded browser window.
/// </summary>
public enum PageSizeType
{
    PopWindow,
}
