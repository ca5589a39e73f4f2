/*
 * A minimal object pool. SimpleObject is the base of pooled objects: Free resets one before it goes
 * back. SimpleObecjtPool hands out a free object or a new one, and keeps at most maxFreeCount
 * freed objects; more are left to the garbage collector.
 */
using System.Collections.Generic;

namespace VoxelTerrainCore
{
    public abstract class SimpleObject
    {
        /// <summary>
        /// Returns the object to its initial state; called by the pool when it is freed.
        /// </summary>
        public abstract void Free();
    }

    public class SimpleObecjtPool<T> where T : SimpleObject, new()
    {
        private readonly Stack<T> _freeObjects = new Stack<T>();
        private readonly int _maxFreeCount;

        public SimpleObecjtPool(int maxFreeCount)
        {
            _maxFreeCount = maxFreeCount;
        }

        public T Get()
        {
            return _freeObjects.Count > 0 ? _freeObjects.Pop() : new T();
        }

        public void Free(T obj)
        {
            if (obj == null)
            {
                return;
            }
            obj.Free();
            if (_freeObjects.Count < _maxFreeCount)
            {
                _freeObjects.Push(obj);
            }
        }

        public int FreeObjectCount()
        {
            return _freeObjects.Count;
        }
    }
}
