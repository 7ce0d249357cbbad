/*
 * Holds the count of construction blocks. Spending and adding change it and raise Changed, while
 * Restore sets the count and the ProducedBlock flag without raising it. It accepts only
 * ConstructionBlock cargo, which also sets ProducedBlock.
 */
using System;
using UnityEngine;

namespace AlneLin.Prototype
{
    public sealed class BlockStorage : MonoBehaviour, ICargoReceiver
    {
        [SerializeField, Min(0)] private int blocks = 9;
        public int Blocks => blocks;
        public bool ProducedBlock { get; private set; }
        public event Action Changed;

        public void Restore(int amount, bool producedBlock)
        {
            blocks = amount;
            ProducedBlock = producedBlock;
        }

        public bool TrySpend(int amount)
        {
            // Zero, negative or unaffordable amounts fail and leave the count unchanged.
            if (amount <= 0 || blocks < amount) return false;
            blocks -= amount;
            Changed?.Invoke();
            return true;
        }

        public bool TryReceive(CargoType cargo)
        {
            if (cargo != CargoType.ConstructionBlock) return false;
            ProducedBlock = true;
            AddBlocks(1);
            return true;
        }

        public void AddBlocks(int amount)
        {
            blocks += amount;
            Changed?.Invoke();
        }
    }
}
