/*
 * Holds the shared state of a single room controller: page and render status, voice and scene
 * collections for the live, on-demand, realtime and studio modes, websocket and keep-alive
 * counters, and loading-progress timers. Most fields are private and reached through thin property
 * wrappers, so other code reads or replaces them only through those members. ClearAllVoice empties
 * the voice collections in place, and Instance hands out the one object, creating it lazily under
 * a lock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Video;
using OBSWebsocketDotNet;

public partial class RoomController : IDisposable {
#region 1.00.000 ▄ ▄ ▄▄▄▄▄▄▄▄ 初始化
#region 1.01.000 初始化基础参数
	private VisualElement rootView;

	private bool isInit;
	private bool preparedUnit;
	private AudioClip audioClip;
	private float screenShotIntervalTime;
	private float saveUnitIntervalTime;
	private bool voiceProcessing;
	private string pageStatus;
	public OBSWebsocket obsVertical;
	public OBSWebsocket obsHorizon;
	/// <summary>
	/// Read-only wrapper, so callers outside the class can see pageStatus but cannot change it
	/// through this member.
	/// </summary>
	public string PageStatus {
		get {
			return pageStatus;
		}
	}

	private string lastPageStatus;
	private string renderStatus = "";
	public string commentInsertId = "";
	private string streamPushUrl = "";
	private string streamPushServer = "";
	private System.Collections.Generic.Dictionary<string, bool> sceneVideo = new System.Collections.Generic.Dictionary<string, bool>();
	private MaterialData[] materialList;
	private RoomData roomInfo;

	public RoomData RoomInfo {
		get {
			return roomInfo;
		}
	}


	public bool VoiceProcessing {
		get {
			return voiceProcessing;
		}
	}

	private bool videoProcessing;
	public bool VideoProcessing {
		get {
			return videoProcessing;
		}
	}

	/// <summary>
	/// Returns liveHumanVideo, which starts as an empty string rather than null.
	/// </summary>
	public string LiveHumanVideo {
		get {
			return liveHumanVideo;
		}
	}


	/// <summary>
	/// Wraps realtimeLiveAnimationTime, which is a separate field from the public
	/// liveAnimationTime, so writing one does not change the other.
	/// </summary>
	public float RealtimeLiveAnimationTime {
		get {
			return realtimeLiveAnimationTime;
		}
		set {
			realtimeLiveAnimationTime = value;
		}
	}

	private System.Collections.Generic.Dictionary<int, VoicePathListData> studioVoicePathList = new System.Collections.Generic.Dictionary<int, VoicePathListData>();
	/// <summary>
	/// The setter swaps in a whole new dictionary; code still holding the old reference keeps the
	/// old contents, while ClearAllVoice clears whichever dictionary is assigned at the moment it
	/// runs.
	/// </summary>
	public System.Collections.Generic.Dictionary<int, VoicePathListData> StudioVoicePathList {
		get {
			return studioVoicePathList;
		}
		set {
			studioVoicePathList = value;
		}
	}
	private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<VoicePathListData>> studioOnDemandVoiceList = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<VoicePathListData>>();
	/// <summary>
	/// Same replace-on-set behaviour as StudioVoicePathList; each string key maps to its own list
	/// of voice entries.
	/// </summary>
	public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<VoicePathListData>> StudioOnDemandVoiceList {
		get {
			return studioOnDemandVoiceList;
		}
		set {
			studioOnDemandVoiceList = value;
		}
	}





	private string matLocalpathList = "";
	private bool sceneListInit = false;
	/// <summary>
	/// Set once the cloud render server has reported a failed download, so it is sent once per Init.
	/// </summary>
	private bool cloudFailReported;
	/// <summary>
	/// Starts as true while recording starts as false, so the initial state reads as not recording
	/// with nothing left to finish.
	/// </summary>
	private bool finishRecording = true;
	private string liveHumanVideo = "";
	private string liveLoopType = "";
	/// <summary>
	/// Voices grouped by string key; allVoiceList below holds the same kind of entries as one flat
	/// list.
	/// </summary>
	private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<VoiceData>> voiceList = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<VoiceData>>();
	private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<VoiceData>> livingVoiceList = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<VoiceData>>();
	private System.Collections.Generic.List<VoiceData> allVoiceList = new System.Collections.Generic.List<VoiceData>(); //所有数据
	private System.Collections.Generic.List<VoiceData> livingAllVoiceList = new System.Collections.Generic.List<VoiceData>(); //所有数据
	private System.Collections.Generic.List<float> durationList = new System.Collections.Generic.List<float>();
	private System.Collections.Generic.List<string> sceneIdList = new System.Collections.Generic.List<string>();
	/// <summary>
	/// The same scene type is kept both keyed by int and as a plain list, so an update made to one
	/// is not reflected in the other.
	/// </summary>
	private System.Collections.Generic.Dictionary<int, SceneData> livingSceneList = new System.Collections.Generic.Dictionary<int, SceneData>();
	private System.Collections.Generic.List<SceneData> livingSceneList2 = new System.Collections.Generic.List<SceneData>();
	private int voiceFinished;
	private int curScriptRow;
	private bool scriptRowChange;
	private int lastScriptRow;
	public string curLiveSceneId = "";
	private int scriptIptTotal = 2000;
	private float detalTime;
	private int liveDetalTime;
	private float exportTime;
	private float statusCheckTime;
	private float createBeforCheckTime;
	public bool livingPlay = false;
	public bool livingPlaying = false; //防止重复调sub
	private bool recording;
	private int totalUnitCount;

	/// <summary>
	/// Defaults to true and is exposed read-write through openRoom.
	/// </summary>
	private bool _openRoom = true;
	private string lastLivePageId = "";

	public bool openRoom {
		get {
			return _openRoom;
		}
		set {
			_openRoom = value;
		}
	}
	public bool IsInit {
		get {
			return isInit;
		}
	}

	private long liveHumanFrame = 0;
	private double liveHumanTime = 0;
	private int liveHumanVideoIndex = 0;
	private String liveSceneId;

	public bool Recording {
		get {
			return recording;
		}
	}

	private int liveTimer;
	private float realtimeLiveAnimationTime;

	private int voiceCount;

	/// <summary>
	/// Calls Clear on ten collections instead of assigning new ones. Because of this, a list
	/// already handed out, for example through OnDemandList, is emptied for its holder too.
	/// AllScriptTextList, OnDemandScriptTextList, ondemandSceneList, durationList, sceneIdList, the
	/// living scene collections and PKQuestionList are left as they are.
	/// </summary>
	public void ClearAllVoice () {
		voiceList.Clear();
		// liveVoiceList is declared with the i-person parameters further down; it is cleared here
		// together with the other voice maps.
		liveVoiceList.Clear();
		allVoiceList.Clear();
		onDemandAllVoiceList.Clear();
		studioOnDemandVoiceList.Clear();
		livingAllVoiceList.Clear();
		studioVoicePathList.Clear();
		livingVoiceList.Clear();
		onDemandList.Clear();
		onDemandCurSceneVoiceList.Clear();
	}
#endregion

#region 1.02.000 直播参数
	private ScreenCaptureAVPro capture;
	private System.Collections.Generic.List<VoiceData> onDemandAllVoiceList = new System.Collections.Generic.List<VoiceData>(); //点播所有数据
	private System.Collections.Generic.List<VoiceData> onDemandCurSceneVoiceList = new System.Collections.Generic.List<VoiceData>();
	/// <summary>
	/// These public collections can be changed directly by other code and are not emptied by
	/// ClearAllVoice.
	/// </summary>
	public System.Collections.Generic.List<VoiceData> AllScriptTextList = new System.Collections.Generic.List<VoiceData>();
	public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<VoiceData>> OnDemandScriptTextList = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<VoiceData>>();
	public System.Collections.Generic.List<SceneData> ondemandSceneList = new System.Collections.Generic.List<SceneData>();
	private int curLivingSenceI;
	private bool realtimeLiving;
	private bool realtimeInitCancel = false;
	/// <summary>
	/// 实时端，当前推流连接加载进度 0可以推流，1加载完成普通播放
	/// </summary>
	private float liveStreamLoadingTime;
	private bool liveStreamLoadingComplete;
	/// <summary>
	/// 实时端，当前虚拟人播报剩余时间
	/// </summary>
	public float liveAnimationTime;
	public bool RealtimeLiving {
		get {
			return realtimeLiving;
		}
		set {
			realtimeLiving = value;
		}
	}
	public bool RealtimeInitCancel {
		get {
			return realtimeInitCancel;
		}
		set {
			realtimeInitCancel = value;
		}
	}

	/// <summary>
	/// Starts at 1 before any scene data is loaded.
	/// </summary>
	private int sceneType = 1;
	#endregion

#region 1.03.000 点播参数
	private System.Collections.Generic.List<VoiceData> onDemandList = new System.Collections.Generic.List<VoiceData>();
	private double onDemandPreVideoPlayTime = 0;
	private int ondemandCurScriptRow;
	private float onDemandDetalTime = 0;
	private bool onDemandTimeInit;
	private bool onDemandComple = false;
	/// <summary>
	/// Auto-property that stays false until something sets it.
	/// </summary>
	public bool UsingLive2d {
		get;set;
	}

	public double OnDemandPreVideoPlayTime {
		get {
			return onDemandPreVideoPlayTime;
		}
		set {
			onDemandPreVideoPlayTime = value;
		}
	}

	public bool OnDemandComple {
		get {
			return onDemandComple;
		}
		set {
			onDemandComple = value;
		}
	}
	/// <summary>
	/// Returns the backing list itself, not a copy, so callers can add to or remove from the
	/// on-demand queue directly.
	/// </summary>
	public List<VoiceData> OnDemandList {
		get {
			return onDemandList;
		}
	}

	private bool onDemand = false;
	private bool ondemandPlaying;

	public bool OndemandPlaying {
		get {
			return ondemandPlaying;
		}
		set {
			ondemandPlaying = value;
		}
	}

	#endregion

	#region 1.04.000 i人参数
	private string _commentIPlayReplayId = "";
	private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<VoiceData>> liveVoiceList = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<VoiceData>>();
	private System.Collections.Generic.Dictionary<int, LoopSetSenceData> liveSenceList = new System.Collections.Generic.Dictionary<int, LoopSetSenceData>();
	/// <summary>
	/// The current and previous random scene indices both start at 1, so they compare equal before
	/// the first change.
	/// </summary>
	private int liveRandomSence = 1;
	private int preLiveRandomSence = 1;
	private string liveLoopPath = "";
	public string commentIPlayReplayId {
		get {
			return _commentIPlayReplayId;
		}
		set {
			_commentIPlayReplayId = value;
		}
	}
	#endregion

	#region 1.05.000 websocket参数
	private GameObject websocketCharacter;
	private bool exeStartupStatus=false;
	private bool websocketJoinTimeoutStatus;
	private float websocketJoinTimeout = 20;
	private float exeStartupCommentContentTime;
	private float commentContentRefreshTime;
	private float iPlayLoadingTime;
	private bool interactEnable;
	private bool livingCommentScroll;
	public bool commentContentRefreshSwitch;
	public bool crawlerException;
	private int crawlerExceptionCode;
	/// <summary>
	/// keepLiveErrTryCnt stays fixed at 3 here, while keepLiveErrCnt below starts at 0 and can be
	/// read or reset from outside through KeepLiveErrCnt.
	/// </summary>
	private int keepLiveErrTryCnt = 3;
	private bool livingVideoPlayStart;
	public bool LivingVideoPlayStart {
		get {
			return livingVideoPlayStart;
		}
		set {
			livingVideoPlayStart = value;
		}
	}
	private bool liveLoopSwitch;
	private float websocketJoinTime = 0;
	private float websocketKeepliveTime = 0;
	private int keepLiveErrCnt = 0;
	public int KeepLiveErrCnt {
		get {
			return keepLiveErrCnt;
		}
		set {
			keepLiveErrCnt = value;
		}
	}
	private bool exeStartupOnOff;
	private float websocketErrListTime = 0;

	/// <summary>
	/// Error strings are collected in a list, so order is kept and duplicates are allowed.
	/// </summary>
	private System.Collections.Generic.List<string> websocketErrList = new System.Collections.Generic.List<string>();
	/// <summary>
	/// Counter starting at 0, paired with websocketStatus11MaxCnt, which holds 15.
	/// </summary>
	private int websocketStatus11Cnt = 0;
	private int websocketStatus11MaxCnt = 15;
	// 新编辑器 - 直接php端websocket连接
	private bool pcKeepLiveStatus=false;
	#endregion

#region 1.06.000 右侧内容切换
	private string rightContentType = "aihuman";
	public string RightContentType {
		get {
			return rightContentType;
		}
		set {
			rightContentType = value;
		}
	}
#endregion


	private bool websocketKeepliveStatus;
	public bool reConnectRealtime;
	public bool reConnectRealtimeLock;

	/// <summary>
	/// A queue, so PK entries are taken out in the same order they were added.
	/// </summary>
	private System.Collections.Generic.Queue<WsPKData> wsPkList = new System.Collections.Generic.Queue<WsPKData>();

	#region 1.08.000 文本框样式设置
	/// <summary>
	/// Starts as an empty array rather than null, so loops and Length reads work before any styles
	/// are assigned.
	/// </summary>
	public TextPresetStyleData[] presetStyleList = new TextPresetStyleData[0];

	/// <summary>
	/// Border width is kept as a string, starting at "0", and colour as an empty string.
	/// </summary>
	public string curPresetStyleBorderWidth = "0";
	public string curPresetStyleBorderColor = "";
	#endregion
	private bool sceneMaterialInitIsOk;
#region 1.09.000 组件
	public RoomTopBarWidget topBar;
	private RoomRightStatusBarWidget rightStatusBar;
	private LivingScriptWidget livingScriptWidget;
	private DownloaderWidget downloaderWidget;
	#endregion


	#region 1.10.000 数字人加载进度
	private bool progressLoadingState;
	private int progressLoadingNum;
	/// <summary>
	/// The expression evaluates to about 1 (1/6f ≈ 0.1667, multiplied by 6), which is one sixth of
	/// the progress multiplied by the divisor of 6 set on the next line.
	/// </summary>
	private float progressLoadingCondition = 1 / 6f * 6;
	private float progressLoadingDivisor = 6;
	private float progressLoadingTime;
	private float progressLoadingDuration;
	#endregion
	private bool firstPreview;

	private bool livingPause;
	public bool LivingPause {
		get {
			return livingPause;
		}
		set {
			livingPause = value;
		}
	}
	private bool livingPauseRecovery;
	public bool LivingPauseRecovery {
		get {
			return livingPauseRecovery;
		}
		set {
			livingPauseRecovery = value;
		}
	}

	/// <summary>
	/// Auto-property with an explicit false initializer.
	/// </summary>
	public bool ShareTipHasShow {
		get;set;
	} = false;
	
	private float rankingUpdateTime;
	private bool livingRankingShow;
	public bool LivingRankingShow {
		get {
			return livingRankingShow;
		}
		set {
			livingRankingShow = value;
		}
	}
	/// <summary>
	/// Each string key maps to its own list of PK questions.
	/// </summary>
	public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<PKQuestion>> PKQuestionList = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<PKQuestion>>();
	#endregion

#region 2.00.000 ▄ ▄ ▄▄▄▄▄▄▄▄ 加载组装
#endregion

#region 九.00.000 ▄ ▄ ▄▄▄▄▄▄▄▄ 报错弹窗

#endregion

#region 十.00.000  ▄ ▄ ▄▄▄▄▄▄▄▄ 工具类
	private int videoExportingI = 0;
	private VideoPlayer noiseV1Play;
	private VideoPlayer noiseV2Play;
	private int commentCurLen;
	/// <summary>
	/// The type starts as "live" and can be switched from outside through CurType.
	/// </summary>
	private string curType = "live";
	public string CurType {
		get {
			return curType;
		}
		set {
			curType = value;
		}
	}
	/// <summary>
	/// The private setter means DefaultParams can only be assigned from inside RoomController.
	/// </summary>
	public DefaultParamsListData DefaultParams { get; private set; }
#endregion

#region 十二.00.000 其他开发时临时功能
	private bool dialogueSwitch;
	private float randomScriptTime;
	private int randomTotalTime;
#endregion

#region 十三.00.000 直接编辑器-网页直接操纵数字人
	/// <summary>
	/// The comment length limit defaults to 300.
	/// </summary>
	private int commentMaxLen = 300;
#endregion

#region 十四.00.000 区分原直播间
	private string openPath = "";
#endregion

#region 十五.00.000 下拉数据列表
	private List<DropdownData> dropdownList = new List<DropdownData>();
	#endregion


#region  ▄ ▄ ▄▄▄▄▄▄▄▄ 单例
	/// <summary>
	/// The private constructor stops other code from using new, so Instance is the only way to
	/// create an object.
	/// </summary>
	private RoomController() {
	}

	/// <summary>
	/// Both the null check and the creation happen inside the lock on obj, so two threads cannot
	/// each build an instance. Every read of Instance takes the lock, even after the object exists.
	/// </summary>
	public static RoomController Instance {
		get
		{
			lock(obj) // lock - 实例化单线程
			{
				if(instance == null) {
					instance = new RoomController();
				}
				return instance;
			}
		}
	}
	#endregion
}
