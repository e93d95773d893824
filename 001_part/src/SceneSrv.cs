using System;
using System.Collections.Generic;
using Proyecto26;

/// <summary>
/// The scene API: the units of all pages, the scene order and the compose status. Every call goes
/// to CommonUtil.API_HOST with the Token header; the callback gets the response and a failed
/// request is only logged.
/// </summary>
public static class SceneSrv
{
    /// <summary>
    /// Every page of the studio with its units (ResultData&lt;SceneData[]&gt;, each with unit_list).
    /// </summary>
    public static void getPageUnitAll(string studioId, Action<ResponseHelper> cb)
    {
        StudioSrv.send("SceneSrv.getPageUnitAll", StudioSrv.get("/internal/studio/pageUnitAll", new Dictionary<string, string>
        {
            { "studio_id", studioId }
        }), cb);
    }

    /// <summary>
    /// Moves a scene one place "up" or "down" in its list.
    /// </summary>
    public static void updateSceneSort(string studioId, string pageId, string dir, Action<ResponseHelper> cb)
    {
        StudioSrv.send("SceneSrv.updateSceneSort", StudioSrv.post("/internal/studio/updateSceneSort", new Dictionary<string, string>
        {
            { "studio_id", studioId },
            { "page_id", pageId },
            { "sort", dir }
        }), cb);
    }

    /// <summary>
    /// Whether each page's voice is composed (ResultData&lt;SenceComposeData[]&gt;, status "1").
    /// </summary>
    public static void getRepeatStatusList(string studioId, Action<ResponseHelper> cb)
    {
        StudioSrv.send("SceneSrv.getRepeatStatusList", StudioSrv.get("/internal/voice/repeatStatusList", new Dictionary<string, string>
        {
            { "studio_id", studioId }
        }), cb);
    }
}
