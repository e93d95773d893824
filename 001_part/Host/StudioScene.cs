// Does Unity's part for the studio's scene: the objects the scene holds when the app starts, as the
// studio's code finds them (by name, with the components it asks for). Used by the host and by the tests.
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using RenderHeads.Media.AVProVideo;

public static class StudioScene
{
    public static void Load(CommonConfig config)
    {
        AppStart appStart = new GameObject("AppStart").AddComponent<AppStart>();
        appStart.AppConfig = config;
        new GameObject("PromiseEvent").AddComponent<PromiseEvent>();
        // The edit lock of the canvas: an inactive Mask under the front canvas's background.
        GameObject mask = new GameObject("Mask");
        mask.transform.SetParent(GameObject.Find("Front_Canvas/BackGround").transform, false);
        mask.SetActive(false);
        new GameObject("UICanvasManagerInit").AddComponent<UICanvasManagerInit>();
        new GameObject("SetWindowText").AddComponent<SetWindowText>();

        // The template video page: an AVPro player per orientation, the play overlay and the
        // template's video player with its pause handler.
        GameObject videoTemplate = new GameObject("VideoTemplate");
        videoTemplate.AddComponent<Canvas>();
        Child(videoTemplate, "AVProVideoHsreen").AddComponent<MediaPlayer>();
        Child(videoTemplate, "AVProVideoVsreen").AddComponent<MediaPlayer>();
        Child(videoTemplate, "RIVideoTplPlay").AddComponent<VideoTplPlay>();
        GameObject video = Child(videoTemplate, "RIVideoTpl");
        video.AddComponent<VideoPlayer>();
        video.AddComponent<VideoTplPause>();
        video.SetActive(true);

        // The preview and the export (RoomController.PreviewAndExport.cs) and the scene editor's
        // thumbnails (MainContainer.ScreenCapture): the main and the capture camera by tag, the
        // canvases they render, the recorder boxes whose first child the preview switches on and
        // off, the frame that shows the capture texture, and the export's capture on the first child
        // of the VideoRecorder.
        GameObject mainCamera = new GameObject("Main Camera");
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();
        GameObject captureCamera = new GameObject("Capture Camera");
        captureCamera.tag = "CaptureCamera";
        captureCamera.AddComponent<Camera>();
        GameObject.Find("Front_Canvas").AddComponent<Canvas>();
        GameObject.Find("Back_Canvas").AddComponent<Canvas>();
        Child(new GameObject("LiveRecorderBox"), "LiveRecorder");
        GameObject recorderCanvas = Child(new GameObject("RecorderCanvasBox"), "RecorderCanvas");
        GameObject recorderBackground = new GameObject("RecorderCanvasBackground");
        recorderBackground.tag = "RecorderCanvasBackground";
        recorderBackground.transform.SetParent(recorderCanvas.transform, false);
        recorderBackground.AddComponent<RawImage>();
        GameObject recorder = new GameObject("VideoRecorder");
        recorder.tag = "VideoRecorder";
        GameObject capture = Child(recorder, "ScreenCaptureAVPro");
        capture.AddComponent<RenderHeads.Media.AVProMovieCapture.CaptureFromTexture>();
        capture.AddComponent<ScreenCaptureAVPro>();
        // The presenter prefabs carry their players, whose end of the lip-sync videos ends the export.
        Resources.Load<GameObject>("Prefab/AiHumanTransparent").AddComponent<AiHumanTransparent>();
        Resources.Load<GameObject>("Prefab/AiHumanGreen").AddComponent<AiHumanGreen>();

        // The live's noise overlay (RoomController.LiveSettings.cs noiseClick): HiddenParent, off,
        // with its two noise videos. The live's start and end hide it, its end and leaving also as
        // the fifth child of the front canvas's background (RoomController.ViewSwitch.cs,
        // RoomController.StopLiveAndOnDemand.cs: GetChild(4)), after two blank ones.
        GameObject background = GameObject.Find("Front_Canvas/BackGround");
        Child(background, "Blank1");
        Child(background, "Blank2");
        GameObject hiddenParent = Child(background, "HiddenParent");
        foreach (string name in new[] { "HiddenVideo1", "HiddenVideo2" })
        {
            GameObject noise = new GameObject(name);
            noise.transform.SetParent(hiddenParent.transform, false);
            noise.AddComponent<VideoPlayer>();
        }
        // The presenter of a realtime live, played again when its link is made again
        // (UICanvasManagerInit.UpdateHumanUrl).
        Resources.Load<GameObject>("Prefab/TCPlayer").AddComponent<TCPlayer>();

        // The live's comments (RoomController.Update.cs, RoomController.LivingScene.cs): the Q&A PK
        // overlay, whose viewers' answers go to its left and right sides, and the gift ranking
        // element's rows.
        GameObject qapk = new GameObject("QAPK");
        Child(qapk, "PKLeft");
        Child(qapk, "PKRight");
        Child(qapk, "PKTimeDown");
        qapk.AddComponent<QAPK>();
        Resources.Load<GameObject>("Prefab/DefRanking").AddComponent<RankingComponent>();
    }

    /// <summary>A child object, switched off until the studio shows it.</summary>
    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        child.SetActive(false);
        return child;
    }
}
