namespace AlneLin.Prototype
{
    public enum AudioCue
    {
        Shot,
        Arrival,
        Crash,
        Launch,
        Miss,
        Build,
        Interface,
        Transmission,
        Alert,
        Reveal,
        Engine,
        Countdown
    }
}
