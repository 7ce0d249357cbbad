/*
 * Contracts for saving and restoring a building's production state and for firing its ready cargo
 * by hand, with the serializable struct that carries the saved values.
 */
using System;

namespace AlneLin.Prototype
{
    public interface IProductionSave
    {
        ProductionSave CaptureProduction();
        void RestoreProduction(ProductionSave state);
    }

    public interface IManualProduction
    {
        int ReadyCargo { get; }
        bool Fire();
    }

    [Serializable] public struct ProductionSave
    {
        public int stock;
        public float time;
        public int sampleOutput, blockOutput, readyOutput;
        public bool processing;
        public CargoType recipe, activeRecipe;
    }
}
