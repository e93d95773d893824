using System.Collections.Generic;
using System.IO;
using UnityEngine.Networking;

/// <summary>
/// A queue of file downloads, one file at a time, pumped by its owner's Update every frame.
/// Progress runs from 0 to 100 over all files, by bytes when every size is known, else by files.
/// Finised turns true once every queued download has ended, failed or not; Failed tells that one
/// failed and FailUrls names them.
/// </summary>
public class DownloaderWidget
{
    private class DownloadItem
    {
        public string key;
        public string url;
        public string savePath;
        public ulong size;
        public UnityWebRequest request;
        public bool ended;
    }

    public float Progress;
    public bool Started;
    public bool Finised;
    public bool Failed;
    public IEnumerable<string> FailUrls;

    private List<DownloadItem> items = new List<DownloadItem>();
    private List<string> failUrls = new List<string>();
    private int nextIndex;
    private DownloadItem current;

    public DownloaderWidget()
    {
        FailUrls = failUrls;
    }

    /// <summary>
    /// Stops the running download and empties the queue for a new round.
    /// </summary>
    public void Init()
    {
        stopCurrent();
        items.Clear();
        failUrls.Clear();
        nextIndex = 0;
        Progress = 0;
        Started = false;
        Finised = false;
        Failed = false;
    }

    /// <summary>
    /// Queues one file: url is saved at savePath (its folders are created); size is the expected
    /// byte count, 0 when unknown. The key only names the file in the log.
    /// </summary>
    public void SetDownload(string key, string url, string savePath, ulong size)
    {
        items.Add(new DownloadItem { key = key, url = url, savePath = savePath, size = size });
    }

    /// <summary>
    /// The queue starts on the next Update; an empty queue is finished there at once.
    /// </summary>
    public void StartDownload()
    {
        Started = true;
    }

    public void Update()
    {
        if (!Started || Finised)
        {
            return;
        }
        if (current != null && current.request.isDone)
        {
            endCurrent();
        }
        if (current == null)
        {
            if (nextIndex < items.Count)
            {
                startItem(items[nextIndex++]);
            }
            else
            {
                Finised = true;
            }
        }
        updateProgress();
    }

    public void Dispose()
    {
        stopCurrent();
        items.Clear();
    }

    private void startItem(DownloadItem item)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(item.savePath));
        item.request = new UnityWebRequest(item.url, "GET", new DownloadHandlerFile(item.savePath), null);
        item.request.SendWebRequest();
        current = item;
    }

    private void endCurrent()
    {
        if (current.request.result != UnityWebRequest.Result.Success)
        {
            // A failed file is removed, so no half or error body stays at the save path.
            Failed = true;
            failUrls.Add(current.url);
            CommonUtil.LogError("DownloaderWidget failed " + current.key + " " + current.url + ": " + current.request.error);
            if (File.Exists(current.savePath))
            {
                File.Delete(current.savePath);
            }
        }
        current.ended = true;
        current.request.Dispose();
        current = null;
    }

    private void stopCurrent()
    {
        if (current != null)
        {
            current.request.Abort();
            current.request.Dispose();
            current = null;
        }
    }

    private void updateProgress()
    {
        if (Finised)
        {
            Progress = 100;
            return;
        }
        bool bySize = true;
        foreach (DownloadItem item in items)
        {
            if (item.size == 0)
            {
                bySize = false;
            }
        }
        double total = 0;
        double done = 0;
        foreach (DownloadItem item in items)
        {
            double weight = bySize ? item.size : 1;
            total += weight;
            if (item.ended)
            {
                done += weight;
            }
            else if (item == current)
            {
                done += weight * current.request.downloadProgress;
            }
        }
        Progress = (float)(done / total * 100);
    }
}
