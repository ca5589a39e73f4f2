/*
 * Builds shore mask textures from a height map. For each texel it measures how far the terrain
 * lies below or above a shore level, turns that distance into a 0–1 value, and multiplies it by a
 * sample of a lazily loaded blur texture. The Create methods make a new texture and fill one of
 * four static color buffers: combined, height, foam or clip. The matching Update methods recompute
 * only the texels under given map cells or chunks in that same buffer, then upload the whole
 * buffer into a texture the caller passes in. Since the buffers are shared static state, the
 * Create call for a buffer has to run before any update that reads it. The texture passed to an
 * update must have the size that buffer was built for.
 */
using UnityEngine;
using VoxelTerrainCore.Ceto.Common.Containers.Interpolation;

namespace VoxelTerrainCore.Ceto
{
    public static class ShoreMaskGenerator
    {
        /// <summary>
        /// Pixel buffer for the height-only mask. CreateHeightMask allocates it, and
        /// UpdateHeightMask and UpdateAllHeightMask patch it in place and use its Length to bound
        /// their writes.
        /// </summary>
        private static Color[] _heightMaskColors;
        /// <summary>
        /// Pixel buffer for the foam-only mask. CreateFoamMask allocates it, and the two foam
        /// update methods rewrite parts of it.
        /// </summary>
        private static Color[] _foamMaskColors;
        /// <summary>
        /// Pixel buffer for the clip-only mask. UpdateClipMask and UpdateAllClipMask read its
        /// Length before writing, so CreateClipMask has to run first.
        /// </summary>
        private static Color[] _clipMaskColors;
        /// <summary>
        /// Pixel buffer for the combined four-channel mask. CreateMask and UpdateAllMask replace it
        /// with a new array, while UpdateMask only patches the existing one.
        /// </summary>
        private static Color[] _maskColors;

        /// <summary>
        /// Cached blur texture that scales every mask texel. GetBlurTexValue loads it on first use;
        /// a texture assigned here before that call is used instead, and no load happens.
        /// </summary>
        public static Texture2D clipBlurTex;

        /// <summary>
        /// Builds the combined mask. Red holds the height falloff, green and alpha both hold the
        /// foam falloff, and blue holds a 0/1 flag for terrain above shoreLevel + clipOffset. Each
        /// channel is scaled by the matching channel of the blur texture.
        /// </summary>
        public static Texture2D CreateMask(InterpolatedArray2f heightMap, 
                                           int width, 
                                           int height, 
                                           float shoreLevel, 
                                           float clipOffset, 
                                           float heightSpread,
                                           float foamSpread,
                                           TextureFormat format)
        {
            // The texture has no mip chain and uses linear storage, so the mask values are not
            // treated as sRGB color when sampled.
            var mask = new Texture2D(width, height, format, false, true);
            mask.filterMode = FilterMode.Bilinear;                        

            // Replacing the shared buffer here leaves UpdateMask a width*height array that matches
            // this texture, ready to patch later.
            _maskColors = new Color[width * height];
                 
            // When the mask and the map share a grid, a texel index is also a valid index into
            // heightMap.Data, so values are read directly. Otherwise the map is sampled at
            // normalized coordinates.
            var sameSize = width == heightMap.SX && height == heightMap.SY;

            for(int z = 0; z < height; z++)
            {
                for(int x = 0; x < width; x++)
                {
                    // Row-major with x fastest. This matches the SetPixels layout, which runs left
                    // to right, then bottom row to top.
                    var index = x + z * width;

                    var heightMask = 0f;                    
                    var foamMask = 0f;
                    var clipMask = 0f;

                    if(sameSize)
                    {                      
						// Depth below the shore, capped at heightSpread. Example with shoreLevel 0
						// and heightSpread 2: height -0.5 gives 0.5, height 1 gives 0, and height
						// -3 gives 2.
						heightMask = Mathf.Clamp(shoreLevel - heightMap.Data[index], 0.0f, heightSpread);
						foamMask = Mathf.Clamp( shoreLevel - heightMap.Data[index], 0.0f, foamSpread );
						// Only the sign of this clamped excess matters below, because any positive
						// value is turned into 1.
						clipMask = Mathf.Clamp( heightMap.Data[index] - ( shoreLevel + clipOffset ), 0.0f, 1.0f );                       
                    }
                    else
                    {
                        // Dividing by width-1 makes u run from exactly 0 at the first column to
                        // exactly 1 at the last; width 5 gives u = 0, 0.25, 0.5, 0.75, 1. The same
                        // holds for v over the rows.
                        var u = x / (width - 1.0f);
                        var v = z / (height - 1.0f);
                        
                        heightMask = Mathf.Clamp(shoreLevel - heightMap.Get(u, v, 0), 0.0f, heightSpread);
                        foamMask = Mathf.Clamp(shoreLevel - heightMap.Get(u, v, 0), 0.0f, foamSpread);
                        clipMask = Mathf.Clamp(heightMap.Get(u, v, 0) - (shoreLevel + clipOffset), 0.0f, 1.0f);
                    }

                    // Inverts and normalizes the depth. Continuing the example: 0.5 becomes 1 -
                    // 0.25 = 0.75; 0 becomes 1 (at or above the shore); 2 becomes 0 (heightSpread
                    // or more below it). Foam follows the same rule with foamSpread.
                    heightMask = 1f - heightMask/heightSpread;
                    foamMask = 1f - foamMask/foamSpread;

                    // Makes the clip value a hard 0/1 flag. Example with shoreLevel 0 and
                    // clipOffset 0.2: height 0.25 gives excess 0.05, which becomes 1; height 0.1
                    // clamps to 0 and stays 0.
                    if( clipMask > 0f )
                    {
                        clipMask = 1f;
                    }

                    // The blur sample is found from the texel index and this mask's width, so the
                    // blur texture is stretched over the mask. If no blur texture loads, the
                    // sample is white and leaves the values unchanged.
                    Color blurTex = GetBlurTexValue(index, width);

                    _maskColors[index].r =  heightMask * blurTex.r;
                    _maskColors[index].g =  foamMask * blurTex.g;
                    _maskColors[index].b =  clipMask * blurTex.b;
                    // Alpha repeats the foam value but is scaled by the blur texture's alpha
                    // rather than its green.
                    _maskColors[index].a =  foamMask * blurTex.a;
                }
            }

            // Apply uploads the CPU-side pixels to the GPU; without it, rendering would not see
            // the values written by SetPixels.
            mask.SetPixels(_maskColors);
            mask.Apply();

            return mask;
        }

