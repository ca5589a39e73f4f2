/*
 * Holds a queue of actions with a type flag and a float time as plain public fields, with no
 * behaviour of its own.
 */
using System;
using System.Collections.Generic;

namespace VoxelTerrainCore
{
    public class ActQueue
    {
        public enum ActType
        {
            LimitTime, NoLimitTime,
        }
        public ActType actType;

        //操作队列
        public Queue<Action> queue;

        //执行队列时间
        public float handleTime;
    }
}
