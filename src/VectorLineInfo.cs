/*
 * A curve of the colour filter, saved as its list of points.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace VoxelTerrainCore
{
    [ProtoContract]
    public class VectorLineInfo
    {
        [ProtoMember(1)]
        public List<VectorLinePointInfo> points;
    }
}
