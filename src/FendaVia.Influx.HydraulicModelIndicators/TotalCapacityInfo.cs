/*
 * Immutable per-area totals for storage tanks, branches and the whole network. The query builder
 * picks the one matching each query type and passes it on as that query's capacity.
 */
namespace FendaVia.Influx.HydraulicModelIndicators;

internal class TotalCapacityInfo
{
    public TotalCapacityInfo(double totalVolumeStorageTanks, double totalVolumeBranches, double totalVolumeNetwork)
    {
        TotalVolumeStorageTanks = totalVolumeStorageTanks;
        TotalVolumeBranches = totalVolumeBranches;
        TotalVolumeNetwork = totalVolumeNetwork;
    }

    public double TotalVolumeStorageTanks { get; }
    public double TotalVolumeBranches { get; }
    public double TotalVolumeNetwork { get; }
}
