/*
 * Pooled objects implement IsWaiting to report whether they are waiting.
 */
namespace GarteRio
{
    public interface IPoolable
    {
        bool IsWaiting();
    }
}
