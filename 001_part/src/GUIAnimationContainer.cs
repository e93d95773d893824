using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Process-wide singleton with the timed entrance animations of each scene. A text, image or video
/// unit (types 4, 5, 6) whose animation_start is not "0" is loaded transparent; when the live clock
/// of its scene reaches animation_start (seconds) it fades in.
/// </summary>
public class GUIAnimationContainer
{
    private static GUIAnimationContainer instance = null;
    private static object obj = new object();

    /// <summary>
    /// Seconds a unit takes to fade in.
    /// </summary>
    private const float FADE_TIME = 0.5f;

    /// <summary>
    /// One entrance of one unit.
    /// </summary>
    private class AnimationItem
    {
        public string unitId;
        public float startTime;
        /// <summary>
        /// Set once the unit is fully shown, so it is not touched again until a reset.
        /// </summary>
        public bool finished;
    }

    /// <summary>
    /// The entrances of each scene, keyed by scene id, in unit order.
    /// </summary>
    private Dictionary<string, List<AnimationItem>> animationQueue = new Dictionary<string, List<AnimationItem>>();

    private GUIAnimationContainer() { }

    public static GUIAnimationContainer Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new GUIAnimationContainer();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// A newly opened room starts with no entrances. The animations play on the canvas objects, so
    /// the room's UI tree is not needed.
    /// </summary>
    public void Init(VisualElement mainView)
    {
        animationQueueDataClear();
    }

    /// <summary>
    /// Drops the entrances of every scene, before the scenes are read again.
    /// </summary>
    public void animationQueueDataClear()
    {
        animationQueue.Clear();
    }

    /// <summary>
    /// Builds the entrances of one scene from its units. A scene read again replaces its entrances.
    /// </summary>
    public void genLiveAnimationList(SceneData scene)
    {
        List<AnimationItem> items = new List<AnimationItem>();
        if (scene.unit_list != null)
        {
            foreach (UnitData unit in scene.unit_list)
            {
                if (unit.unit_type != "4" && unit.unit_type != "5" && unit.unit_type != "6")
                {
                    continue;
                }
                float startTime;
                if (unit.attr == null || unit.attr.animation_start == "0" || !float.TryParse(unit.attr.animation_start, out startTime))
                {
                    continue;
                }
                items.Add(new AnimationItem { unitId = unit.id, startTime = startTime });
            }
        }
        animationQueue[scene.id] = items;
    }

    /// <summary>
    /// The scene's clock starts again: every entrance waits for its start once more, and the units
    /// already shown are made transparent again.
    /// </summary>
    public void animationQueueDataReset()
    {
        foreach (List<AnimationItem> items in animationQueue.Values)
        {
            foreach (AnimationItem item in items)
            {
                item.finished = false;
                CanvasGroup canvasGroup = unitCanvasGroup(item.unitId);
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 0;
                }
            }
        }
    }

    /// <summary>
    /// Called every frame with the live clock (seconds since the current scene started): each
    /// entrance of the current scene whose start has come fades its unit in over FADE_TIME.
    /// </summary>
    public void liveAnimationQueue(float t)
    {
        List<AnimationItem> items;
        if (!animationQueue.TryGetValue(RoomController.Instance.curLiveSceneId, out items))
        {
            return;
        }
        foreach (AnimationItem item in items)
        {
            if (item.finished || t < item.startTime)
            {
                continue;
            }
            CanvasGroup canvasGroup = unitCanvasGroup(item.unitId);
            if (canvasGroup == null)
            {
                continue;
            }
            canvasGroup.alpha = Math.Min(1f, (t - item.startTime) / FADE_TIME);
            item.finished = canvasGroup.alpha >= 1;
        }
    }

    /// <summary>
    /// The CanvasGroup of the unit's canvas object, or null while the unit has no object.
    /// </summary>
    private CanvasGroup unitCanvasGroup(string unitId)
    {
        Dictionary<string, UnitDataPro> createdObjects = Singleton<ServerDataControll>.Instance._allCreatObj;
        if (!createdObjects.ContainsKey(unitId) || createdObjects[unitId].newObj == null)
        {
            return null;
        }
        return createdObjects[unitId].newObj.GetComponent<CanvasGroup>();
    }
}
