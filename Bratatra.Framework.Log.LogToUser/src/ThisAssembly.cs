
/// <summary>
/// Generates a class called ThisAssembly with constants that correspond to information in AssemblyInfo.
/// </summary>
internal sealed class ThisAssembly
{
    /// <summary>
    /// See <see cref="System.Reflection.AssemblyCompanyAttribute" />.
    /// </summary>
    internal const string AssemblyCompany = "Bratatra";

    /// <summary>
    /// See <see cref="System.Reflection.AssemblyProductAttribute" />.
    /// </summary>
    internal const string AssemblyProduct = "directQuarantine";

    /// <summary>
    /// See <see cref="System.Reflection.AssemblyCopyrightAttribute" />.
    /// </summary>
    internal const string AssemblyCopyright = "Copyright © 2020. All rights reserved.";

    /// <summary>
    /// See <see cref="System.Reflection.AssemblyConfigurationAttribute" />.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// See <see cref="System.Reflection.AssemblyVersionAttribute" />.
    /// </summary>
    internal const string AssemblyVersion = "3.0.314.24025";

    /// <summary>
    /// See <see cref="System.Reflection.AssemblyFileVersionAttribute" />.
    /// </summary>
    internal const string AssemblyFileVersion = "3.0.314.24025";

    /// <summary>
    /// See <see cref="System.Reflection.AssemblyInformationalVersionAttribute" />.
    /// </summary>
    internal const string AssemblyInformationalVersion = "3.0.314.24025";

    private ThisAssembly()
    {
    }
}
