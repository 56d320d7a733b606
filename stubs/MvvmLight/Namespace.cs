// Stand-in for MVVM Light (GalaSoft.MvvmLight, not served by any registry): ViewModelLocator.cs names the
// namespace GalaSoft.MvvmLight in a using but uses none of its types; a namespace exists only through a
// type, so this empty marker is all it holds.
namespace GalaSoft.MvvmLight
{
    internal static class NamespaceMarker
    {
    }
}
