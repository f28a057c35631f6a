// Stands in for Soomla (Soomla.Profile): the code imports the namespace but calls nothing in it, so it holds
// only a placeholder type.
namespace Soomla.Profile
{
    internal static class Imported { }
}
