// Stand-in for Svelto.Tasks: its Enumerators namespace, which Combat2 imports but uses nothing
// from; the one internal type here only makes the namespace exist for that import.
namespace Svelto.Tasks.Enumerators
{
	internal static class PackageNamespace
	{
	}
}