        /// <summary>
        /// Recomputes the combined mask across the whole height map. It slides a window of
        /// unit-by-unit map cells from every map position and writes the covered texels into a
        /// newly allocated buffer, then uploads that buffer into the given mask.
        /// </summary>
        public static Texture2D UpdateAllMask(InterpolatedArray2f heightMap,
                                               int width, 
                                               int height, 
                                               float shoreLevel, 
                                               float clipOffset, 
                                               float heightSpread, 
                                               float foamSpread, 
                                               Texture2D mask,
                                               int unit)
        {
            Vector2i beginV2i = Vector2i.zero;
            Vector2i endV2i = Vector2i.zero;
            
            var sameSize = width == heightMap.SX && height == heightMap.SY;
            // Texels per map cell, taken from the horizontal sizes and used for both axes. The
            // windows match the rows only when height/SY equals width/SX; for example, width 512
            // over SX 256 gives 2.
            var ratio = width * 1f / heightMap.SX;
            // This replaces the shared buffer rather than patching it, so any texel no window
            // reaches stays at the default color of all zeros.
            _maskColors = new Color[width * height];

            // Every map cell starts its own window. With unit above 1, neighbouring windows
            // overlap, so many texels are computed several times and get the same result each
            // time.
            for(int x = 0; x < heightMap.SX; x++)
            {
                for(int y = 0; y < heightMap.SY; y++)
                {                    
                    // The window spans cells x to x+unit. Flooring the start and taking the
                    // ceiling of the end covers every texel the window touches: x 3, unit 2, ratio
                    // 1.5 gives texels 4 up to, but not including, 8.
                    beginV2i = new Vector2i(Mathf.FloorToInt(x * ratio), Mathf.FloorToInt(y * ratio));
                    endV2i = new Vector2i(Mathf.CeilToInt((x + unit) * ratio), Mathf.CeilToInt((y + unit) * ratio));

                    for(int i = beginV2i.y; i < endV2i.y; i++)
                    {
                        for(int j = beginV2i.x; j < endV2i.x; j++)
                        {
                            int index = j + i * width;
                            // Checks the flat buffer range, which keeps windows that run past the
                            // last row from indexing outside the array.
                            if(index < _maskColors.Length && index >= 0)
                            {
                                var heightMask = 0f;
                                var foamMask = 0f;
                                var clipMask = 0f;

                                if(sameSize)
                                {                      
                                    // Direct indexing depends on the same-size case, where the
                                    // texel index j + i*width is also the map index.
                                    heightMask = Mathf.Clamp(shoreLevel - heightMap.Data[index], 0.0f, heightSpread);
                                    foamMask = Mathf.Clamp( shoreLevel - heightMap.Data[index], 0.0f, foamSpread );
                                    clipMask = Mathf.Clamp( heightMap.Data[index] - ( shoreLevel + clipOffset ), 0.0f, 1.0f );                       
                                }
                                else
                                {
                                    var u = j / (width - 1.0f);
                                    var v = i / (height - 1.0f);
                                    
                                    heightMask = Mathf.Clamp(shoreLevel - heightMap.Get(u, v, 0), 0.0f, heightSpread);
                                    foamMask = Mathf.Clamp(shoreLevel - heightMap.Get(u, v, 0), 0.0f, foamSpread);
                                    clipMask = Mathf.Clamp(heightMap.Get(u, v, 0) - (shoreLevel + clipOffset), 0.0f, 1.0f);
                                }

                                // Same falloff as in CreateMask: 1 at or above shoreLevel, falling
                                // linearly to 0 at heightSpread below it.
                                heightMask = 1f - heightMask/heightSpread;
                                foamMask = 1f - foamMask/foamSpread;

                                if( clipMask > 0f )
                                {
                                    clipMask = 1f;
                                }

                                // Blur lookup uses the texel index, not the map cell, so texels in
                                // one window can get different blur factors.
                                Color blurTex = GetBlurTexValue(index, width);

                                _maskColors[index].r =  heightMask * blurTex.r;
                                _maskColors[index].g =  foamMask * blurTex.g;
                                _maskColors[index].b =  clipMask * blurTex.b;
                                _maskColors[index].a =  foamMask * blurTex.a;
                            }
                        }
                    }
                }
            }

            // The texture must be width by height, because SetPixels needs the array length to
            // match its texel count.
            mask.SetPixels(_maskColors);
            mask.Apply();

            return mask;
        }

