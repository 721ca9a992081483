// Stand-in for the HoloToolkit.Unity namespace, which one file imports and nothing uses.
namespace HoloToolkit.Unity
{
	static class NamespaceMarker
	{
	}
}
