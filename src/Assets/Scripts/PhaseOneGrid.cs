/*
 * Maps screen rays onto a grid of 2-unit cells in this object's local space and decides where each
 * building kind may stand. Drills, ice drills and relays snap to fixed rectangles set in the
 * inspector, one per production circuit. Other kinds may go anywhere inside the bounds that avoids
 * both drill deposits. Callers project a cell, check it with CanPlace, then Occupy it, and later
 * Release the same cell and kind; the occupied list is the only state those calls share.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AlneLin.Prototype
{
    public sealed class PhaseOneGrid : MonoBehaviour
    {
        private const float CellSize = 2f;
        [SerializeField] private Vector2Int minimumCell;
        [SerializeField] private Vector2Int size = new(16, 10);
        [SerializeField] private RectInt deposit;
        [SerializeField] private RectInt iceDeposit;
        [SerializeField] private RectInt relayPad;
        [SerializeField] private RectInt secondDeposit;
        [SerializeField] private RectInt secondIceDeposit;
        [SerializeField] private RectInt secondRelayPad;
        [SerializeField] private float iceFloor = -4f, relayHeight = 3f;
        [SerializeField] private RectInt[] reserved;
        private readonly List<RectInt> occupied = new();

        public bool TryProject(Ray ray, BuildingKind kind, out Vector2Int cell,
            TerrainCollider terrain = null)
        {
            // The hit plane sits at the kind's building height, so ice drills are picked on the
            // lower ice floor and relays on the raised pad rather than at grid level.
            var floor = new Plane(Vector3.up, transform.TransformPoint(Vector3.up * HeightOf(kind)));
            if (floor.Raycast(ray, out var distance))
            {
                var point = transform.InverseTransformPoint(ray.GetPoint(distance));
                // Drills use the real terrain surface when a collider is given and the ray hits
                // it; otherwise the flat plane point stands.
                if (kind == BuildingKind.Drill && terrain
                    && terrain.Raycast(ray, out var hit, Mathf.Infinity))
                    point = transform.InverseTransformPoint(hit.point);
                if (kind == BuildingKind.Drill)
                {
                    var drillCell = new Vector2Int(Mathf.FloorToInt(point.x / CellSize),
                        Mathf.FloorToInt(point.z / CellSize));
                    // Any cell inside a deposit snaps to that deposit's origin so CanPlace's
                    // exact-match test can pass; a cell outside both deposits is returned
                    // unchanged and will then be rejected.
                    cell = deposit.Contains(drillCell) ? deposit.position
                        : secondDeposit.Contains(drillCell) ? secondDeposit.position : drillCell;
                    return true;
                }
                // Relays fill one cell, so the containing cell is used. Two-cell kinds round to
                // the nearest grid corner and step back one so the footprint centres there: x 5.2
                // → 2.6 → 3 → cell 2, whose footprint centre is at 6.
                cell = kind == BuildingKind.Relay
                    ? new Vector2Int(Mathf.FloorToInt(point.x / CellSize),
                        Mathf.FloorToInt(point.z / CellSize))
                    : new Vector2Int(Mathf.RoundToInt(point.x / CellSize) - 1,
                        Mathf.RoundToInt(point.z / CellSize) - 1);
                return true;
            }
            // Plane.Raycast fails when the ray is parallel to the plane or points away from it.
            cell = default;
            return false;
        }

        public Vector3 CenterOf(Vector2Int cell, BuildingKind kind)
        {
            // Example: a relay at cell (3, 4) with relayHeight 3 centres at local (7, 3, 9).
            var local = new Vector3((cell.x + SizeOf(kind) * 0.5f) * CellSize,
                HeightOf(kind), (cell.y + SizeOf(kind) * 0.5f) * CellSize);
            return transform.TransformPoint(local);
        }

        public bool CanPlace(Vector2Int cell, BuildingKind kind, ProductionCircuit circuit)
        {
            var footprint = FootprintAt(cell, kind);
            // RectInt equality compares position and size, so a drill fits only when its footprint
            // matches a 2×2 deposit exactly, and a drill from either circuit may use either
            // deposit. Free-standing kinds must lie wholly inside the bounds and off both
            // deposits.
            var onGeneratedTerrain = kind == BuildingKind.Drill
                ? footprint == deposit || footprint == secondDeposit
                : (kind == BuildingKind.Relay || kind == BuildingKind.IceDrill)
                ? footprint == SiteOf(kind, circuit)
                : footprint.xMin >= minimumCell.x && footprint.yMin >= minimumCell.y &&
                    footprint.xMax <= minimumCell.x + size.x &&
                    footprint.yMax <= minimumCell.y + size.y &&
                    !footprint.Overlaps(deposit) && !footprint.Overlaps(secondDeposit);
            if (!onGeneratedTerrain) return false;
            foreach (var rect in reserved)
                if (footprint.Overlaps(rect)) return false;
            // Overlaps does not count rectangles that only share an edge, so footprints may sit
            // side by side.
            foreach (var rect in occupied)
                if (footprint.Overlaps(rect)) return false;
            return true;
        }

        /// <summary>
        /// Release removes only the first equal footprint, so it needs the same cell and kind that
        /// Occupy got; an unmatched call changes nothing.
        /// </summary>
        public void Occupy(Vector2Int cell, BuildingKind kind) => occupied.Add(FootprintAt(cell, kind));
        public void Release(Vector2Int cell, BuildingKind kind) => occupied.Remove(FootprintAt(cell, kind));

        public Vector3 SiteCenter(BuildingKind kind, ProductionCircuit circuit) =>
            CenterOf(SiteOf(kind, circuit).position, kind);

        public Vector3 AvailableDrillCenter() => CenterOf(
            CanPlace(deposit.position, BuildingKind.Drill, ProductionCircuit.First)
                ? deposit.position : secondDeposit.position, BuildingKind.Drill);

        public bool TrySuggestCell(BuildingKind kind, ProductionCircuit circuit,
            Vector3 near, out Vector2Int cell)
        {
            if (kind == BuildingKind.IceDrill || kind == BuildingKind.Relay)
            {
                cell = SiteOf(kind, circuit).position;
                return CanPlace(cell, kind, circuit);
            }
            if (kind == BuildingKind.Drill)
            {
                cell = CanPlace(deposit.position, kind, circuit) ? deposit.position
                    : secondDeposit.position;
                return CanPlace(cell, kind, circuit);
            }
            cell = default;
            var bestDistance = float.PositiveInfinity;
            // Rows are scanned from minimumCell upward; because ties are skipped by >=, the first
            // equally near cell wins, and false comes back when no cell is placeable.
            for (var y = minimumCell.y; y < minimumCell.y + size.y; y++)
                for (var x = minimumCell.x; x < minimumCell.x + size.x; x++)
                {
                    var candidate = new Vector2Int(x, y);
                    if (!CanPlace(candidate, kind, circuit)) continue;
                    var distance = (CenterOf(candidate, kind) - near).sqrMagnitude;
                    if (distance >= bestDistance) continue;
                    bestDistance = distance;
                    cell = candidate;
                }
            return !float.IsPositiveInfinity(bestDistance);
        }

        /// <summary>
        /// Half the footprint's world width, using the x scale only; a 2×2 kind at scale 1 gives 2.
        /// </summary>
        public float PlacementHalfSize(BuildingKind kind) => SizeOf(kind) * CellSize * transform.lossyScale.x * 0.5f;
        private RectInt SiteOf(BuildingKind kind, ProductionCircuit circuit)
        {
            var second = circuit == ProductionCircuit.Second;
            // Kinds without a fixed site get an empty rect at the origin.
            return kind == BuildingKind.Drill ? second ? secondDeposit : deposit :
                kind == BuildingKind.IceDrill ? second ? secondIceDeposit : iceDeposit :
                kind == BuildingKind.Relay ? second ? secondRelayPad : relayPad : default;
        }
        private float HeightOf(BuildingKind kind) =>
            kind == BuildingKind.IceDrill ? iceFloor : kind == BuildingKind.Relay ? relayHeight : 0f;
        private static int SizeOf(BuildingKind kind) => kind == BuildingKind.Relay ? 1 : 2;

        private static RectInt FootprintAt(Vector2Int cell, BuildingKind kind)
        {
            var size = SizeOf(kind);
            return new(cell, new(size, size));
        }
    }
}
