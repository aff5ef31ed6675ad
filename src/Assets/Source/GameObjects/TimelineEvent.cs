namespace Assets.Source.GameObjects
{
    /// <summary>
    /// How a shot follows the one before on the timeline, as stored in Shot.timelineEvent: the
    /// session writes 1 when communication stops and 2 when software zero ends.
    /// </summary>
    public static class TimelineEvent
    {
        public const int Play = 0;
        public const int Pause = 1;
        public const int SoftwareZero = 2;
    }
}
