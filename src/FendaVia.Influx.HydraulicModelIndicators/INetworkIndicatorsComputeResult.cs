using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.HydraulicModelIndicators
{
	/// <summary>
	/// Result of the network indicator computation on an area
	/// </summary>
	public interface INetworkIndicatorsComputeResult
	{
		/// <summary>
		/// The area associated to the indicators
		/// </summary>
		IArea Area { get; }

		/// <summary>
		/// The volume type to select in entities
		/// </summary>
		VolumeTimeSerieDataType VolumeTimeSerieDataType { get; }

		/// <summary>
		/// The compute query type of the result
		/// </summary>
		ComputeQueryType ComputeQueryType { get; }
	}
}
