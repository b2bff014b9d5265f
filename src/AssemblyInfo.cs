#region Using declarations
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Resources;
#endregion

[assembly: AssemblyTitle("IMBO")]
[assembly: AssemblyDescription("IMBO")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Bentley Systems, Inc.")]
[assembly: AssemblyProduct("IMBO")]
[assembly: AssemblyCopyright("Copyright © Bentley Systems, Inc. 2017")]
[assembly: AssemblyDefaultAlias("IMBO.dll")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyVersion("1.0.0.0")]
