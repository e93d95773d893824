/// <summary>
/// The presenter of a realtime live (Prefab/TCPlayer): it plays the stream its unit names in
/// mat_localpath like every presenter, and plays it again from the start on rePlay.
/// </summary>
public class TCPlayer : AiHuman
{
    public void rePlay()
    {
        playCurrent();
    }
}
