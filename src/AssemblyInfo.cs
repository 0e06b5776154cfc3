using System.Reflection;
using System.Runtime.CompilerServices;

// Information about this assembly is defined by the following attributes. 
// Change them to the values specific to your project.

[assembly: AssemblyTitle("Disconnected MAR")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Peldevia")]
[assembly: AssemblyProduct("")]
[assembly: AssemblyCopyright("Peldevia 2009")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]		

// The assembly version has the format "{Major}.{Minor}.{Build}.{Revision}".
// The form "{Major}.{Minor}.*" will automatically update the build and revision,
// and "{Major}.{Minor}.{Build}.*" will update just the revision.

[assembly: AssemblyVersion("1.0.5736.18916")]
[assembly: AssemblyFileVersion("1.0.0.0")]
