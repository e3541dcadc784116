/*
 * Pairs an instance with an int count; as a struct, each copy keeps its own Count.
 */
namespace GarteRio
{
    public struct RefCount<T>
    {
        public T Instance;
        public int Count;
    }
}
