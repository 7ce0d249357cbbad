/*
 * Shared cargo and building vocabularies, plus the small interfaces through which buildings accept
 * cargo and play arrival and launch feedback.
 */
using UnityEngine;

namespace AlneLin.Prototype
{
    public enum CargoType
    {
        Regolith,
        MineralSample,
        ConstructionBlock,
        Ice,
        Oxygen
    }

    public enum BuildingKind
    {
        Drill,
        Processor,
        SolarPanel,
        IceDrill,
        Relay,
        Electrolyzer
    }

    public enum LaunchAngle
    {
        /// <summary>
        /// Each member's integer value is its angle number, so (int)LaunchAngle.High is 70.
        /// </summary>
        Low = 30,
        Standard = 45,
        High = 70
    }

    public interface ICargoReceiver
    {
        bool TryReceive(CargoType cargo);
    }

    public interface ICargoArrivalFeedback
    {
        void PlayArrival();
    }

    public interface ICargoLaunchFeedback
    {
        Vector3 PlayShot(Vector3 direction, LaunchAngle angle);
    }
}
