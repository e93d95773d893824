/*
 * Configures an AVPro CaptureFromTexture on the same GameObject when enabled: real time at 30 fps
 * with Unity audio, an output folder from saved preferences, and a source render texture chosen by
 * screen mode and saved resolution. The object tagged CaptureCamera renders into that texture.
 * StartCapture and StopCapture only forward to the capture component, so they rely on OnEnable
 * having run.
 */
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;

public class ScreenCaptureAVPro : MonoBehaviour
{
    private CaptureFromTexture capture;
    public CaptureFromTexture Capture
    {
        get { return capture; }
        set { capture = value; }
    }

    private RenderTexture outputTexture;
    private string videoResolution;
    private RenderTexture targetTexture;

    void OnEnable()
    {
        capture = GetComponent<CaptureFromTexture>();
        capture.IsRealTime = true;
        capture.FrameRate = 30;
        capture.AudioCaptureSource = AudioCaptureSource.Unity;

        string savePath = PlayerPrefs.GetString("video_save_path");
        this.videoResolution = PlayerPrefs.GetString("video_export_resolution");

        // An empty saved path falls back to a "Captures" folder relative to the project; otherwise
        // the saved path is used as an absolute folder.
        if (savePath == "") {
            savePath = "Captures";
            capture.OutputFolder = CaptureBase.OutputPath.RelativeToProject;
            capture.OutputFolderPath = savePath;
        } else {
            capture.OutputFolder = CaptureBase.OutputPath.Absolute;
            capture.OutputFolderPath = savePath;
        }

        // Screen mode 2 picks portrait sizes, with width less than height, and other modes use
        // landscape. Any resolution other than "1080P" or "720P", including an unset one, falls to
        // the 480 option.
        if (UICanvasManagerInit.Instance.ScreenMode == 2)
        {
            if (this.videoResolution == "1080P")
            {
                outputTexture = RenderTexture.GetTemporary(1080, 1920);
                targetTexture = Resources.Load<RenderTexture>("CaptureTexture");
            }
            else if (this.videoResolution == "720P")
            {
                outputTexture = RenderTexture.GetTemporary(720, 1280);
                targetTexture = Resources.Load<RenderTexture>("CaptureTexture720");
            }
            else
            {
                outputTexture = RenderTexture.GetTemporary(480, 854);
                targetTexture = Resources.Load<RenderTexture>("CaptureTexture480");
            }
        }
        else
        {
            if (this.videoResolution == "1080P")
            {
                outputTexture = RenderTexture.GetTemporary(1920, 1080);
                targetTexture = Resources.Load<RenderTexture>("CaptureTextureHorizontal");
            }
            else if (this.videoResolution == "720P")
            {
                outputTexture = RenderTexture.GetTemporary(1280, 720);
                targetTexture = Resources.Load<RenderTexture>("CaptureTextureHorizontal720");
            }
            else
            {
                outputTexture = RenderTexture.GetTemporary(856, 480);
                targetTexture = Resources.Load<RenderTexture>("CaptureTextureHorizontal480");
            }
        }
        Debug.Log("videoResolution:" + this.videoResolution);

        GameObject cameraObj = GameObject.FindGameObjectWithTag("CaptureCamera");
        // The camera renders into the loaded asset texture, which is also the capture source, so
        // recording takes whatever this camera draws.
        cameraObj.GetComponent<Camera>().targetTexture = targetTexture;

        outputTexture.enableRandomWrite = true;
        
        capture.SetSourceTexture(targetTexture);
    }

    void OnDisable()
    {
        // The texture OnEnable took goes back; the next OnEnable takes a new one.
        RenderTexture.ReleaseTemporary(outputTexture);
    }

    public void StartCapture()
    {
        capture.StartCapture();
    }

    public void StopCapture()
    {
        capture.StopCapture();
    }
}
