/*
 * Lists the eight states the finale can be in.
 */
namespace AlneLin.Prototype
{
    public enum FinaleState { Locked, Jammed, ShotInFlight, Ready, Launching, Launched, Armed, Checking }
}
