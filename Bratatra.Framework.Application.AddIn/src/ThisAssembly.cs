/// <summary>
/// Holds assembly metadata as compile-time string constants that code can read without reflection,
/// and its private constructor keeps the class from being instantiated.
/// </summary>
internal sealed class ThisAssembly {
    internal const string AssemblyCompany = "Bratatra";
    internal const string AssemblyProduct = "directQuarantine";
    internal const string AssemblyCopyright = "Copyright © 2020. All rights reserved.";
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyVersion = "3.0.314.24025";
    internal const string AssemblyFileVersion = "3.0.314.24025";
    internal const string AssemblyInformationalVersion = "3.0.314.24025";
    private ThisAssembly() {
    }
}
