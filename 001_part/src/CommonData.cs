/// <summary>
/// Shared constants of the room.
/// </summary>
public static class CommonData
{
    /// <summary>
    /// Top bar buttons after the numbered ones (0 preview, 1 generate or create live, 2 old
    /// presenter warning).
    /// </summary>
    public static class RoomBtnType
    {
        public const int PauseLive = 3;
        public const int RecoveryLive = 4;
    }
}
