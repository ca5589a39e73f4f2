/*
 * Holds a fixed table of random floats built from the seed. CoordinateRandom jumps to a slot
 * chosen by hashing x and z. NextCoordinateRandom, and Random through it, step on from the slot
 * last used and wrap at the end, so both kinds of call share one position.
 */
namespace VoxelTerrainCore
{
    /// <summary>
    /// 按种子生成的随机数（梯田、Voronoi 使用）
    /// 构造时用种子生成 length 个 0..1 的随机数表，不影响 UnityEngine.Random 的全局状态；
    /// 同一种子总是得到同一序列。
    /// </summary>
    public class InstanceRandom
    {
        //随机数表
        private float[] values;
        //当前位置
        private int index;

        public InstanceRandom(int seed, int length)
        {
            System.Random random = new System.Random(seed);
            // The length must be above zero; otherwise the modulo in both lookups divides by zero.
            values = new float[length];
            for (int i = 0; i < length; i++)
            {
                values[i] = (float)random.NextDouble();
            }
        }

        public float Random(float min, float max)
        {
            return min + (max - min) * NextCoordinateRandom();
        }

        //按坐标取 0..1 随机数
        public float CoordinateRandom(int x, int z)
        {
            int hash = unchecked(x * 73856093 ^ z * 19349663);
            // The double modulo keeps a negative hash in range: with x -1, z 0 and length 100, the
            // hash gives -93, then 7.
            index = (hash % values.Length + values.Length) % values.Length;
            return values[index];
        }

        //序列中下一个 0..1 随机数
        public float NextCoordinateRandom()
        {
            // A fresh instance starts at index 0, so its first call returns values[1].
            index = (index + 1) % values.Length;
            return values[index];
        }
    }
}