        /// <summary>
        /// Recomputes only the texels under the listed chunks and writes them into the buffer left
        /// by CreateMask or UpdateAllMask. Each chunk's x and z are map cell coordinates, and unit
        /// is its edge length in cells. All other texels keep their previous values, and the whole
        /// buffer is uploaded.
        /// </summary>
        public static Texture2D UpdateMask(InterpolatedArray2f heightMap,
                                               int width, 
                                               int height, 
                                               float shoreLevel, 
                                               float clipOffset, 
                                               float heightSpread, 
                                               float foamSpread, 
                                               Texture2D mask,
                                               System.Collections.Generic.List<Vector3i> chunk,
                                               int unit)
        {
            Vector2i beginV2i = Vector2i.zero;
            Vector2i endV2i = Vector2i.zero;
            
            var sameSize = width == heightMap.SX && height == heightMap.SY;
            // Same cell-to-texel scale as in UpdateAllMask: it comes from the widths and is
            // applied to the z axis as well.
            var ratio = width * 1f / heightMap.SX;

            // An empty chunk list changes no texels, but the unchanged buffer is still uploaded
            // below.
            for(int count = 0; count < chunk.Count; count++)
            {
                // Chunk y is not used: x selects the column range and z the row range. Example:
                // chunk x 16, z 8, unit 16, ratio 2 gives columns 32–63 and rows 16–47.
                beginV2i = new Vector2i(Mathf.FloorToInt(chunk[count].x * ratio), Mathf.FloorToInt(chunk[count].z * ratio));
                endV2i = new Vector2i(Mathf.CeilToInt((chunk[count].x + unit) * ratio), Mathf.CeilToInt((chunk[count].z + unit) * ratio));

                for(int y = beginV2i.y; y < endV2i.y; y++)
                {
                    for(int x = beginV2i.x; x < endV2i.x; x++)
                    {
                        int index = x + y * width;
                        // Reading _maskColors.Length needs a buffer from an earlier CreateMask or
                        // UpdateAllMask. The bound comes from that buffer's size, not from the
                        // width and height passed in.
                        if(index < _maskColors.Length && index >= 0)
                        {
                            var heightMask = 0f;
                            var foamMask = 0f;
                            var clipMask = 0f;

                            if(sameSize)
                            {                      
                                heightMask = Mathf.Clamp(shoreLevel - heightMap.Data[index], 0.0f, heightSpread);
                                foamMask = Mathf.Clamp( shoreLevel - heightMap.Data[index], 0.0f, foamSpread );
                                clipMask = Mathf.Clamp( heightMap.Data[index] - ( shoreLevel + clipOffset ), 0.0f, 1.0f );                       
                            }
                            else
                            {
                                // The normalized position comes from the texel, not the chunk, so
                                // texels along a chunk's border sample the map where their
                                // neighbours in the next chunk would.
                                var u = x / (width - 1.0f);
                                var v = y / (height - 1.0f);
                                
                                heightMask = Mathf.Clamp(shoreLevel - heightMap.Get(u, v, 0), 0.0f, heightSpread);
                                foamMask = Mathf.Clamp(shoreLevel - heightMap.Get(u, v, 0), 0.0f, foamSpread);
                                clipMask = Mathf.Clamp(heightMap.Get(u, v, 0) - (shoreLevel + clipOffset), 0.0f, 1.0f);
                            }

                            heightMask = 1f - heightMask/heightSpread;
                            foamMask = 1f - foamMask/foamSpread;

                            // Turns any height above shoreLevel + clipOffset into 1, as in
                            // CreateMask.
                            if( clipMask > 0f )
                            {
                                clipMask = 1f;
                            }

                            Color blurTex = GetBlurTexValue(index, width);

                            _maskColors[index].r =  heightMask * blurTex.r;
                            _maskColors[index].g =  foamMask * blurTex.g;
                            _maskColors[index].b =  clipMask * blurTex.b;
                            _maskColors[index].a =  foamMask * blurTex.a;
                        }
                    }
                }
            }

            // mask should be the texture this buffer was built for, because SetPixels compares the
            // array length with mask's texel count.
            mask.SetPixels(_maskColors);
            mask.Apply();

            return mask;
        }

