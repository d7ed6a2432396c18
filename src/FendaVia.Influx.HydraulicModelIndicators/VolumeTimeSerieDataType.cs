namespace FendaVia.Influx.HydraulicModelIndicators
{
	/// <summary>
	/// Represent different types of volume time series in entities
	/// </summary>
	public enum VolumeTimeSerieDataType
	{
		/// <summary>
		/// Observed volume from entities
		/// </summary>
		Observed,
		/// <summary>
		/// Forecasted model volume from entities
		/// </summary>
		Forecast
	}
}
