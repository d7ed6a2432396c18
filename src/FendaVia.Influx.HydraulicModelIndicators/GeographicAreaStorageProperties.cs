/*
 * Holds an area's storage configuration (the model, the mnemonics of its branches and a total
 * capacity) as a data-contract attached property, and checks it in two validation passes. The
 * contextual pass requires a model reference only once branches are listed. The
 * configuration-version pass reports listed mnemonics with no matching branch and rejects a branch
 * set whose summed maximum storage volume is zero. GeographicAreaIndicators reads
 * BranchesMnemonics to select the branches whose volumes it aggregates.
 */
namespace FendaVia.Influx.HydraulicModelIndicators
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Influx.Model.Hydraulic;

    /// <summary>
    /// Influx storage data for geographic area.
    /// </summary>
    [DataContract(Name = "GeographicAreaStorageProperties", Namespace = "http://schemas.vendor.example/influx/hydraulicindicators/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicIndicatorsResources), nameof(HydraulicIndicatorsResources.GeographicAreaStorageProperties))]
    public class GeographicAreaStorageProperties : AttachedProperty<IArea>,
        IContextualValidatableObject, IConfigurationVersionValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeographicAreaStorageProperties"/> class.
        /// </summary>
        public GeographicAreaStorageProperties()
        {
            // Starting with an empty list and an empty reference keeps the Any() checks in both
            // Validate methods and the Model accessors from meeting null on a newly constructed
            // instance.
            this.BranchesMnemonics = new List<string>();
            this.ModelReference = new EntityReference<HydraulicModel>();
        }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        public HydraulicModel Model
        {
            // Model has no DataMember of its own; its value is persisted through the private
            // ModelReference, which is serialized under the name Model.
            get => this.ModelReference.Instance;
            set => this.ModelReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets the branches mnemonics.
        /// </summary>
        /// <value>
        /// The branches mnemonics.
        /// </value>
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicIndicatorsResources), nameof(HydraulicIndicatorsResources.GeographicAreaStorageBranches))]
        [DataMember]
        public List<string> BranchesMnemonics { get; set; }

        /// <summary>
        /// Gets or sets the total capacity to use in indicators computation.
        /// </summary>
        /// <value>
        /// The total capacity.
        /// </value>
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicIndicatorsResources), nameof(HydraulicIndicatorsResources.GeographicAreaStorageTotalCapacity))]
        [DataMember]
        [Required]
        [PositiveValue]
        public double TotalCapacity { get; set; }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        [DataMember(Name = "Model")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicIndicatorsResources), nameof(HydraulicIndicatorsResources.GeographicAreaStorageModel))]
        private EntityReference<HydraulicModel> ModelReference { get; set; }

        /// <inheritdoc />
        public void Validate(IObjectValidationContext context)
        {
            // An area without branches needs no model, so no reference check is made.
            if (this.BranchesMnemonics.Any())
            {
                var errors = InfluxConfigurationHelper.CheckEntityReferenceIsNotNull(this, this.ModelReference);
                if (errors.Any())
                {
                    foreach (var error in errors)
                    {
                        context.AddError(error);
                    }
                }
            }
        }

        /// <inheritdoc />
        public void Validate(IConfigurationVersionObjectValidationContext context)
        {
            var branches = context.EntityStore.GetAll<ModelBranch>();
            var mnemonicsList = new List<string>();
            foreach (var mnemonic in this.BranchesMnemonics)
            {
                // SingleOrDefault throws if two branches share a mnemonic, so duplicate branch
                // mnemonics in the store stop validation rather than producing an error entry.
                var branch = branches.SingleOrDefault(branch => branch.Mnemonic == mnemonic);

                if (branch == null)
                {
                    mnemonicsList.Add(mnemonic);
                }
            }

            // All missing mnemonics go into a single error; for example, missing A and C give the
            // resource message followed by ": A, C".
            if (mnemonicsList.Any())
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Context,
                    HydraulicIndicatorsResources.BrancheMnemonicDoesntExistError + ": " +
                    string.Join(", ", mnemonicsList)));
            }

            // Runs even after missing mnemonics are reported, so if none of the listed mnemonics
            // exist, the capacity error is added as well.
            this.ValidateTotalCapacity(context);
        }

        private void ValidateTotalCapacity(IConfigurationVersionObjectValidationContext context)
        {
            if (this.BranchesMnemonics.Any())
            {
                var branches = context.EntityStore.GetAll<ModelBranch>()
                    .Where(branch => this.BranchesMnemonics.Contains(branch.Mnemonic));
                // The check sums MaximumStorageVolume over the listed branches that exist;
                // TotalCapacity itself is constrained only by its Required and PositiveValue
                // attributes.
                if (branches.Sum(x => x.MaximumStorageVolume) == 0)
                {
                    context.AddError(HydraulicIndicatorsResources.TotalCapacityCantBeZero);
                }
            }
        }
    }
}