        /// <summary>
        /// Builds a mask that holds only the height falloff, written into all four channels. The
        /// buffer it fills is the one both height update methods patch later.
        /// </summary>
        public static Texture2D CreateHeightMask(InterpolatedArray2f heightMap, 
                                                int width, 
                                                int height, 
                                                float shoreLevel, 
                                                float spread, 
                                                TextureFormat format)
        {
            var mask = new Texture2D(width, height, format, false, true);
            mask.filterMode = FilterMode.Bilinear;  
                      
            // Replaces the shared height buffer, so its size is fixed here until the next
            // CreateHeightMask call.
            _heightMaskColors = new Color[width * height];                        
            // Direct map reads are possible only when the mask grid equals the map grid; any other
            // size goes through heightMap.Get.
            var sameSize = width == heightMap.SX && height == heightMap.SY;

            for(int z = 0; z < height; z++)
            {
                for(int x = 0; x < width; x++)
                {
                    var index = x + z * width;
                    var heightMask = 0f;                    

                    if(sameSize)
                    {                      
						// Depth below the shore, capped at spread; heights at or above shoreLevel
						// give 0.
						heightMask = Mathf.Clamp(shoreLevel - heightMap.Data[index], 0.0f, spread);
                    }
                    else
                    {
                        var u = x / (width - 1.0f);
                        var v = z / (height - 1.0f);
                        
                        heightMask = Mathf.Clamp(shoreLevel - heightMap.Get(u, v, 0), 0.0f, spread);
                    }

                    // Normalizes to 1 at or above the shore and 0 at spread or more below it. With
                    // spread 4, a depth of 1 gives 0.75.
                    heightMask = 1f - heightMask/spread;

                    Color blurTex = GetBlurTexValue(index, width);
                    // Each output channel uses its own blur channel, so the four channels can
                    // differ even though they share one falloff value.
                    _heightMaskColors[index].r =  heightMask * blurTex.r;
                    _heightMaskColors[index].g =  heightMask * blurTex.g;
                    _heightMaskColors[index].b =  heightMask * blurTex.b;
                    _heightMaskColors[index].a =  heightMask * blurTex.a;
                }
            }

            mask.SetPixels(_heightMaskColors);
            mask.Apply();

            return mask;
        }

        /// <summary>
        /// Builds a foam-only mask with the same falloff rule as the height mask but its own
        /// spread. This lets foam fade over a different depth range, and the buffer it fills backs
        /// the foam update methods.
        /// </summary>
        public static Texture2D CreateFoamMask(InterpolatedArray2f heightMap, 
                                               int width, 
                                               int height, 
                                               float shoreLevel, 
                                               float spread, 
                                               TextureFormat format)
        {
            var mask = new Texture2D(width, height, format, false, true);
            mask.filterMode = FilterMode.Bilinear;
                       
            // Replaces the shared foam buffer; the foam updates write into this array until the
            // next CreateFoamMask call.
            _foamMaskColors = new Color[width * height];
                        
            var sameSize = width == heightMap.SX && height == heightMap.SY;

            for(int z = 0; z < height; z++)
            {
                for(int x = 0; x < width; x++)
                {
                    var index = x + z * width;
                    var foamMask = 0f;

                    if(sameSize)
                    {                      
						// Depth below the shore, capped at spread; land at or above shoreLevel
						// gives 0, which the next step turns into 1.
						foamMask = Mathf.Clamp( shoreLevel - heightMap.Data[index], 0.0f, spread );
                    }
                    else
                    {
                        var u = x / (width - 1.0f);
                        var v = z / (height - 1.0f);
                        
                        foamMask = Mathf.Clamp(shoreLevel - heightMap.Get(u, v, 0), 0.0f, spread);
                    }

                    // Example: shoreLevel 0, spread 4, height -1 gives depth 1 and a foam value of
                    // 1 - 0.25 = 0.75.
                    foamMask = 1f - foamMask/spread;

                    Color blurTex = GetBlurTexValue(index, width);
                    _foamMaskColors[index].r =  foamMask * blurTex.r;
                    _foamMaskColors[index].g =  foamMask * blurTex.g;
                    _foamMaskColors[index].b =  foamMask * blurTex.b;
                    // All four channels carry the same foam value, each scaled by its own blur
                    // channel.
                    _foamMaskColors[index].a =  foamMask * blurTex.a;
                }
            }

            mask.SetPixels(_foamMaskColors);
            mask.Apply();

            return mask;
        }

