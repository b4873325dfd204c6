/*
 * Battle view contract; the state classes call Show(false) on it to hide it.
 */
namespace NorsaVio.Battle
{
    public interface IBattleVisualizer
    {
         void Show(bool state);  
    }
}
