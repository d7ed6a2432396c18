namespace FendaVia.Influx.HydraulicModelIndicators;

internal class TotalCapacityInfo
{
    public TotalCapacityInfo(double totalVolumeStorageTanks, double totalVolumebranches, double totalVolumeNetwork)
    {
        TotalVolumeStorageTanks = totalVolumeStorageTanks;
        TotalVolumeBranches = totalVolumebranches;
        TotalVolumeNetwork = totalVolumeNetwork;
    }

    public double TotalVolumeStorageTanks { get; }
    public double TotalVolumeBranches { get; }
    public double TotalVolumeNetwork { get; }
}