        /// <summary>
        /// Builds a 0/1 land flag in all four channels: 1 where the height is above shoreLevel, 0
        /// at or below it. Unlike the blue channel of CreateMask, this test applies no clip offset.
        /// </summary>
        public static Texture2D CreateClipMask(InterpolatedArray2f heightMap, 
                                               int width, 
                                               int height, 
                                               float shoreLevel, 
                                               TextureFormat format)
        {
            var mask = new Texture2D(width, height, format, false, true);
            mask.filterMode = FilterMode.Bilinear;
           
            // Replaces the shared clip buffer that both clip update methods patch afterwards.
            _clipMaskColors = new Color[width * height];
                        
            var sameSize = width == heightMap.SX && height == heightMap.SY;

            for(int z = 0; z < height; z++)
            {
                for(int x = 0; x < width; x++)
                {
                    var index = x + z * width;


                    var clipMask = 0f;

                    if(sameSize)
                    {                      
						// Excess height over the shore. Only whether it is positive matters,
						// because the next step turns any positive value into 1.
						clipMask = Mathf.Clamp( heightMap.Data[index] - shoreLevel, 0.0f, 1.0f );                       
                    }
                    else
                    {
                        var u = x / (width - 1.0f);
                        var v = z / (height - 1.0f);
                                                
                        clipMask = Mathf.Clamp(heightMap.Get(u, v, 0) - shoreLevel, 0.0f, 1.0f);
                    }

                    // A height just 0.001 above the shore gives 1, while a height exactly at the
                    // shore gives 0. The mask is hard-edged before the blur factor is applied.
                    if( clipMask > 0f )
                    {
                        clipMask = 1f;
                    }                  

                    // Multiplying the 0/1 flag by the blur sample is what gives the clip mask a
                    // soft edge.
                    Color blurTex = GetBlurTexValue(index, width);

                    _clipMaskColors[index].r =  clipMask * blurTex.r;
                    _clipMaskColors[index].g =  clipMask * blurTex.g;
                    _clipMaskColors[index].b =  clipMask * blurTex.b;
                    _clipMaskColors[index].a =  clipMask * blurTex.a;
                }
            }

            mask.SetPixels(_clipMaskColors);
            mask.Apply();

            return mask;
        }

        /// <summary>
        /// Full-map refresh of the height mask. Unlike UpdateAllMask, it reuses the buffer from
        /// CreateHeightMask rather than allocating one, so texels outside every window keep their
        /// old values.
        /// </summary>
        public static Texture2D UpdateAllHeightMask(InterpolatedArray2f heightMap,
                                               int width, 
                                               int height, 
                                               float shoreLevel, 
                                               float spread, 
                                               Texture2D mask,
                                               int unit)
        {
            Vector2i beginV2i = Vector2i.zero;
            Vector2i endV2i = Vector2i.zero;
            
            var sameSize = width == heightMap.SX && height == heightMap.SY;
            // Cells to texels, scaled by the horizontal ratio on both axes.
            var ratio = width * 1f / heightMap.SX;
         
            // Starts a unit-sized window from every map cell; windows overlap when unit is above
            // 1.
            for(int x = 0; x < heightMap.SX; x++)
            {
                for(int y = 0; y < heightMap.SY; y++)
                {                    
                    beginV2i = new Vector2i(Mathf.FloorToInt(x * ratio), Mathf.FloorToInt(y * ratio));
                    // Floor on the start and ceiling on the end make sure fractional ratios leave
                    // no texel gaps between neighbouring windows.
                    endV2i = new Vector2i(Mathf.CeilToInt((x + unit) * ratio), Mathf.CeilToInt((y + unit) * ratio));

                    for(int i = beginV2i.y; i < endV2i.y; i++)
                    {
                        for(int j = beginV2i.x; j < endV2i.x; j++)
                        {
                            int index = j + i * width;
                            // Needs the buffer from CreateHeightMask; this test also drops indices
                            // past either end of it.
                            if(index < _heightMaskColors.Length && index >= 0)
                            {
                                var heightMask = 0f;

                                if(sameSize)
                                {                      
						            heightMask = Mathf.Clamp(shoreLevel - heightMap.Data[index], 0.0f, spread);
                                }
                                else
                                {
                                    var u = j / (width - 1.0f);
                                    var v = i / (height - 1.0f);
                                
                                    heightMask = Mathf.Clamp(shoreLevel - heightMap.Get(u, v, 0), 0.0f, spread);
                                }

                                // Same linear falloff as in CreateHeightMask, so a full refresh
                                // reproduces what Create would write for the same inputs.
                                heightMask = 1f - heightMask/spread;

                                Color blurTex = GetBlurTexValue(index, width);
                                _heightMaskColors[index].r =  heightMask * blurTex.r;
                                _heightMaskColors[index].g =  heightMask * blurTex.g;
                                _heightMaskColors[index].b =  heightMask * blurTex.b;
                                _heightMaskColors[index].a =  heightMask * blurTex.a;
                            }
                        }
                    }
                }
            }

            // Uploads the whole buffer, not just the recomputed texels.
            mask.SetPixels(_heightMaskColors);
            mask.Apply();

            return mask;
        }

