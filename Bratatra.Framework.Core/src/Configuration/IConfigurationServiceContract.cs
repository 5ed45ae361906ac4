namespace Bratatra.Framework.Core.Configuration
{
    /// <summary>
    /// Interface which must be inherited by all configuration service contract objects in predefined contract sets.
    /// </summary>
    [System.ServiceModel.ServiceContract]
    public interface IConfigurationServiceContract
    {
        /// <summary>
        /// Gets the descriptors of all available setting values.
        /// </summary>
        /// <returns> Description of every available configuration.</returns>
        [System.ServiceModel.OperationContract]
        SettingDescriptor[] GetAllSettingDescriptors();

        /// <summary>
        /// Returns the value of the setting encapsulated by the profided setting path.
        /// </summary>
        /// <param name="pSettingPath">The path of the setting whose value to retrieve.</param>
        /// <returns>The value of the encapsulated setting.</returns>
        [System.ServiceModel.OperationContract]
        object GetSettingValue(string pSettingPath);

        /// <summary>
        /// Sets the provided value to the setting encapsulated by the supplied setting path.
        /// </summary>
        /// <param name="pSettingPath">The path of the setting whose value to modify.</param>
        /// <param name="pValue">The value to assign to the encapsulated setting.</param>
        /// <param name="pStoreValue">If true, the provided setting value will be stored in the configuration file.</param>
        [System.ServiceModel.OperationContract]
        void SetSettingValue(string pSettingPath, object pValue, bool pStoreValue);
    }
}
