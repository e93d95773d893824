using System;
using System.Collections.Generic;
using Proyecto26;

/// <summary>
/// The API of the question PK units.
/// </summary>
public static class QAPKSrv
{
    /// <summary>
    /// The questions of a PK unit (ResultData&lt;PKQuestion[]&gt;). A failed request is only logged.
    /// </summary>
    public static void pkInfo(string studioId, string unitId, Action<ResponseHelper> cb)
    {
        StudioSrv.send("QAPKSrv.pkInfo", StudioSrv.get("/internal/studio/pkInfo", new Dictionary<string, string>
        {
            { "studio_id", studioId },
            { "unit_id", unitId }
        }), cb);
    }
}