        /// <summary>
        /// Patches the height mask only under the listed chunks, using each chunk's x and z as map
        /// cell coordinates and unit as its size in cells. The buffer must already exist from
        /// CreateHeightMask.
        /// </summary>
        public static Texture2D UpdateHeightMask(InterpolatedArray2f heightMap,
                                               int width, 
                                               int height, 
                                               float shoreLevel, 
                                               float spread, 
                                               Texture2D mask,
                                               System.Collections.Generic.List<Vector3i> chunk,
                                               int unit)
        {
            Vector2i beginV2i = Vector2i.zero;
            Vector2i endV2i = Vector2i.zero;
            
            var sameSize = width == heightMap.SX && height == heightMap.SY;
            var ratio = width * 1f / heightMap.SX;

            for(int count = 0; count < chunk.Count; count++)
            {
                // Chunk y is ignored. Example: x 4, z 0, unit 8, ratio 0.5 gives columns 2–5 and
                // rows 0–3.
                beginV2i = new Vector2i(Mathf.FloorToInt(chunk[count].x * ratio), Mathf.FloorToInt(chunk[count].z * ratio));
                endV2i = new Vector2i(Mathf.CeilToInt((chunk[count].x + unit) * ratio), Mathf.CeilToInt((chunk[count].z + unit) * ratio));

                for(int i = beginV2i.y; i < endV2i.y; i++)
                {
                    for(int j = beginV2i.x; j < endV2i.x; j++)
                    {
                        int index = j + i * width;
                        // The bound comes from the existing height buffer, so a width different
                        // from the one used at creation addresses the wrong rows.
                        if(index < _heightMaskColors.Length && index >= 0)
                        {
                            var heightMask = 0f;

                            if(sameSize)
                            {                      
						        heightMask = Mathf.Clamp(shoreLevel - heightMap.Data[index], 0.0f, spread);
                            }
                            else
                            {
                                var u = j / (width - 1.0f);
                                var v = i / (height - 1.0f);
                            
                                // Off-grid sampling uses the texel's normalized position, so it
                                // matches what CreateHeightMask computed for the same texel.
                                heightMask = Mathf.Clamp(shoreLevel - heightMap.Get(u, v, 0), 0.0f, spread);
                            }

                            heightMask = 1f - heightMask/spread;

                            Color blurTex = GetBlurTexValue(index, width);
                            _heightMaskColors[index].r =  heightMask * blurTex.r;
                            _heightMaskColors[index].g =  heightMask * blurTex.g;
                            _heightMaskColors[index].b =  heightMask * blurTex.b;
                            _heightMaskColors[index].a =  heightMask * blurTex.a;
                        }
                    }
                }
            }

            // The whole buffer is uploaded, so untouched texels keep the values from earlier
            // calls.
            mask.SetPixels(_heightMaskColors);
            mask.Apply();

            return mask;
        }

        /// <summary>
        /// Full-map refresh of the clip-only mask, reusing the buffer from CreateClipMask. Texels
        /// are written with the same 0/1 rule CreateClipMask uses, without an offset.
        /// </summary>
        public static Texture2D UpdateAllClipMask(InterpolatedArray2f heightMap,
                                               int width, 
                                               int height, 
                                               float shoreLevel, 
                                               Texture2D mask,
                                               int unit)
        {
            Vector2i beginV2i = Vector2i.zero;
            Vector2i endV2i = Vector2i.zero;
            
            var sameSize = width == heightMap.SX && height == heightMap.SY;
            // Horizontal cells-to-texels ratio, also used for rows.
            var ratio = width * 1f / heightMap.SX;
         
            for(int x = 0; x < heightMap.SX; x++)
            {
                for(int y = 0; y < heightMap.SY; y++)
                {                    
                    beginV2i = new Vector2i(Mathf.FloorToInt(x * ratio), Mathf.FloorToInt(y * ratio));
                    // Window end uses the ceiling, so a fractional ratio still covers the last
                    // partly touched texel.
                    endV2i = new Vector2i(Mathf.CeilToInt((x + unit) * ratio), Mathf.CeilToInt((y + unit) * ratio));

                    for(int i = beginV2i.y; i < endV2i.y; i++)
                    {
                        for(int j = beginV2i.x; j < endV2i.x; j++)
                        {
                            int index = j + i * width;
                            // Reading _clipMaskColors.Length needs the buffer from CreateClipMask.
                            if(index < _clipMaskColors.Length && index >= 0)
                            {
                                var clipMask = 0f;

                                if(sameSize)
                                {                      
						            // Uses shoreLevel without an offset, matching CreateClipMask,
						            // not the clip channel of CreateMask.
						            clipMask = Mathf.Clamp(heightMap.Data[index] - shoreLevel, 0.0f, 1.0f);
                                }
                                else
                                {
                                    var u = j / (width - 1.0f);
                                    var v = i / (height - 1.0f);
                                
                                    clipMask = Mathf.Clamp(heightMap.Get(u, v, 0) - shoreLevel, 0.0f, 1.0f );
                                }

                                // Any height above the shore becomes 1; heights at or below it
                                // stay 0.
                                if( clipMask > 0f )
                                {
                                    clipMask = 1f;
                                }

                                Color blurTex = GetBlurTexValue(index, width);
                                _clipMaskColors[index].r =  clipMask * blurTex.r;
                                _clipMaskColors[index].g =  clipMask * blurTex.g;
                                _clipMaskColors[index].b =  clipMask * blurTex.b;
                                _clipMaskColors[index].a =  clipMask * blurTex.a;
                            }
                        }
                    }
                }
            }

            // Uploads the whole clip buffer into mask, which has to match its size.
            mask.SetPixels(_clipMaskColors);
            mask.Apply();

            return mask;
        }

