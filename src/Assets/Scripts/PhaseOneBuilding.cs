/*
 * Holds one placed building's settings and ties its production to cargo routes. Configure wires
 * the main output, and for a processor also its block output, to the shared traffic. CanLinkTo and
 * TryLinkTo point the main output at a compatible receiving building. SetGridPower enables or
 * pauses production from grid availability, standby and removal, and tints the lamp slots that
 * Awake collected. Capture and Restore copy route aim, power, standby and production state to and
 * from a BuildingSave, while LateUpdate swings an optional solar head toward the tracked sun.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlneLin.Prototype
{
    // A placed building: its cost, power demand, output route and production.
    public sealed class PhaseOneBuilding : MonoBehaviour
    {
        [SerializeField]
        private BuildingKind kind;
        [SerializeField, Min(1)]
        private int cost;
        [SerializeField, Min(0)]
        private int powerDemand;
        [SerializeField]
        private Transform receiverPoint;
        [SerializeField]
        private BallisticRoute output;
        [SerializeField]
        private Behaviour production;
        [SerializeField]
        private Material instrumentLights;
        [SerializeField]
        private Transform solarHead;
        [SerializeField]
        private Vector3 solarNormal = Vector3.up;

        public BuildingKind Kind => kind;
        public int Cost => cost;
        public int PowerDemand => powerDemand;
        public Transform ReceiverPoint => receiverPoint;
        public BallisticRoute Output => output;
        public SampleProcessor Processor => production as SampleProcessor;

        public bool Standby { get; private set; }
        public ProductionCircuit Circuit { get; private set; }
        public Vector2Int Cell { get; private set; }
        public bool Removing { get; set; }
        public PhaseOneBuilding Target { get; private set; }
        /// <summary>
        /// Uses Unity's implicit bool, so this is true only when an output route is assigned.
        /// </summary>
        public bool CanChooseTarget => output;
        /// <summary>
        /// A processor making construction blocks ships through its block line; every other
        /// building uses the main output.
        /// </summary>
        public BallisticRoute ActiveRoute
            => Processor && Processor.Recipe == CargoType.ConstructionBlock
                ? Processor.BlockOutput : output;

        public bool CanLinkTo(PhaseOneBuilding target)
        {
            // The target needs a receiver point and a production behaviour that is both a
            // MonoBehaviour and an ICargoReceiver. TryLinkTo relies on this when it casts the
            // production to MonoBehaviour.
            if (!target || target.Removing || !target.receiverPoint
                || !target.production
                || target.production is not (MonoBehaviour and ICargoReceiver))
            {
                return false;
            }

            // A fixed chain: drills feed processors, ice drills feed relays, and relays feed
            // electrolyzers. Every other pairing is refused.
            return Kind switch
            {
                BuildingKind.Drill => target.Kind == BuildingKind.Processor,
                BuildingKind.IceDrill => target.Kind == BuildingKind.Relay,
                BuildingKind.Relay => target.Kind == BuildingKind.Electrolyzer,
                _ => false
            };
        }

        private void Awake()
        {
            if (!instrumentLights)
            {
                return;
            }

            // Collect every material slot using the instrument lights, outside
            // receiver views, so their emission can be driven per renderer.
            foreach (MeshRenderer model in GetComponentsInChildren<MeshRenderer>())
            {
                // Renderers under a ReceiverView are skipped, so their lamp slots are never tinted
                // here.
                if (model.GetComponentInParent<ReceiverView>())
                {
                    continue;
                }
                // Slots are matched against this exact material asset, so a slot holding an
                // instanced copy would not match.
                Material[] mats = model.sharedMaterials;
                for (int slot = 0; slot < mats.Length; slot++)
                {
                    if (mats[slot] == instrumentLights)
                    {
                        lamps.Add((model, slot));
                    }
                }
            }
        }

        // The base only points production somewhere; the traffic remains the
        // single authority about what may ship.
        public void Configure(
            ProductionCircuit circuit, CargoTraffic traffic, Vector2Int cell)
        {
            Circuit = circuit;
            Cell = cell;
            // A building without an output route only records its circuit and cell here.
            if (output)
            {
                output.SetTraffic(traffic);
                output.UseManualAim();
            }
            if (Processor)
            {
                // The processor's block line uses manual aim and shares the
                // launcher of the main output.
                Processor.BlockOutput.SetTraffic(traffic);
                Processor.BlockOutput.UseManualAim();
                Processor.BlockOutput.ShareLauncherWith(output);
            }
        }

        public void SetAutomaticDispatch(bool enabled)
        {
            // Forwarded to both lines so block production follows the same dispatch mode.
            if (output)
                output.SetAutomaticDispatch(enabled);
            if (Processor)
                Processor.BlockOutput.SetAutomaticDispatch(enabled);
        }

        public bool TryLinkTo(PhaseOneBuilding target, bool assist = true)
        {
            if (!CanLinkTo(target))
            {
                return false;
            }
            Target = target;
            // The target's production is passed as the receiving component; CanLinkTo has already
            // confirmed this cast.
            output.SetDestination(target.ReceiverPoint, (MonoBehaviour)target.production);
            // Outside Hard the route is aimed automatically; Hard expects the
            // player to shape it.
            if (assist && !CampaignDifficulty.Hard)
                output.AssistAim();
            return true;
        }

        public void Disconnect()
        {
            Target = null;
            output.SetDestination(null, null);
        }

        public bool ProductionEnabled => production && production.isActiveAndEnabled;
        /// <summary>
        /// Buildings without manual production report zero ready cargo, and Fire returns false for
        /// them.
        /// </summary>
        public int ReadyCargo => production is IManualProduction manual ? manual.ReadyCargo : 0;
        /// <summary>
        /// Fire is refused while SetGridPower has paused production, even if cargo is ready.
        /// </summary>
        public bool Fire() => production is IManualProduction manual
            && ProductionEnabled && manual.Fire();

        // A small per-building memento.
        public BuildingSave Capture(int targetIndex)
        {
            // Missing routes save as Standard angle with zero heading and power. Restore later
            // reads a zero power as keeping the route's current power.
            return new BuildingSave
            {
                kind = kind,
                circuit = Circuit,
                cell = Cell,
                target = targetIndex,
                angle = output ? output.Angle : LaunchAngle.Standard,
                blockAngle = Processor ? Processor.BlockOutput.Angle
                    : LaunchAngle.Standard,
                standby = Standby,
                heading = output ? output.Heading : 0f,
                blockHeading = Processor ? Processor.BlockOutput.Heading : 0f,
                power = output ? output.Power : 0f,
                blockPower = Processor ? Processor.BlockOutput.Power : 0f,
                exportBound = output != null && output.HasTarget && !Target,
                blockBound = Processor != null && Processor.BlockOutput.HasTarget,
                production = production is IProductionSave save
                    ? save.CaptureProduction()
                    : default(ProductionSave)
            };
        }

        public void Restore(BuildingSave saved)
        {
            // Standby changes here, but production keeps its enabled flag until the next
            // SetGridPower call.
            Standby = saved.standby;
            if (output)
            {
                output.SelectAngle(saved.angle);
                output.SetHeading(saved.heading);
                // A saved 0 means no route existed at capture, so the route's current power is
                // kept.
                if (saved.power > 0f)
                    output.SetPower(saved.power);
            }
            if (Processor)
            {
                Processor.BlockOutput.SelectAngle(saved.blockAngle);
                Processor.BlockOutput.SetHeading(saved.blockHeading);
                if (saved.blockPower > 0f)
                    Processor.BlockOutput.SetPower(saved.blockPower);
            }
            if (production is IProductionSave machine)
            {
                // Only machines implementing IProductionSave carry state, which mirrors how
                // Capture collected it.
                machine.RestoreProduction(saved.production);
            }
        }

        public void ToggleStandby()
        {
            // Takes effect on the next SetGridPower; it does not touch production directly.
            Standby = !Standby;
        }

        private static readonly int Emission = Shader.PropertyToID("_EmissionColor");
        private readonly List<(MeshRenderer renderer, int slot)> lamps = new();
        private MaterialPropertyBlock lampProperties;
        private Color lampColor;
        private Light sunlight;

        public void TrackSun(Light sun) => sunlight = sun;

        private void LateUpdate()
        {
            // The solar head turns toward the sun at a limited rate.
            if (solarHead && sunlight)
            {
                // The light's negative forward points toward the light. It is converted into this
                // building's local space before the target pose is built.
                Vector3 toSun = transform.InverseTransformDirection(-sunlight.transform.forward);
                var pose = Quaternion.FromToRotation(solarNormal, toSun);
                // Turns at most 36 degrees per second, so a 90 degree swing takes 2.5 seconds.
                solarHead.localRotation = Quaternion.RotateTowards(
                    solarHead.localRotation, pose, 36f * Time.deltaTime);
            }
        }

        // Driven by the live grid. Unpowered lamps turn amber and production
        // pauses while all of the connection's data remains.
        public void SetGridPower(bool available)
        {
            if (production)
            {
                // Running needs grid power, no standby and no removal. Switching the behaviour off
                // pauses it without discarding its fields.
                production.enabled = available && !Standby && !Removing;
            }

            if (lamps.Count == 0)
            {
                return;
            }

            // Standby or removal dims the lamps. Otherwise powered buildings, and solar panels at
            // all times, show the material's own emission, while unpowered buildings glow amber.
            var status = Standby || Removing
                ? new Color(0.025f, 0.05f, 0.065f)
                : (available || Kind == BuildingKind.SolarPanel
                    ? instrumentLights.GetColor(Emission)
                    : new Color(1.25f, 0.29f, 0.055f));
            // Skips rewriting the property blocks when the status colour has not changed.
            if (status == lampColor)
            {
                return;
            }
            lampColor = status;
            lampProperties ??= new MaterialPropertyBlock();
            // Per-slot property blocks override emission on these renderers only, leaving the
            // shared material and other buildings unchanged.
            foreach ((MeshRenderer model, int slot) in lamps)
            {
                model.GetPropertyBlock(lampProperties, slot);
                lampProperties.SetColor(Emission, lampColor);
                model.SetPropertyBlock(lampProperties, slot);
            }
        }

        public void ShowRoute(bool visible)
        {
            // Hover preview follows the active line: block production shows
            // the block route, everything else the ordinary output route.
            if (!output)
                return;
            // Both previews are set on each call, so after a recipe change the other line is
            // hidden on the next hover.
            bool blocks = Processor && Processor.Recipe == CargoType.ConstructionBlock;
            output.ShowPreview(visible && !blocks);
            if (Processor)
                Processor.BlockOutput.ShowPreview(visible && blocks);
        }

        public void SetAngle(LaunchAngle angle)
        {
            // Applies to whichever line ActiveRoute picks at the moment of the call; the other
            // line keeps its angle.
            if (ActiveRoute)
                ActiveRoute.SelectAngle(angle);
        }
    }
}
