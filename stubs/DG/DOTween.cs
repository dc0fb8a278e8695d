// Stand-in for DOTween: the scripts only import DG.Tweening, so it holds one empty type for that
// namespace to exist.
namespace DG.Tweening
{
    public static class DOTween
    {
    }
}
