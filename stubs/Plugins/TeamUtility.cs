// Stands in for TeamUtility's InputManager namespace: two files import it and use nothing from it. A namespace
// is seen from another assembly only through a type in it, hence the internal marker.
namespace TeamUtility.IO
{
    internal static class NamespaceMarker
    {
    }
}
