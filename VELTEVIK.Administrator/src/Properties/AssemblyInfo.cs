using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("VELTEVIK.Administrator.Tests")]
