/*
 * Lists three inscatter modes, LINEAR, EXP and EXP2, numbered 0 to 2.
 */
namespace VoxelTerrainCore.Ceto
{
    /// <summary>
    /// Controls the mode used to compute inscatter.
    /// 
    /// 控制用于计算内散射的模式。
    /// </summary>
    public enum INSCATTER_MODE
    {
        LINEAR = 0,
        EXP,
        EXP2,
    }
}
