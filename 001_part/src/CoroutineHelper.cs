using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Runs the app's download coroutines.
/// </summary>
public class CoroutineHelper : MBSingleton<CoroutineHelper>
{
    /// <summary>
    /// Loads each image from materialcache/{studio_id}/{mat_id} when it is there, else from its url,
    /// and calls back with its texture filled.
    /// </summary>
    public void DownLoadCourseImage(List<ImageData> images, Action<ImageData> callback)
    {
        foreach (ImageData image in images)
        {
            StartCoroutine(DownLoadImage(image, callback));
        }
    }

    private IEnumerator DownLoadImage(ImageData image, Action<ImageData> callback)
    {
        string cache = Path.Combine(Application.persistentDataPath, "materialcache", image.studio_id, image.mat_id);
        string url = File.Exists(cache) ? new Uri(cache).AbsoluteUri : image.url;
        using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
        {
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                CommonUtil.LogError("DownLoadCourseImage " + url + ": " + request.error);
                yield break;
            }
            image.texture = DownloadHandlerTexture.GetContent(request);
        }
        callback(image);
    }
}
