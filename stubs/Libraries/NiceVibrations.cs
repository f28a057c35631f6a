// Stands in for Nice Vibrations (MoreMountains.NiceVibrations): the code imports the namespace but calls nothing in it, so it holds
// only a placeholder type.
namespace MoreMountains.NiceVibrations
{
    internal static class Imported { }
}
