/*
 * Counts cargo delivered to the ship. Mineral samples and oxygen are accepted until the ship is
 * sealed, and each accepted unit raises a total and fires a change event with the new total.
 * Deliveries tagged with the second production circuit also raise a secondary counter, so
 * secondary counts are part of the totals, not separate from them. Restore sets all four counters
 * directly and raises no events.
 */
using System;
using UnityEngine;

namespace AlneLin.Prototype
{
    public sealed class CargoShip : MonoBehaviour, ICargoReceiver
    {
        public int SamplesDelivered { get; private set; }
        public int OxygenDelivered { get; private set; }
        public int SecondarySamplesDelivered { get; private set; }
        public int SecondaryOxygenDelivered { get; private set; }
        public bool Sealed { get; private set; }
        public event Action<int> SamplesChanged;
        public event Action<int> OxygenChanged;

        public void Restore(int samples, int oxygen, int secondarySamples, int secondaryOxygen)
        {
            SamplesDelivered = samples;
            OxygenDelivered = oxygen;
            SecondarySamplesDelivered = secondarySamples;
            SecondaryOxygenDelivered = secondaryOxygen;
        }

        public void Seal() => Sealed = true;

        /// <summary>
        /// The one-argument form required by ICargoReceiver counts every delivery as first-circuit.
        /// </summary>
        public bool TryReceive(CargoType cargo)
            => TryReceive(cargo, ProductionCircuit.First);

        public bool TryReceive(CargoType cargo, ProductionCircuit circuit)
        {
            // Once sealed, every cargo type is rejected, and nothing here unseals the ship.
            if (Sealed) return false;
            switch (cargo)
            {
                case CargoType.MineralSample: if (circuit == ProductionCircuit.Second) SecondarySamplesDelivered++;
                    SamplesDelivered++; SamplesChanged?.Invoke(SamplesDelivered); return true;
                case CargoType.Oxygen: if (circuit == ProductionCircuit.Second) SecondaryOxygenDelivered++;
                    OxygenDelivered++; OxygenChanged?.Invoke(OxygenDelivered); return true;
                default: return false;
            }
        }
    }
}
