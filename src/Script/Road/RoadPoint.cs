using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
namespace VoxelTerrainCore.Script.Road
{
    public class RoadPoint
    {
        public RoadPoint( RoadPoint points)
        {
            point = points.point;
            _iMatIdex = points._iMatIdex;
            // New list, same RoadPoint objects: the copy and the source share every linked point,
            // and a null linkPoints on the source throws here.
            linkPoints = new List<RoadPoint>(points.linkPoints);//浅拷贝   
           
           
        }
        /// <summary>
        /// XmlSerializer needs this parameterless constructor in DeepCopy; linkPoints stays null
        /// until set.
        /// </summary>
        public RoadPoint()
        {
               
        } 
        public List<RoadPoint> linkPoints;
        public int _iMatIdex;
        public Vector3 point;

        /// <summary>
        /// Round-trips the point through XML of its public fields, so each linked point,
        /// recursively, comes back as a new object, unlike the copy constructor.
        /// </summary>
        public static RoadPoint DeepCopy(RoadPoint obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer xml = new XmlSerializer(typeof(RoadPoint));
                xml.Serialize(ms, obj);
                // Rewinds past the bytes just written so Deserialize reads from the start.
                ms.Seek(0, SeekOrigin.Begin);
                RoadPoint retval  = (RoadPoint)xml.Deserialize(ms);
                ms.Close();
                return retval;
            }
        }
    }


    //每次添加新顶点(第n个点)需要传回给主程序的信息，因为主程序需要判断该点左下角，右上角区域采样的点是否在陡坡之上       
    public struct ToAddPointInfo
    {
        public ToAddPointInfo( ToAddPointInfo T)
        {
            IdRoad = T.IdRoad;
            startpos = T.startpos;
            endpos = T.endpos;
            ToAddPos = T.ToAddPos;
        }
        public int IdRoad ;
        public Vector3 startpos;
        public Vector3 endpos;
        public Vector3 ToAddPos;// 第n个点
       
         
        /// <summary>
        /// Matches on road id and segment ends only; ToAddPos is ignored, and Unity's Vector3 ==
        /// tolerates tiny float differences.
        /// </summary>
        public bool equals( ToAddPointInfo T)
        {
            bool R = false;
            if (T.IdRoad == IdRoad && T.startpos == startpos && T.endpos ==endpos)
            {
                R = true;
            } 
            return R;

        }
       
         
    }
    class CheckedRoadNode
    {
        public Vector3 start ;
        public Vector3 end ;
    }
}
