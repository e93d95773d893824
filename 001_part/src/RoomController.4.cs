using System;
using BestHTTP.WebSocket;
using UnityEngine;
using UnityEngine.EventSystems;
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
    }
}
