namespace FendaVia.Influx.HydraulicModelIndicators
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class HydraulicIndicatorsResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal HydraulicIndicatorsResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.HydraulicModelIndicators.HydraulicIndicatorsResources"
                                                    , typeof(HydraulicIndicatorsResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string BrancheMnemonicDoesntExistError {
            get {
                return ResourceManager.GetString("BrancheMnemonicDoesntExistError", resourceCulture);
            }
        }
        
        internal static string ForecastHorizon {
            get {
                return ResourceManager.GetString("ForecastHorizon", resourceCulture);
            }
        }
        
        internal static string GeographicAreaStorageBranches {
            get {
                return ResourceManager.GetString("GeographicAreaStorageBranches", resourceCulture);
            }
        }
        
        internal static string GeographicAreaStorageModel {
            get {
                return ResourceManager.GetString("GeographicAreaStorageModel", resourceCulture);
            }
        }
        
        internal static string GeographicAreaStorageProperties {
            get {
                return ResourceManager.GetString("GeographicAreaStorageProperties", resourceCulture);
            }
        }
        
        internal static string GeographicAreaStorageTotalCapacity {
            get {
                return ResourceManager.GetString("GeographicAreaStorageTotalCapacity", resourceCulture);
            }
        }
        
        internal static string HydraulicModelIndicatorsVirtualSettings {
            get {
                return ResourceManager.GetString("HydraulicModelIndicatorsVirtualSettings", resourceCulture);
            }
        }
        
        internal static string HydraulicModelIsntConfiguredError {
            get {
                return ResourceManager.GetString("HydraulicModelIsntConfiguredError", resourceCulture);
            }
        }
        
        internal static string InfluxScheduler {
            get {
                return ResourceManager.GetString("InfluxScheduler", resourceCulture);
            }
        }
        
        internal static string InstantBranchFillingPercentage {
            get {
                return ResourceManager.GetString("InstantBranchFillingPercentage", resourceCulture);
            }
        }
        
        internal static string InstantBranchStoredVolume {
            get {
                return ResourceManager.GetString("InstantBranchStoredVolume", resourceCulture);
            }
        }
        
        internal static string InstantMaximumInlineStoredVolume {
            get {
                return ResourceManager.GetString("InstantMaximumInlineStoredVolume", resourceCulture);
            }
        }
        
        internal static string InstantMaximumNetworkFillingPercentage {
            get {
                return ResourceManager.GetString("InstantMaximumNetworkFillingPercentage", resourceCulture);
            }
        }
        
        internal static string InstantMaximumNetworkStoredVolume {
            get {
                return ResourceManager.GetString("InstantMaximumNetworkStoredVolume", resourceCulture);
            }
        }
        
        internal static string InstantNetworkStoredVolumeVariation {
            get {
                return ResourceManager.GetString("InstantNetworkStoredVolumeVariation", resourceCulture);
            }
        }
        
        internal static string InstantStorageTankFillingPercentage {
            get {
                return ResourceManager.GetString("InstantStorageTankFillingPercentage", resourceCulture);
            }
        }
        
        internal static string InstantStorageTankStoredVolume {
            get {
                return ResourceManager.GetString("InstantStorageTankStoredVolume", resourceCulture);
            }
        }
        
        internal static string LabelNetworkIndicatorsModel {
            get {
                return ResourceManager.GetString("LabelNetworkIndicatorsModel", resourceCulture);
            }
        }
        
        internal static string MaximumInlineStoredVolume {
            get {
                return ResourceManager.GetString("MaximumInlineStoredVolume", resourceCulture);
            }
        }
        
        internal static string NetworkIndicatorsModel {
            get {
                return ResourceManager.GetString("NetworkIndicatorsModel", resourceCulture);
            }
        }
        
        internal static string NetworkIndicatorsTaskSetting {
            get {
                return ResourceManager.GetString("NetworkIndicatorsTaskSetting", resourceCulture);
            }
        }
        
        internal static string Scheduler {
            get {
                return ResourceManager.GetString("Scheduler", resourceCulture);
            }
        }
        
        internal static string StorageTankVirtualSettings {
            get {
                return ResourceManager.GetString("StorageTankVirtualSettings", resourceCulture);
            }
        }
        
        internal static string TotalCapacityCantBeZero {
            get {
                return ResourceManager.GetString("TotalCapacityCantBeZero", resourceCulture);
            }
        }
        
        internal static string UseVirtualStorageTankForHydraulicModelIndicators {
            get {
                return ResourceManager.GetString("UseVirtualStorageTankForHydraulicModelIndicators", resourceCulture);
            }
        }
    }
}
