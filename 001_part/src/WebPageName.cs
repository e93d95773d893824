/// <summary>
/// Web pages shown in the embedded browser.
/// </summary>
public enum WebPageName
{
    ScriptEdit,
    InteractionSet,
}
