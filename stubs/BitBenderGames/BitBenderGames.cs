// Stand-in for the BitBenderGames mobile touch camera package. The prologue imports its
// namespace but uses none of its types; the one internal type here only makes the namespace
// exist for that import.
namespace BitBenderGames
{
	internal static class PackageNamespace
	{
	}
}
