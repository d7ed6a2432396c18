/*
 * Records whether a computation dependency comes from a storage tank or a branch.
 */
namespace FendaVia.Influx.HydraulicModelIndicators
{
    internal enum NetworkElementType
    {
        StorageTank,
        Branch
    }
}