        /// <summary>
        /// Patches the clip-only mask under each listed chunk, with chunk x and z as map cells and
        /// unit as the chunk size, then uploads the whole buffer.
        /// </summary>
        public static Texture2D UpdateClipMask(InterpolatedArray2f heightMap,
                                               int width, 
                                               int height, 
                                               float shoreLevel, 
                                               Texture2D mask,
                                               System.Collections.Generic.List<Vector3i> chunk,
                                               int unit)
        {
            Vector2i beginV2i = Vector2i.zero;
            Vector2i endV2i = Vector2i.zero;
            
            var sameSize = width == heightMap.SX && height == heightMap.SY;
            var ratio = width * 1f / heightMap.SX;           

            for(int count = 0; count < chunk.Count; count++)
            {
                beginV2i = new Vector2i(Mathf.FloorToInt(chunk[count].x * ratio), Mathf.FloorToInt(chunk[count].z * ratio));
                // Rows come from chunk z; chunk y plays no part.
                endV2i = new Vector2i(Mathf.CeilToInt((chunk[count].x + unit) * ratio), Mathf.CeilToInt((chunk[count].z + unit) * ratio));

                for(int i = beginV2i.y; i < endV2i.y; i++)
                {
                    for(int j = beginV2i.x; j < endV2i.x; j++)
                    {
                        int index = j + i * width;
                        // Guards the clip buffer range; the buffer must already exist from
                        // CreateClipMask.
                        if(index < _clipMaskColors.Length && index >= 0)
                        {
                            var clipMask = 0f;

                            if(sameSize)
                            {                      
						        clipMask = Mathf.Clamp(heightMap.Data[index] - shoreLevel, 0.0f, 1.0f);
                            }
                            else
                            {
                                var u = j / (width - 1.0f);
                                var v = i / (height - 1.0f);
                            
                                // Off-grid sampling at normalized texel coordinates, then the same
                                // threshold at shoreLevel.
                                clipMask = Mathf.Clamp(heightMap.Get(u, v, 0) - shoreLevel, 0.0f, 1.0f );
                            }

                            if( clipMask > 0f )
                            {
                                clipMask = 1f;
                            }

                            // The blur factor turns the hard 0/1 flag into a soft edge, as in
                            // CreateClipMask.
                            Color blurTex = GetBlurTexValue(index, width);
                            _clipMaskColors[index].r =  clipMask * blurTex.r;
                            _clipMaskColors[index].g =  clipMask * blurTex.g;
                            _clipMaskColors[index].b =  clipMask * blurTex.b;
                            _clipMaskColors[index].a =  clipMask * blurTex.a;
                        }
                    }
                }
            }

            mask.SetPixels(_clipMaskColors);
            mask.Apply();

            return mask;
        }

        /// <summary>
        /// Full-map refresh of the foam-only mask, reusing the buffer from CreateFoamMask rather
        /// than allocating a new one.
        /// </summary>
        public static Texture2D UpdateAllFoamMask(InterpolatedArray2f heightMap,
                                               int width, 
                                               int height, 
                                               float shoreLevel, 
                                               float spread,
                                               Texture2D mask,
                                               int unit)
        {
            Vector2i beginV2i = Vector2i.zero;
            Vector2i endV2i = Vector2i.zero;
            
            var sameSize = width == heightMap.SX && height == heightMap.SY;
            // Horizontal cells-to-texels ratio, also applied to rows.
            var ratio = width * 1f / heightMap.SX;
         
            for(int x = 0; x < heightMap.SX; x++)
            {
                for(int y = 0; y < heightMap.SY; y++)
                {                    
                    beginV2i = new Vector2i(Mathf.FloorToInt(x * ratio), Mathf.FloorToInt(y * ratio));
                    // Example: x 3, unit 2, ratio 1.5 gives texels 4 up to 8, so neighbouring
                    // windows overlap by whole texels.
                    endV2i = new Vector2i(Mathf.CeilToInt((x + unit) * ratio), Mathf.CeilToInt((y + unit) * ratio));

                    for(int i = beginV2i.y; i < endV2i.y; i++)
                    {
                        for(int j = beginV2i.x; j < endV2i.x; j++)
                        {
                            int index = j + i * width;
                            // The buffer from CreateFoamMask bounds the writes, and CreateFoamMask
                            // has to run first.
                            if(index < _foamMaskColors.Length && index >= 0)
                            {
                                var foamMask = 0f;

                                if(sameSize)
                                {                      
						            foamMask = Mathf.Clamp( shoreLevel - heightMap.Data[index], 0.0f, spread );
                                }
                                else
                                {
                                    var u = j / (width - 1.0f);
                                    var v = i / (height - 1.0f);
                                
                                    foamMask = Mathf.Clamp(shoreLevel - heightMap.Get(u, v, 0), 0.0f, spread);
                                }

                                // Foam falloff: 1 at or above the shore, 0 at spread or more below
                                // it.
                                foamMask = 1f - foamMask/spread;

                                Color blurTex = GetBlurTexValue(index, width);
                                _foamMaskColors[index].r =  foamMask * blurTex.r;
                                _foamMaskColors[index].g =  foamMask * blurTex.g;
                                _foamMaskColors[index].b =  foamMask * blurTex.b;
                                _foamMaskColors[index].a =  foamMask * blurTex.a;
                            }
                        }
                    }
                }
            }

            // Uploads the whole foam buffer into mask.
            mask.SetPixels(_foamMaskColors);
            mask.Apply();

            return mask;
        }

