using System;
using System.Collections.Generic;
using System.IO;
using Proyecto26;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The studio's unit store: every loaded unit by id and the unit ids of each page, plus the unit
/// API. setUnit is the one place that saves a unit to the server.
/// </summary>
public static class UnitSrv
{
    /// <summary>
    /// Units by id. The stored objects are the ones the callers change in place.
    /// </summary>
    private static Dictionary<string, UnitData> UnitList = new Dictionary<string, UnitData>();

    /// <summary>
    /// Page id to the ids of its units (key: unit id, value: unit type).
    /// </summary>
    public static Dictionary<string, Dictionary<string, string>> PageUnitList = new Dictionary<string, Dictionary<string, string>>();

    /// <summary>
    /// Presenters by material id, filled by whoever loads the presenter lists.
    /// </summary>
    public static Dictionary<string, AihumanData> AihumanDic = new Dictionary<string, AihumanData>();

    /// <summary>
    /// Ids of the units whose save is still waiting for the server's answer; one entry per save.
    /// </summary>
    public static List<string> UnitAttrChangeList = new List<string>();

    /// <summary>
    /// Epoch seconds of the last unit change saved to the server; the room takes a scene thumbnail
    /// when it is set, then clears it.
    /// </summary>
    public static long LatestUpdate { get; set; }

    /// <summary>
    /// Flag of the scene thumbnail, set by the scene list when a scene is selected.
    /// </summary>
    public static bool UpdateSceneCapture { get; set; }

    /// <summary>
    /// The stored unit, or null for an id that is not stored (also "").
    /// </summary>
    public static UnitData getUnit(string unitId)
    {
        UnitData unit;
        if (UnitList.TryGetValue(unitId, out unit))
        {
            return unit;
        }
        return null;
    }

    /// <summary>
    /// Stores the unit and lists it under its page. With update, it is also saved to the server:
    /// the save is pending in UnitAttrChangeList until the server answers, and LatestUpdate is set
    /// to the time of the change.
    /// </summary>
    public static void setUnit(UnitData u, bool update = false)
    {
        UnitList[u.id] = u;
        if (!PageUnitList.ContainsKey(u.studio_page_id))
        {
            PageUnitList[u.studio_page_id] = new Dictionary<string, string>();
        }
        PageUnitList[u.studio_page_id][u.id] = u.unit_type;
        if (update)
        {
            LatestUpdate = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            updateUnit(u);
        }
    }

    /// <summary>
    /// Empties the store: every unit and every page's list.
    /// </summary>
    public static void clearUnitList()
    {
        UnitList.Clear();
        PageUnitList.Clear();
    }

    /// <summary>
    /// Gives the page an empty unit list, before its units are loaded.
    /// </summary>
    public static void initPageUnitList(string pageId)
    {
        PageUnitList[pageId] = new Dictionary<string, string>();
    }

    /// <summary>
    /// The presenter of a material id, or null when it is not loaded.
    /// </summary>
    public static AihumanData getAihuman(string matId)
    {
        AihumanData aihuman;
        if (AihumanDic.TryGetValue(matId, out aihuman))
        {
            return aihuman;
        }
        return null;
    }

    /// <summary>
    /// Uploads a local video file as a material of the page (multipart form: studio_id, page_id,
    /// file); the answer is a ResultData&lt;MaterialData&gt;. A failed upload is only logged.
    /// </summary>
    public static void uploadLocalVideo(string studioId, string pageId, string filePath, Action<ResponseHelper> cb)
    {
        List<IMultipartFormSection> form = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("studio_id", studioId),
            new MultipartFormDataSection("page_id", pageId),
            new MultipartFormFileSection("file", File.ReadAllBytes(filePath), Path.GetFileName(filePath), null)
        };
        UnityWebRequest www = UnityWebRequest.Post(CommonUtil.API_HOST + "/internal/studio/uploadMaterial", form);
        www.SetRequestHeader("Token", PlayerPrefs.GetString("token"));
        www.SendWebRequest().completed += operation =>
        {
            if (www.result != UnityWebRequest.Result.Success)
            {
                CommonUtil.LogError("UnitSrv.uploadLocalVideo " + filePath + ": " + www.error);
                return;
            }
            cb(new ResponseHelper(www));
        };
    }

    /// <summary>
    /// Creates a unit of a material on the page (ResultData&lt;UnitData&gt;). A failed request is only
    /// logged.
    /// </summary>
    public static void addStudioUnit(string studioId, string unitType, string pageId, string matId, Action<ResponseHelper> cb)
    {
        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/addStudioUnit",
            Method = "POST",
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            },
            SimpleForm = new Dictionary<string, string> {
                { "studio_id", studioId },
                { "unit_type", unitType },
                { "page_id", pageId },
                { "mat_id", matId }
            }
        };
        RestClient.Request(req).Then(response =>
        {
            cb(response);
        }).Catch(err =>
        {
            CommonUtil.LogError("UnitSrv.addStudioUnit: " + err.Message);
        });
    }

    /// <summary>
    /// Saves the unit to the server. Its entry in UnitAttrChangeList goes when the server answers,
    /// or when the request fails, so nothing waits for a save that will not come.
    /// </summary>
    private static void updateUnit(UnitData u)
    {
        UnitAttrChangeList.Add(u.id);
        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/updateUnit",
            Method = "POST",
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            },
            SimpleForm = new Dictionary<string, string> {
                { "id", u.id },
                { "name", u.name },
                { "unit_type", u.unit_type },
                { "studio_id", u.studio_id },
                { "studio_page_id", u.studio_page_id },
                { "attr", JsonUtility.ToJson(u.attr) }
            }
        };
        RestClient.Request(req).Then(response =>
        {
            UnitAttrChangeList.Remove(u.id);
            CommonUtil.LogInfo("UnitSrv.updateUnit " + u.id + ": " + response.Text);
        }).Catch(err =>
        {
            UnitAttrChangeList.Remove(u.id);
            CommonUtil.LogError("UnitSrv.updateUnit " + u.id + ": " + err.Message);
        });
    }
}
