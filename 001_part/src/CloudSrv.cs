using System;
using System.Collections.Generic;
using Proyecto26;
using UnityEngine;

/// <summary>
/// The cloud API of the render and live machines. Every call goes to CommonUtil.API_HOST with the
/// Token header; the callback gets the response and a failed request is only logged.
/// </summary>
public static class CloudSrv
{
    /// <summary>
    /// Reports a render job of this machine: state "start" asks for a job
    /// (ResultData&lt;CloudMachine&gt;, studio_id 0 when there is none), "success" hands over the
    /// uploaded object, "fail" the error message.
    /// </summary>
    public static void processRenderData(string machineUuid, string state, string studioId, string objectName, string errMsg, Action<ResponseHelper> cb)
    {
        StudioSrv.send("CloudSrv.processRenderData", StudioSrv.post("/internal/cloud/processRenderData", new Dictionary<string, string>
        {
            { "machine_uuid", machineUuid },
            { "status", state },
            { "studio_id", studioId },
            { "object_name", objectName },
            { "err_msg", errMsg }
        }), cb);
    }

    /// <summary>
    /// Reports a cloud live's state: "10" opened, "15" refused or failed, "20" ended.
    /// </summary>
    public static void livingOpenStatus(string studioId, string status, Action<ResponseHelper> cb)
    {
        StudioSrv.send("CloudSrv.livingOpenStatus", StudioSrv.post("/internal/cloud/livingOpenStatus", new Dictionary<string, string>
        {
            { "studio_id", studioId },
            { "status", status }
        }), cb);
    }

    /// <summary>
    /// Whether this machine is on the white list (ResultData&lt;CloudMachine&gt;, valid 0 when not).
    /// </summary>
    public static void validMachine(string uuid, Action<ResponseHelper> cb)
    {
        StudioSrv.send("CloudSrv.validMachine", StudioSrv.get("/internal/cloud/validMachine", new Dictionary<string, string>
        {
            { "machine_uuid", uuid }
        }), cb);
    }

    /// <summary>
    /// The live studio assigned to this machine (ResultData&lt;CloudLiveStudio&gt;, studio_id 0 when
    /// there is none).
    /// </summary>
    public static void getLivingData(Action<ResponseHelper> cb)
    {
        StudioSrv.send("CloudSrv.getLivingData", StudioSrv.get("/internal/cloud/livingData", new Dictionary<string, string>
        {
            { "machine_uuid", PlayerPrefs.GetString("system_uuid") }
        }), cb);
    }
}
