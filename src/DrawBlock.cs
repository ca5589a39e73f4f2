/*
 * Editor gizmo helper that, while its object is selected, draws a small sphere at every block of
 * each chunk listed in m_chunkPos: blue where the block's iso value is positive, red otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// Monobehaviour for draw a gizmo sphere on each point in test model
    /// </summary>
    public class DrawBlock : MonoBehaviour
    {
        [HideInInspector]
        public HashSet<Vector3i> m_chunkPos = new HashSet<Vector3i>();

        /// <summary>
        /// Unity calls this only in the editor while the object is selected, so nothing is drawn at
        /// any other time.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            foreach (var pos in this.m_chunkPos)
            {
                Gizmos.color = Color.blue;
                Chunk chunk = TerrainMap.GetInstance<VoxelTerrain>().voxelMap.GetChunk(pos);
                // Block indices run from 0 to BlockNumPerAxisInAChunk - 1 on each axis. A chunk
                // with 16 blocks per axis therefore draws 4096 spheres, each of radius 0.1.
                for (int m = 0;m < VoxelMap.BlockNumPerAxisInAChunk;m++)
                {
                    for(int n = 0; n < VoxelMap.BlockNumPerAxisInAChunk; n++)
                    {
                        for (int k = 0; k < VoxelMap.BlockNumPerAxisInAChunk;k++)
                        {
                            Vector3i blockPos = new Vector3i(m, n, k);
                            Vector3 worldPos = chunk.ChunkWorldPosition + VoxelMap.BlockPosToWorldPos(blockPos);
                            // The threshold is strict, so an iso value of exactly 0 counts as
                            // empty and is drawn red.
                            if(Data.GetInstance().GetBlockIsoValue(chunk.ChunkPosition, blockPos) > 0f)
                            {
                                Gizmos.color = Color.blue;
                            }
                            else
                            {
                                Gizmos.color = Color.red;
                            }                          
                            Gizmos.DrawSphere(worldPos, 0.1f);
                        }
                    }          
                }              
            }
        }
    }
}
