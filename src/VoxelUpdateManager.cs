/*
 * Runs queued actions from several ActQueue objects in list order, within a shared budget of 20 ms
 * (20 / 1000 s) per call. Each queue runs at most the actions it held when it was reached, so
 * actions added meanwhile wait for a later call. A LimitTime queue also stops after its own
 * handleTime. Once the shared budget is spent, the remaining queues wait for the next call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class VoxelUpdateManager
    {
        private float _AllQueueProcessTime = 20.00f / 1000.0f;
        public void Process(List<ActQueue> allQueue)
        {
            if (allQueue.Count == 0)
            {
                return;
            }
            float startTime = Time.realtimeSinceStartup;
            bool isAllOk = false;
            //*********************顺序执行
            int nCount = allQueue.Count;
            for (int i = 0; i < nCount; ++i)
            {
                if (allQueue[i] != null)
                {
                    var queueStartTime = Time.realtimeSinceStartup;
                    int curHandleAct = allQueue[i].queue.Count;
                    while (curHandleAct > 0)
                    {
                        allQueue[i].queue.Dequeue()();//拿出来执行
                        --curHandleAct;
                        // Time is checked only after an action, so every queue that is reached
                        // runs at least one action.
                        if (allQueue[i].actType == ActQueue.ActType.LimitTime &&
                            ChenkTimeOut(allQueue[i].handleTime, queueStartTime))
                        {
                            //超时退出
                            break;
                        }
                        //多队列

                        if (ChenkTimeOut(_AllQueueProcessTime, startTime))
                        {
                            isAllOk = true;
                            //超时退出
                            break;
                        }

                    }//end of while(curHandleAct>0)
                    //处理完当前队列，判断多队列处理时间是否超时；
                    if (!isAllOk && ChenkTimeOut(_AllQueueProcessTime, startTime))
                    {
                        isAllOk = true;
                    }

                    //超时退出
                    if (isAllOk)
                    {
                        break;
                    }
                }
            }//end of foreach
        }
        /// <summary>
        /// Returns true once executeTime seconds or more have passed since curTime. For example, a
        /// budget of 0.02 with a start of 10.000 and a current time of 10.021 gives -0.001, which
        /// counts as a timeout.
        /// </summary>
        private bool ChenkTimeOut(float executeTime, float curTime)
        {
            if ((executeTime - (Time.realtimeSinceStartup - curTime)) <= 0)
            {
                return true;
            }
            return false;
        }
    }
}