        /// <summary>
        /// Patches the foam-only mask under each listed chunk, with chunk x and z as map cells and
        /// unit as the chunk size. It writes into the buffer from CreateFoamMask and then uploads
        /// all of it.
        /// </summary>
        public static Texture2D UpdateFoamMask(InterpolatedArray2f heightMap,
                                               int width, 
                                               int height, 
                                               float shoreLevel, 
                                               float spread, 
                                               Texture2D mask,
                                               System.Collections.Generic.List<Vector3i> chunk,
                                               int unit)
        {
            Vector2i beginV2i = Vector2i.zero;
            Vector2i endV2i = Vector2i.zero;
            
            var sameSize = width == heightMap.SX && height == heightMap.SY;
            var ratio = width * 1f / heightMap.SX;

            for(int count = 0; count < chunk.Count; count++)
            {
                beginV2i = new Vector2i(Mathf.FloorToInt(chunk[count].x * ratio), Mathf.FloorToInt(chunk[count].z * ratio));
                // The window's far edge is the chunk start plus unit, scaled and rounded up.
                endV2i = new Vector2i(Mathf.CeilToInt((chunk[count].x + unit) * ratio), Mathf.CeilToInt((chunk[count].z + unit) * ratio));

                for(int i = beginV2i.y; i < endV2i.y; i++)
                {
                    for(int j = beginV2i.x; j < endV2i.x; j++)
                    {
                        int index = j + i * width;
                        // Bounded by the existing foam buffer, which CreateFoamMask must have
                        // allocated.
                        if(index < _foamMaskColors.Length && index >= 0)
                        {
                            var foamMask = 0f;

                            if(sameSize)
                            {                      
						        foamMask = Mathf.Clamp( shoreLevel - heightMap.Data[index], 0.0f, spread );
                            }
                            else
                            {
                                var u = j / (width - 1.0f);
                                var v = i / (height - 1.0f);
                            
                                foamMask = Mathf.Clamp(shoreLevel - heightMap.Get(u, v, 0), 0.0f, spread);
                            }

                            // With spread 4, a texel 2 below the shore gets 0.5 before the blur
                            // factor is applied.
                            foamMask = 1f - foamMask/spread;

                            Color blurTex = GetBlurTexValue(index, width);
                            _foamMaskColors[index].r =  foamMask * blurTex.r;
                            _foamMaskColors[index].g =  foamMask * blurTex.g;
                            _foamMaskColors[index].b =  foamMask * blurTex.b;
                            _foamMaskColors[index].a =  foamMask * blurTex.a;
                        }
                    }
                }
            }

            // Uploads the full buffer, so texels outside the chunks keep their earlier values.
            mask.SetPixels(_foamMaskColors);
            mask.Apply();

            return mask;
        }

        /// <summary>
        /// Returns the blur texel that corresponds to a mask texel, given the texel's flat index
        /// and the mask width as size. Every mask method calls it once for each texel it writes.
        /// </summary>
        public static Color GetBlurTexValue(int index, int size)
        {
            // Loads the texture on the first call and caches it in the static field. A failed load
            // leaves the field null, so the load is tried again on the next call.
            if(clipBlurTex == null)
            {
                // The cast through object converts the loaded resource to Texture2D; a null result
                // stays null, and any other texture type throws.
                clipBlurTex = (Texture2D)(object)TerrainMgr.Instance.GetResLoader(ResLoaderType.Water).LoadTexture("ClipBlur");
            }

            // White is a neutral factor, so masks built without a blur texture keep their raw
            // values.
            if(clipBlurTex == null)
                return Color.white;

            // Mask-to-blur scale, taken from the widths and used for both axes.
            var ratio = clipBlurTex.width * 1f / size;
            int x;
            int y = 0;

            // Recovers the column and row from the flat index, then scales each one. Example: size
            // 512, blur width 256, index 1000 gives column 488, so x = 244; row 1 gives 0.5, which
            // truncates to y = 0.
            x = (int)(index % size * ratio);
            y = (int)(index / size * ratio);

            // GetPixel reads the top mip level of the blur texture. The texture must be readable
            // from the CPU, and coordinates outside it are clamped or repeated according to its
            // wrap mode.
            return clipBlurTex.GetPixel(x, y);
        }
    }
}
