using System;
using Proyecto26;

/// <summary>
/// The user-level API shared by the pages.
/// </summary>
public static class CommonSrv
{
    /// <summary>
    /// Temporary OSS credentials for an upload. The reply is an OssSTSToken at the top level, not
    /// wrapped in ResultData. A failed request is only logged.
    /// </summary>
    public static void getOssSTSToken(Action<ResponseHelper> cb)
    {
        StudioSrv.send("CommonSrv.getOssSTSToken", StudioSrv.get("/internal/user/ossStsToken", null), cb);
    }
}
