/*
 * Feeds the comment list the way the room does. Two sendResponse messages go to RoomController's
 * websocket handler with the realtime text drive on. The test then checks that their replies come
 * out of the text-drive queue first in, first out, each carrying its comment's id.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The comment list as the room feeds it: comments from the studio's websocket router and the
/// replies queued for the realtime text drive.
/// </summary>
public class CommentListControllerTests : PlayerTest
{
    /// <summary>
    /// RealtimeController is a shared instance, so the text drive is turned off again for later
    /// tests.
    /// </summary>
    public override void Dispose()
    {
        RealtimeController.Instance.TextDrive = false;
        base.Dispose();
    }

    private static string Comment(string id, string nickname, string content, string reply)
    {
        // For id c1 and reply hello ann, the text ends with "reply":"hello ann"}}. The doubled
        // braces of the interpolated string close the data object and then the message.
        return "{\"cmd\":\"system.success\",\"method\":\"sendResponse\",\"data\":{\"studio_id\":\"7\",\"interact_type\":\"20\",\"page_id\":\"\","
            + $"\"id\":\"{id}\",\"nickname\":\"{nickname}\",\"content\":\"{content}\",\"reply\":\"{reply}\"}}}}";
    }

    [Fact]
    public void RepliesComeOutForTheTextDriveInOrder()
    {
        MBSingleton<UIManager>.Instance.Init("zh");
        VisualElement root = UIName.GetRootView();
        // The room's live panel, where the comments are shown.
        root.Q<VisualElement>("LiveingRight").style.display = DisplayStyle.Flex;
        // The same studio id as in Comment's data.
        PlayerPrefs.SetString("studio_id", "7");
        RealtimeController.Instance.TextDrive = true;
        CommentListController comments = CommentListController.Instance;
        // Clears anything earlier tests left in the list.
        comments.clearComment();

        RoomController.Instance.bestHttpWebsocketUpdate("normalMessage", Comment("c1", "ann", "hi", "hello ann"));
        RoomController.Instance.bestHttpWebsocketUpdate("normalMessage", Comment("c2", "bob", "price?", "nine yuan"));
        Assert.Equal(2, comments.TotalComment_TextDrive);
        CommentCacheItem first = comments.PopComment_TextDrive();
        Assert.Equal(("c1", "hello ann"), (first.cacheId, first.content));
        Assert.Equal(1, comments.TotalComment_TextDrive);
        CommentCacheItem second = comments.PopComment_TextDrive();
        Assert.Equal(("c2", "nine yuan"), (second.cacheId, second.content));
        Assert.Equal(0, comments.TotalComment_TextDrive);
    }
}
