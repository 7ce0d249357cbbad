/*
 * Builds cargo stock over time, up to 48 units, and hands it to its BallisticRoute. Update offers
 * one unit per frame through TryLaunch, and Fire offers one on demand; stock drops only when the
 * route accepts. It is also the return buffer passed with each launch, so returned cargo is added
 * back. Awake builds a drill particle effect, configured as ice shards when a shard mesh is set
 * and as fading regolith dust otherwise. LateUpdate spins the bit and emits only while stock is
 * below the limit.
 */
using UnityEngine;

namespace AlneLin.Prototype
{
    /// <summary>Drill that continuously builds cargo stock and offers it to its paired catapult.</summary>
    public sealed class CargoExtractor : MonoBehaviour, IProductionSave, IManualProduction, ICargoReturnBuffer
    {
        [SerializeField] private BallisticRoute output;
        [SerializeField] private CargoType cargo;
        [SerializeField, Min(.1f)] private float extractionSeconds = 2.5f;
        [SerializeField] private Transform drillBit;
        [SerializeField] private Material dustMaterial;
        [SerializeField] private Mesh iceShardMesh;
        private const int StockLimit = 48;
        private float elapsed;
        private int stock;
        private ParticleSystem drillDust;

        public int ReadyCargo => stock;

        private void Awake()
        {
            // Without a bit or a material no particle system is made, and LateUpdate only spins
            // the bit.
            if (!drillBit || !dustMaterial) return;
            bool iceExtractor = iceShardMesh;
            var dustObject = new GameObject(iceExtractor ? "Ice drill shards" : "Regolith drill dust");
            dustObject.transform.SetParent(transform, false);
            Vector3 bitOffset = transform.InverseTransformPoint(drillBit.position);
            // The emitter sits under the bit's horizontal position at a fixed local height of
            // 0.16.
            dustObject.transform.localPosition = new Vector3(bitOffset.x, .16f, bitOffset.z);
            drillDust = dustObject.AddComponent<ParticleSystem>();
            // The new system is stopped and cleared before it is configured, and emission starts
            // off. LateUpdate turns it on while producing.
            drillDust.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = drillDust.main;
            main.playOnAwake = false;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Local;
            main.maxParticles = iceExtractor ? 32 : 112;
            main.startLifetime = iceExtractor
                ? new ParticleSystem.MinMaxCurve(.45f, .85f)
                : new ParticleSystem.MinMaxCurve(.9f, 1.65f);
            main.startSpeed = iceExtractor
                ? new ParticleSystem.MinMaxCurve(.9f, 2f)
                : new ParticleSystem.MinMaxCurve(.65f, 1.85f);
            main.startSize = iceExtractor
                ? new ParticleSystem.MinMaxCurve(.06f, .15f)
                : new ParticleSystem.MinMaxCurve(.48f, .95f);
            main.startColor = iceExtractor ? Color.white
                : new Color(.69f, .47f, .29f, .48f);
            main.gravityModifier = iceExtractor ? .42f : .08f;

            var shape = drillDust.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            // Rotating the cone -90° about X points its spray upward.
            shape.rotation = new Vector3(-90f, 0f, 0f);
            shape.angle = 70f;
            shape.radius = iceExtractor ? .26f : .53f;
            var emission = drillDust.emission;
            emission.rateOverTime = iceExtractor ? 22f : 58f;
            emission.enabled = false;

            var renderer = dustObject.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = dustMaterial;
            if (iceExtractor)
            {
                renderer.renderMode = ParticleSystemRenderMode.Mesh;
                renderer.mesh = iceShardMesh;
                main.startRotation3D = true;
                main.startRotationX = main.startRotationY = main.startRotationZ =
                    new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            }
            else
            {
                var fade = drillDust.colorOverLifetime;
                fade.enabled = true;
                var gradient = new Gradient();
                // Alpha fades from 1 to 0 over each particle's life, with the color kept white.
                gradient.SetKeys(new[] { new GradientColorKey(Color.white, 0f),
                    new GradientColorKey(Color.white, 1f) }, new[] { new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(0f, 1f) });
                fade.color = gradient;
            }
        }

        private void LateUpdate()
        {
            bool producing = stock < StockLimit;
            if (producing && drillBit) drillBit.Rotate(Vector3.up, 290f * Time.deltaTime, Space.World);
            if (!drillDust) return;
            var emission = drillDust.emission;
            emission.enabled = producing;
            if (producing && !drillDust.isPlaying) drillDust.Play();
        }

        private void OnDisable()
        {
            if (drillDust) drillDust.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        public ProductionSave CaptureProduction() => new() { time = elapsed, stock = stock };
        public void RestoreProduction(ProductionSave state)
        {
            elapsed = state.time;
            stock = state.stock;
        }

        public bool Fire()
        {
            // Stock is decremented only after the route accepts the shot.
            if (stock == 0 || !output.Fire(cargo, this)) return false;
            stock--;
            return true;
        }

        /// <summary>
        /// The cargo type is ignored. Returned cargo can push stock past StockLimit, since only
        /// production checks the limit.
        /// </summary>
        public void ReturnCargo(CargoType cargo) => stock++;

        private void Update()
        {
            if (stock < StockLimit)
            {
                // The leftover time carries over, and at most one unit is made per frame. With 2.5
                // s per unit, 2.4 + 0.3 = 2.7 adds one unit and leaves 0.2.
                elapsed += Time.deltaTime;
                if (elapsed >= extractionSeconds)
                {
                    stock++;
                    elapsed -= extractionSeconds;
                }
            }
            // At most one automatic launch happens per frame.
            if (stock > 0 && output.TryLaunch(cargo, this)) stock--;
        }
    }
}
