/// <summary>
/// Base of the dialogs: views opened in UI group 2 over the app.
/// </summary>
public abstract class Dialog_Base : UIBase
{
}
