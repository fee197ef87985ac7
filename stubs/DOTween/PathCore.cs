// Stand-in for DOTween (DG.Tweening): the path namespace the game imports but uses nothing from.
namespace DG.Tweening.Plugins.Core.PathCore
{
}
