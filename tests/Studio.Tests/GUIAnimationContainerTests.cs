using UnityEngine;
using Xunit;

/// <summary>
/// The entrance-animation queue of a scene against the live clock.
/// </summary>
public class GUIAnimationContainerTests : IDisposable
{
    public GUIAnimationContainerTests()
    {
        StandInPlayer.Reset();
    }

    public void Dispose()
    {
        Singleton<ServerDataControll>.Instance._allCreatObj.Remove("u5");
        GUIAnimationContainer.Instance.animationQueueDataClear();
        StandInPlayer.Reset();
    }

    [Fact]
    public void AUnitFadesInWhenTheSceneClockReachesItsStartAndNotBefore()
    {
        GameObject text = new GameObject("u5");
        CanvasGroup canvasGroup = text.AddComponent<CanvasGroup>();
        Singleton<ServerDataControll>.Instance._allCreatObj["u5"] = new UnitDataPro { number = 4, newObj = text };
        GUIAnimationContainer animations = GUIAnimationContainer.Instance;
        animations.animationQueueDataClear();
        animations.genLiveAnimationList(new SceneData
        {
            id = "p1",
            unit_list = new[] { new UnitData { id = "u5", unit_type = "4", attr = new UnitAttr { animation_start = "2" } } }
        });
        RoomController.Instance.curLiveSceneId = "p1";
        animations.animationQueueDataReset();
        Assert.Equal(0f, canvasGroup.alpha);

        animations.liveAnimationQueue(1.9f);
        Assert.Equal(0f, canvasGroup.alpha);
        animations.liveAnimationQueue(2.25f);
        Assert.True(canvasGroup.alpha > 0f && canvasGroup.alpha < 1f);
        animations.liveAnimationQueue(3f);
        Assert.Equal(1f, canvasGroup.alpha);
    }
}
