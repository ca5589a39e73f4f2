/*
 * Tests ChunkData's per-block store: a default fill, setting and adding iso values with clamping
 * to [-1, 1], blend factors that renormalise the other textures, and the ordered list of blend
 * textures. Each test builds its own ChunkData and fills it with InitBlocksByDefault before any
 * other call, so every block starts at the given default until one is written.
 */
using System.Collections.Generic;
using VoxelTerrainCore;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // The per-chunk voxel store: iso values in [-1, 1] (above 0 is empty), blend weights as bytes summing to 255.
    public class ChunkDataTests
    {
        /// <summary>
        /// The one block every test writes; any other position, such as (0, 0, 0), keeps the
        /// default.
        /// </summary>
        static readonly Vector3i P = new Vector3i(1, 2, 3);

        [Fact]
        public void ChunkStaysCompactUntilABlockDiffers()
        {
            var data = new ChunkData();
            // A fill of -1 makes the chunk's first iso value negative, which GetFirstIsoValueSign
            // reports as -1.
            data.InitBlocksByDefault(-1f);
            Assert.Equal(-1, data.GetFirstIsoValueSign());
            data.SetBlock(P, -1f, 2);
            Assert.Equal(0, data.GetTextureIndex(P));          // same value: nothing stored

            // A value that differs from the default is stored together with its texture index,
            // while the neighbouring block still reads the default.
            data.SetBlock(P, 0.25f, 2);
            Assert.Equal(0.25f, data.GetIsoValue(P));
            Assert.Equal(2, data.GetTextureIndex(P));
            Assert.Equal(-1f, data.GetIsoValue(new Vector3i(0, 0, 0)));
            // The changed block is marked dirty, and the pair's Value is that flag.
            Assert.True(data.GetIsoValueDirtyPair(P).Value);
        }

        [Fact]
        public void IsoValueIsClampedAndRefusedAtTheLimit()
        {
            var data = new ChunkData();
            data.InitBlocksByDefault(ChunkData.DEFAULT_ISO_VALUE);
            Assert.False(data.AddIsoValue(P, 0.5f, 0));         // already fully empty
            // Adding -1.5 to the default 1 gives 1 - 1.5 = -0.5, and a change returns true.
            Assert.True(data.AddIsoValue(P, -1.5f, 3));
            Assert.Equal(-0.5f, data.GetIsoValue(P));
            // -0.5 - 5 = -5.5 is clamped to -1; the value still changed, so the call returns true.
            Assert.True(data.AddIsoValue(P, -5f, 3));
            Assert.Equal(-1f, data.GetIsoValue(P));
            // At -1 any further decrease changes nothing and is refused.
            Assert.False(data.AddIsoValue(P, -0.1f, 3));
        }

        [Fact]
        public void BlendFactorRaisesOneTextureAndRenormalises()
        {
            var data = new ChunkData();
            data.InitBlocksByDefault(-1f);
            // A fresh block is drawn fully with texture 0.
            Assert.Equal(1f, data.GetBlendFactor(P, 0));
            // A negative texture index is refused.
            Assert.False(data.AddBlendFactor(P, -1, 0.5f));

            Assert.True(data.AddBlendFactor(P, 5, 0.5f));
            // Texture 5 falls in the second group of four (indices 4 to 7), so the list grows to
            // eight entries.
            Assert.Equal(8, data.GetBlendColorListLength(P));  // padded to whole draws of 4 textures
            int sum = 0;
            for (int i = 0; i < 8; i++) sum += data.GetBlendColor(P, i);
            // The weights are bytes, so rounding each share can lose up to 2 of the 255.
            Assert.InRange(sum, 253, 255);
            Assert.InRange(data.GetBlendFactor(P, 5), 0.49f, 0.51f);
            int max = -1;
            Assert.True(data.GetMaxBlendTextureIndex(P, ref max));
            // Textures 0 and 5 each hold about half, so either may come out as the heaviest.
            Assert.True(max == 0 || max == 5);

            Assert.True(data.AddBlendFactor(P, 5, 1f));
            Assert.Equal(1f, data.GetBlendFactor(P, 5));
            Assert.False(data.AddBlendFactor(P, 5, 0.1f));      // at the upper limit
        }

        [Fact]
        public void BlendTextureListKeepsTheEightHeaviestOnce()
        {
            var data = new ChunkData();
            data.InitBlocksByDefault(-1f);
            // Ten weights are given: textures 0 and 1 at 30 and textures 2 to 9 tied at 24.
            data.UpdateBlock(P, -1f, 0, new byte[] { 30, 30, 24, 24, 24, 24, 24, 24, 24, 24 });
            var list = new List<int>();
            int index = -1;
            Assert.True(data.GetBlendTextureIndexList(P, ref list, ref index));
            // The two 30s come first, then the ties at 24 keep the lower indices 2 to 7, so
            // textures 8 and 9 are dropped; index 0 is the first of the heaviest.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }, list);
            Assert.Equal(0, index);
        }
    }
}
