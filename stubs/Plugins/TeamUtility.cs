// Stands in for TeamUtility's InputManager namespace: two files import it and use nothing from it.
namespace TeamUtility.IO
{
}
