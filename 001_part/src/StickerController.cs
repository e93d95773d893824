/// <summary>
/// Process-wide singleton for the stickers of the room, ticked every frame by the room before and
/// after its init. No code of the studio places a sticker or hands one over, so a tick has nothing
/// to advance.
/// </summary>
public class StickerController
{
    private static StickerController instance = null;
    private static object obj = new object();

    private StickerController() { }

    public static StickerController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new StickerController();
                }
                return instance;
            }
        }
    }

    public void Update()
    {
    }
}
