/*
 * Tags a delivery as coming from the first or second production circuit.
 */
namespace AlneLin.Prototype
{
    public enum ProductionCircuit { First, Second }
}
