namespace FendaVia.Influx.HydraulicModelIndicators
{
	/// <summary>
	/// Type of query
	/// </summary>
	public enum ComputeQueryType
	{
		/// <summary>
		/// Query for a <see cref="Influx.Entities.StorageTank"/>
		/// </summary>
		StorageTank,
        
		/// <summary>
		/// Query for a <see cref="Model.Hydraulic.ModelBranch"/>
		/// </summary>
		Branch,
        
		/// <summary>
		/// Query for a <see cref="Influx.Entities.CollectionSystemBase"/>
		/// </summary>
		Network
	}
}
