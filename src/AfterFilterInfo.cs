/*
 * Defines the protobuf-net contract for a set of post-processing settings. It stores per-effect
 * enable flags, scalar parameters and seven curves, each curve a VectorLineInfo holding a list of
 * VectorLinePointInfo x/y pairs. The class only carries data, and nothing here reads or applies
 * it. Every member is a public field tagged with a ProtoMember number. Those numbers, not the
 * field names, identify each value in stored data, so renumbering or reusing a tag makes existing
 * data load into the wrong field.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace VoxelTerrainCore
{
    /// <summary>
    /// When writing, protobuf-net skips fields left at 0 or false. When reading, a missing tag
    /// keeps the value the constructor gave it, which for these fields is also 0 or false, so such
    /// values still survive a round trip.
    /// </summary>
    [ProtoContract]
    public class AfterFilterInfo
    {
        //FXAA
        [ProtoMember(1)]
        public bool IsAliasingEnable; // 如果为false，默认改参数为ProtoDefault中数据

        //Amdient Occlusion
        [ProtoMember(2)]
        public bool IsAmbientEnable;
        [ProtoMember(3)]
        public float AmbientIntensity;
        [ProtoMember(4)]
        public float AmbientRadius;
        [ProtoMember(5)]
        public int AmbientHits;

        //Screen Space Reflection
        [ProtoMember(6)]
        public bool IsSSREnable;
        [ProtoMember(7)]
        public int ReflectionQual;
        [ProtoMember(8)]
        public float MaxDistance; //最大距离
        [ProtoMember(9)]
        public int IterationCout; //迭代次数 
        [ProtoMember(10)]
        public int StepSize;  //步进大小
        [ProtoMember(11)]
        public float WidthModifier; //宽度
        [ProtoMember(12)]
        public float ReflectionBlur; //模糊
        [ProtoMember(13)]
        public float ReflectionMulti; //反射系数
        [ProtoMember(14)]
        public float FadeDistance; //渐变距离
        [ProtoMember(15)]
        public float FresnelFade; //菲涅尔比例

        /// <summary>
        /// Tags run without gaps from 1 to 58, and FocusDistance and ExposureCompensation sit at 50
        /// and 51 rather than beside these flags. Tag order need not follow field grouping, but a
        /// new field must take 59 or above so that no existing tag is reused.
        /// </summary>
        [ProtoMember(16)]
        public bool IsDepthOfFiledEnable;
        [ProtoMember(17)]
        public bool IsEyeAdaptationEnable;

        //Bloom
        [ProtoMember(18)]
        public bool IsBloomEnable;
        [ProtoMember(19)]
        public float BloomLight;
        [ProtoMember(20)]
        public float BloomThreshold;
        [ProtoMember(21)]
        public float BloomSoftKnee;
        [ProtoMember(22)]
        public float BloomRadius;


        //Color Grading
        [ProtoMember(23)]
        public bool IsColorGradingEnable; 
        [ProtoMember(24)]
        public float BlackIn;
        [ProtoMember(25)]
        public float WhiteIn;
        [ProtoMember(26)]
        public float BlackOut;
        [ProtoMember(27)]
        public float WhiteOut;
        [ProtoMember(28)]
        public float WhiteLevel;
        [ProtoMember(29)]
        public float WhiteClip;
        [ProtoMember(30)]
        public float PostExposure;
        [ProtoMember(31)]
        public float Temperature;
        [ProtoMember(32)]
        public float Saturature;
        [ProtoMember(33)]
        public float Contrast;
        [ProtoMember(34)]
        public float GreenToRed;
        [ProtoMember(35)]
        public float RedToGreen;
        [ProtoMember(36)]
        public float YelToBlue;
        [ProtoMember(37)]
        public float ClipOfColor;
        [ProtoMember(38)]
        public bool IsCharmaticEnable;
        [ProtoMember(39)]
        public float Streng;

        //Grain
        [ProtoMember(40)]
        public bool IsGrainEnable;

        // Vignette
        [ProtoMember(41)]
        public bool IsVignetteEnable;
        [ProtoMember(42)]
        public float VignetteColorR;
        [ProtoMember(43)]
        public float VignetteColorG;
        [ProtoMember(44)]
        public float VignetteColorB;
        [ProtoMember(45)]
        public float VignetteCenterX;
        [ProtoMember(46)]
        public float VignetteCenterY;
        [ProtoMember(47)]
        public float VignetteStrength;
        [ProtoMember(48)]
        public float VignetteSmooth;

        [ProtoMember(49)]
        public bool IsOpenDirty;

        [ProtoMember(50)]
        public float FocusDistance;
        [ProtoMember(51)]
        public float ExposureCompensation;
        /// <summary>
        /// Each curve field starts as an empty VectorLineInfo. protobuf-net runs the constructor
        /// for this class, so a curve missing from stored data still loads as a non-null
        /// VectorLineInfo, though its points list is then null.
        /// </summary>
        [ProtoMember(52)]
        public VectorLineInfo redCurve = new VectorLineInfo();
        [ProtoMember(53)]
        public VectorLineInfo greenCurve = new VectorLineInfo();
        [ProtoMember(54)]
        public VectorLineInfo blueCurve = new VectorLineInfo();
        [ProtoMember(55)]
        public VectorLineInfo depthRedCurve = new VectorLineInfo();
        [ProtoMember(56)]
        public VectorLineInfo depthGreenCurve = new VectorLineInfo();
        [ProtoMember(57)]
        public VectorLineInfo depthBlueCurve = new VectorLineInfo();
        [ProtoMember(58)]
        public VectorLineInfo blendCurve = new VectorLineInfo();
    }
    [ProtoContract]
    public class VectorLineInfo
    {
        /// <summary>
        /// An empty points list writes no elements, so after a round trip points comes back null
        /// rather than empty, and readers must handle null.
        /// </summary>
        [ProtoMember(1)]
        public List<VectorLinePointInfo> points;
    }
    [ProtoContract]
    public class VectorLinePointInfo
    {
        [ProtoMember(1)]
        public float PosX;
        [ProtoMember(2)]
        public float PosY;
    }
}
