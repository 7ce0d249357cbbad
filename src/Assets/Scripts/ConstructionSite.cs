/*
 * Counts construction blocks for a building in progress. Each dispatch aims a launcher at the
 * receive point and counts the block only if the launch succeeds. Each received block is counted
 * as well, and Completed fires when the received count reaches the template's cost.
 */
using System;
using UnityEngine;

namespace AlneLin.Prototype
{
    public sealed class ConstructionSite : MonoBehaviour, ICargoReceiver
    {
        [SerializeField] private Transform receivePoint;
        [SerializeField] private LineRenderer hologram;
        private int received;
        private int dispatched;

        public PhaseOneBuilding Template { get; private set; }
        public ProductionCircuit Circuit { get; private set; }
        public Vector2Int Cell { get; private set; }
        public bool AllBlocksDispatched => dispatched >= Template.Cost;
        public event Action<ConstructionSite> Completed;

        public void Begin(PhaseOneBuilding template, ProductionCircuit circuit, Vector2Int cell)
        {
            Template = template; Circuit = circuit; Cell = cell;
            Fit(template.Kind);
        }

        public void Fit(BuildingKind kind)
        {
            float footprint = kind == BuildingKind.Relay ? .5f : 1f;
            transform.localScale = new Vector3(footprint, 1f, footprint);
        }

        public void ShowPlacementValidity(bool valid, Material allowed, Material denied)
            => hologram.sharedMaterial = valid ? allowed : denied;

        public bool TryDispatch(BallisticRoute launcher)
        {
            // The destination is set even when the launch then fails.
            launcher.SetDestination(receivePoint, this);
            if (!launcher.TryLaunch(CargoType.ConstructionBlock)) return false;
            dispatched++;
            return true;
        }

        public bool TryReceive(CargoType cargo)
        {
            // Accepts only blocks that were already launched, so received never exceeds
            // dispatched.
            if (cargo != CargoType.ConstructionBlock || received >= dispatched) return false;
            received++;
            // Uses == so that Completed fires once, on the block that brings the count to the
            // cost.
            if (received == Template.Cost) Completed?.Invoke(this);
            return true;
        }
    }
}
