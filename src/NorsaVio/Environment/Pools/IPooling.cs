/*
 * Contract for pooled objects that can reset their own state.
 */
namespace NorsaVio.Environment.Pools
{
    public interface IPooling
    {
        void ResetState();
    }
}
