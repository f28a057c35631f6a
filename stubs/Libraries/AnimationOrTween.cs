// Stands in for NGUI's AnimationOrTween: the code imports the namespace but calls nothing in it, so it holds
// only a placeholder type.
namespace AnimationOrTween
{
    internal static class Imported { }
}
