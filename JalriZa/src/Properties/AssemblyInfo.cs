using System.Runtime.CompilerServices;

// The rule tests call BackendManager, which is internal.
[assembly: InternalsVisibleTo("JalriZa.Tests")]
