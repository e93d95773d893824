/*
 * A url already in textures is answered at once, on the caller's stack. Otherwise CoroutineHelper
 * downloads it, and the result is stored in textures before the callback runs, so later calls for
 * that url skip the download.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Textures downloaded once per url and kept.
/// </summary>
public class NetTextureManager : Singleton<NetTextureManager>
{
    private readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

    public void Get(string url, Action<Texture2D> callback)
    {
        if (textures.TryGetValue(url, out Texture2D texture))
        {
            callback(texture);
            return;
        }
        CoroutineHelper.Instance.StartCoroutine(CoroutineHelper.Instance.DownloadTexture(url, downloaded =>
        {
            textures[url] = downloaded;
            callback(downloaded);
        }));
    }
}
