/// <summary>
/// The presenter of transparent videos (Prefab/AiHumanTransparent, every mat_type but "4"); queue
/// and playback are those of every presenter.
/// </summary>
public class AiHumanTransparent : AiHuman
{
}
