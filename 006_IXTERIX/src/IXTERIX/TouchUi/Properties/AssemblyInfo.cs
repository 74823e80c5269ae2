using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("多言語放送サービスソフトウェア")]
[assembly: AssemblyProduct("AIM.TouchUi")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("TouchUi.Tests")]
