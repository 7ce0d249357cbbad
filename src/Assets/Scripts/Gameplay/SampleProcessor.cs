/*
 * Turns received regolith into mineral samples or construction blocks, one batch at a time, and
 * launches the results along two ballistic routes. Each frame, Update first tries to auto-launch
 * one stocked item per route. It then starts a batch if enough regolith is on hand and the
 * recipe's stock is under the limit, and counts down the batch timer. The finished item follows
 * the recipe captured when the batch started, so toggling mid-batch affects only later batches.
 * Fire launches by hand, ReturnCargo restores an item, and LateUpdate animates the press from
 * batch progress.
 */
using UnityEngine;

namespace AlneLin.Prototype
{
    public sealed class SampleProcessor : MonoBehaviour, ICargoReceiver, IProductionSave,
        IManualProduction, ICargoReturnBuffer
    {
        [SerializeField, Min(1)] int regolithPerSample = 3;
        [SerializeField, Min(.1f)] float processingSeconds = 4.5f;
        [SerializeField, Min(1)] int regolithPerBlock = 2;
        [SerializeField, Min(.1f)] float blockSeconds = 3.5f;
        [SerializeField] BallisticRoute output;
        [SerializeField] BallisticRoute blockOutput;
        [SerializeField] Transform press;
        /// <summary>
        /// A new batch does not start once the current recipe's stock reaches 48; ReturnCargo can
        /// still raise the stock past this limit.
        /// </summary>
        const int StockLimit = 48;
        public BallisticRoute BlockOutput => blockOutput;

        public CargoType Recipe { get; private set; } = CargoType.MineralSample;
        int regolith;
        int samples, blocks;
        /// <summary>
        /// Reports only the current recipe's output: with the block recipe, 5 blocks and 2 samples
        /// gives 5.
        /// </summary>
        public int ReadyCargo => Recipe == CargoType.ConstructionBlock ? blocks : samples;
        float remainingSeconds;
        bool processing;
        CargoType activeRecipe;
        Vector3 pressRest, pressStroke;

        void Awake()
        {
            if (press)
            {
                pressRest = press.localPosition;
                // A fixed 0.52-unit downward world offset, converted into the parent's local space
                // so it can be added to localPosition.
                pressStroke = press.parent.InverseTransformVector(Vector3.down * .52f);
            }
        }

        void LateUpdate()
        {
            if (!press) return;
            float duration = activeRecipe == CargoType.ConstructionBlock ? blockSeconds : processingSeconds;
            // Phase runs from 0 to 1 over a batch: a 4.5 s batch with 1.5 s left gives 2/3.
            float phase = processing ? 1f - Mathf.Clamp01(remainingSeconds / duration) : 0f;
            // Rises over the first 55% of the batch, holds full stroke, then falls back over the
            // last 22%; at phase 2/3 both factors clamp to 1.
            float stroke = Mathf.SmoothStep(0f, 1f, phase / .55f) *
                Mathf.SmoothStep(0f, 1f, (1f - phase) / .22f);
            press.localPosition = pressRest + pressStroke * stroke;
        }

        void OnDisable()
        {
            // Puts the press back at rest so a disabled processor is not left mid-stroke.
            if (press) press.localPosition = pressRest;
        }

        public ProductionSave CaptureProduction() => new() {
            stock = regolith, time = remainingSeconds, processing = processing,
            recipe = Recipe, activeRecipe = activeRecipe,
            sampleOutput = samples, blockOutput = blocks
        };

        public void RestoreProduction(ProductionSave state)
        {
            regolith = state.stock; samples = state.sampleOutput; blocks = state.blockOutput;
            remainingSeconds = state.time; processing = state.processing; Recipe = state.recipe;
            activeRecipe = state.activeRecipe;
        }

        public void ToggleRecipe()
        {
            // Without a block route, the recipe stays on samples.
            if (blockOutput) Recipe = Recipe == CargoType.MineralSample ?
                CargoType.ConstructionBlock : CargoType.MineralSample;
        }

        public bool TryReceive(CargoType cargo)
        {
            if (cargo != CargoType.Regolith) return false;
            regolith++; return true;
        }

        public bool Fire()
        {
            if (Recipe != CargoType.ConstructionBlock)
                return Dispatch(output, CargoType.MineralSample, ref samples, true);
            return Dispatch(blockOutput, CargoType.ConstructionBlock, ref blocks, true);
        }

        bool Dispatch(BallisticRoute route, CargoType cargo,
            ref int stock, bool singleShot = false)
        {
            // Nothing launches from empty stock, and stock drops only when the route call reports
            // success; manual fire calls route.Fire, while automatic dispatch calls TryLaunch.
            if (stock == 0 || !(singleShot ? route.Fire(cargo, this) :
                route.TryLaunch(cargo, this))) return false;
            stock--; return true;
        }

        public void ReturnCargo(CargoType cargo)
        {
            // Any cargo other than blocks goes back into sample stock.
            if (cargo == CargoType.ConstructionBlock) blocks++; else samples++;
        }

        void Update()
        {
            Dispatch(output, CargoType.MineralSample, ref samples);
            if (blockOutput) Dispatch(blockOutput, CargoType.ConstructionBlock, ref blocks);

            if (!processing)
            {
                bool block = Recipe == CargoType.ConstructionBlock;
                int cost = block ? regolithPerBlock : regolithPerSample;
                // With regolithPerSample at 3 and 2 regolith in stock, the batch waits for one
                // more delivery.
                if (regolith < cost || (block ? blocks : samples) >= StockLimit) return;
                regolith -= cost; activeRecipe = Recipe;
                remainingSeconds = block ? blockSeconds : processingSeconds;
                processing = true;
            }

            // Clamped at zero so a long frame simply finishes the batch; at most one item
            // completes per frame.
            remainingSeconds = Mathf.Max(remainingSeconds - Time.deltaTime, 0f);
            if (remainingSeconds > 0f) return;
            if (activeRecipe == CargoType.ConstructionBlock) blocks++; else samples++;
            processing = false;
        }
    }
}
