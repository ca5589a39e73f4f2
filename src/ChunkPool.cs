/*
 * Hands out and takes back Chunk objects through a single shared ObjectPool. ChunkObject wraps one
 * Chunk for that pool: Create builds it, GetInnerObject exposes it and IsValidate reports whether
 * it is usable. getInstance lazily builds the shared instance. Callers then pair GetChunk with
 * FreeChunk, while the two count methods report idle and in-use totals.
 */
using System;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 块对象池.
    /// </summary>
    class ChunkPool
    {
        /// <summary>
        /// Chunk对象池.
        /// </summary>
        private class ChunkObject : IDynamicObject
        {
            /// <summary>
            /// 对象池中的块对象.
            /// </summary>
            private Chunk _chunk;

            /// <summary>
            /// 构造函数
            /// </summary>
            public ChunkObject()
            {
                // Stays null until Create runs, so IsValidate reports false for a wrapper that was
                // never created.
                _chunk = null;
            }

            #region IDynamicObject Members

            /// <summary>
            /// 创建地形块
            /// </summary>
            /// <param name="param"></param>
            public void Create(object param)
            {
                // The param argument is ignored. Every call builds a new Chunk and drops any
                // previous one.
                _chunk = new Chunk();
            }

            /// <summary>
            /// 获取地形块
            /// </summary>
            /// <returns></returns>
            public object GetInnerObject()
            {
                return _chunk;
            }

            /// <summary>
            /// 地形块是否可用
            /// </summary>
            /// <returns></returns>
            public bool IsValidate()
            {
                // Valid only when a chunk exists and its hash code is positive; a zero or negative
                // hash code marks the wrapper invalid.
                return (null != _chunk) ? (_chunk.GetHashCode() > 0) : false;
            }

            /// <summary>
            /// 释放
            /// </summary>
            public void Release()
            {
                
            }

            #endregion
        }

        #region 接口函数

        /// <summary>
        /// 获取实例.
        /// </summary>
        /// <returns></returns>
        public static ChunkPool getInstance()
        {
            if (null == _instance)
            {
                // Built on the first call with 512 initial objects and a capacity of 65535; later
                // calls return this same instance.
                _instance = new ChunkPool(new object(), 512, 65535);
            }
            return _instance;
        }

        /// <summary>
        /// 构造函数.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="initcount"></param>
        /// <param name="capacity"></param>
        public ChunkPool(object param, int initcount, int capacity)
        {
            // An initial count of 0 is accepted, but capacity must be at least 1, and initcount is
            // not checked against capacity.
            if ((initcount < 0) || (capacity < 1))
            {
                throw new Exception("Invalid parameter!");
            }
            // The pool is given the wrapper type ChunkObject and receives param, initcount and
            // capacity unchanged.
            _Chunks = new ObjectPool(typeof(ChunkObject), param, initcount, capacity);
        }

        /// <summary>
        /// 获取一个地形块
        /// </summary>
        /// <returns>
        /// 地形块实例.
        /// </returns>
        public Chunk GetChunk()
        {
            // The cast means GetOne must return the wrapped Chunk rather than the ChunkObject; any
            // other object throws InvalidCastException.
            return (Chunk)_Chunks.GetOne();
        }

        /// <summary>
        /// 获取空闲的块对象数量.
        /// </summary>
        /// <returns>
        /// 空闲的块对象数量.
        /// </returns>
        public int GetChunkFreeCount()
        {
            return _Chunks.FreeCount;
        }

        /// <summary>
        /// 获取活动的块对象数量.
        /// </summary>
        /// <returns>
        /// 活动的块对象数量.
        /// </returns>
        public int GetChunkActiveCount()
        {
            return _Chunks.ActiveCount;
        }

        /// <summary>
        /// 释放块对象.
        /// </summary>
        /// <param name="trunk">
        /// 块对象.
        /// </param>
        public void FreeChunk(Chunk trunk)
        {
            // Expects the Chunk returned by GetChunk, not its wrapper.
            _Chunks.FreeObject(trunk);
        }

        #endregion

        #region 成员变量

        // 单例实例
        private static ChunkPool _instance = null;

        // 块对象池
        private ObjectPool _Chunks = null;

        #endregion
    }
}
