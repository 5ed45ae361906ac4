internal sealed class ThisAssembly
{
    internal const string AssemblyCompany = "Bratatra";
    internal const string AssemblyProduct = "directQuarantine";
    internal const string AssemblyCopyright = "Copyright © 2020. All rights reserved.";
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyVersion = "3.0.314.24025";
    internal const string AssemblyFileVersion = "3.0.314.24025";
    internal const string AssemblyInformationalVersion = "3.0.314.24025";
    
    /// <summary>
    /// The private constructor stops instances from being created, so the constants are read
    /// through the type name alone.
    /// </summary>
    private ThisAssembly()
    {
    }
}
