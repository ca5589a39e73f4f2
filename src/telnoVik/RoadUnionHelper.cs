/*
 * Chooses the union implementation for a node from its Union type, with one class per type, and
 * offers a shared angle wrap matching the one in RoadUnionCross.
 */
namespace telnoVik
{
    using UnityEngine;

    public class RoadUnionHelper
    {

        public static IRoadUnion Creator(RoadNetworkNode roadNetWorkNode)
        {
            IRoadUnion result = null;

            // Any Union value without a case leaves result null, so callers must handle a null
            // union.
            switch (roadNetWorkNode.Details.Union)
            {
                case RoadNetworkNode.UNION_TYPE.CORNER:
                    result = new RoadUnionCorner(roadNetWorkNode);
                    break;
                case RoadNetworkNode.UNION_TYPE.END:
                    result = new RoadUnionEnd(roadNetWorkNode);
                    break;
                case RoadNetworkNode.UNION_TYPE.JUNCTION:
                    result = new RoadUnionJunction(roadNetWorkNode);
                    break;
                case RoadNetworkNode.UNION_TYPE.CROSSROADS:
                    result = new RoadUnionCross(roadNetWorkNode);
                    break;
            }

            return result;
        }

        public static float AngleClamp(float an)
        {
            // Lifts negatives by up to two turns of 2π, e.g. -1 becomes 5.283; larger angles pass
            // through.
            if (an < 0)
                an += (Mathf.PI * 2.0f);
            if (an < 0)
                an += (Mathf.PI * 2.0f);
            return an;
        }
    }
}
