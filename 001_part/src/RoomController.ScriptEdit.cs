using System;
using UnityEngine.UIElements;

public partial class RoomController : IDisposable
{
    /// <summary>
    /// Click handler for the edit button; the evt argument is not used here.
    /// </summary>
    private void scriptEditClick(ClickEvent evt)
    {
        // Shows the script editor page as a pop-up window over the room.
        BrowserControl.Instance.Show(WebPageName.ScriptEdit, PageSizeType.PopWindow);
        // The script is also edited in place: the masks go, the field takes typing and the save
        // button shows, until the save locks the field again.
        rootView.Query<VisualElement>("LiveScriptDropdownWrapMask").First().style.display = DisplayStyle.None;
        rootView.Query<VisualElement>("BroadcastDWMRSMaskWrap").First().style.display = DisplayStyle.None;
        rootView.Query<Label>("BroadcastDWMRSBBtn").First().style.display = DisplayStyle.Flex;
        rootView.Query<Label>("BroadcastDWMRSBBtn2").First().style.display = DisplayStyle.None;
        rootView.Query<TextField>("BroadcastDWMRSContent").First().isReadOnly = false;
    }
}
