/*
 * Route statuses, plus a buffer interface that puts cargo handed back by a route into a building's
 * stock.
 */
namespace AlneLin.Prototype
{
    public enum RouteState
    {
        NoTarget,
        Unreachable,
        Blocked,
        OffTarget,
        Ready
    }

    public interface ICargoReturnBuffer
    {
        void ReturnCargo(CargoType cargo);
    }
}
