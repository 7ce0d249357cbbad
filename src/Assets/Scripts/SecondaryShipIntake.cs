using UnityEngine;

namespace AlneLin.Prototype
{
    /// <summary>Secondary-track cargo intake that forwards accepted cargo to the ship.</summary>
    public sealed class SecondaryShipIntake : MonoBehaviour, ICargoReceiver
    {
        [SerializeField] private CargoShip ship;
        [SerializeField] private CargoType acceptedCargo;

        /// <summary>
        /// Takes only the configured cargo type and passes it on as circuit-two cargo. The ship's
        /// answer is returned, so a refusal reaches the sender.
        /// </summary>
        public bool TryReceive(CargoType cargo) =>
            cargo == acceptedCargo && ship.TryReceive(cargo, ProductionCircuit.Second);
    }
}
