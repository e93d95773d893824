// Stand-in for RenderHeads AVPro Movie Capture (RenderHeads.Media.AVProMovieCapture), a video
// encoder: a plain capture that encodes nothing. StartCapture picks the output file (a
// time-stamped .mp4 in the output folder) and StopCapture writes it, blank, and sets LastFilePath.
using System;
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
    public enum AudioCaptureSource
    {
        None,
        Unity
    }

    public class CaptureBase : MonoBehaviour
    {
        public enum OutputPath
        {
            RelativeToProject,
            Absolute
        }

        private string filePath;

        public bool IsRealTime { get; set; }
        public float FrameRate { get; set; }
        public AudioCaptureSource AudioCaptureSource { get; set; }
        public OutputPath OutputFolder { get; set; }
        public string OutputFolderPath { get; set; }
        public string LastFilePath { get; private set; }

        public bool StartCapture()
        {
            // A folder relative to the project resolves against the working folder, as it does
            // in a player; an absolute one stays as it is.
            string folder = Path.GetFullPath(OutputFolderPath);
            Directory.CreateDirectory(folder);
            filePath = Path.Combine(folder, "MovieCapture_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".mp4");
            return true;
        }

        public void StopCapture()
        {
            if (filePath == null)
            {
                return;
            }
            File.WriteAllBytes(filePath, new byte[0]);
            LastFilePath = filePath;
            filePath = null;
        }
    }

    public class CaptureFromTexture : CaptureBase
    {
        public Texture SourceTexture { get; private set; }

        public void SetSourceTexture(Texture texture)
        {
            SourceTexture = texture;
        }
    }
}
