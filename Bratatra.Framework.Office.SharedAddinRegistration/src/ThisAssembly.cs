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
	/// Private constructor keeps this holder of compile-time constants from being instantiated;
	/// const values are copied into callers at build time.
	/// </summary>
	private ThisAssembly()
	{
	}
}
