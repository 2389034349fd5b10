using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("LPR.Tests")]
