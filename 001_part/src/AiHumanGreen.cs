/// <summary>
/// The green-screen presenter (Prefab/AiHumanGreen, mat_type "4"): its videos are keyed out on the
/// canvas; queue and playback are those of every presenter.
/// </summary>
public class AiHumanGreen : AiHuman
{
}
