/*
 * Shared enums for terrain editing actions, height generators and blending, decoration actions,
 * lighting, LOD levels, layers and resource loading.
 */
namespace VoxelTerrainCore
{
    /// <summary>
    /// Explicit values keep each action's number fixed if members are reordered or new ones are
    /// added.
    /// </summary>
    public enum ActionDataType
    {
        None = 0,
        Dig = 1,
        Build = 2,
        Flatten = 3,
        Paint = 4,
        Slope = 5,
        Decorate = 6,
        Clear = 7,
        DirLight = 8,
        PointLight = 9,
        SpotLight = 10,
        Horizontal = 11,
        Surface = 12,
        Roughen = 13,
        Erosion = 14,
        AreaWater = 15,
        PaintAndDecorate = 16,
        Press = 17,
        Pull = 18,
        PaintAndClearDecorate = 19,
    }
	/// <summary>
	/// Values 0 to 10 are explicit, in the same order as declared.
	/// </summary>
	public enum Algorithm
	{
		mix = 0,
		add = 1,
		subtract = 2,
		multiply = 3,
		divide = 4,
		difference = 5,
		min = 6,
		max = 7,
		overlay = 8,
		hardLight = 9,
		softLight = 10
	}
	public enum BlendType
	{
		flat,
		closest,
		secondClosest,
		cellular,
		organic
	}
    public enum BrushShape
    {
        Sphere = 0,
        Cube = 1,
    }
    public enum ConvertType
    {
        Voronoi,
        /// <summary>
        /// 噪声
        /// </summary>
        Noise,
        /// <summary>
        /// 梯田
        /// </summary>
        Terrace,
        /// <summary>
        /// 侵蚀
        /// </summary>
        Erosion
    }
	/// <summary>
	/// Explicit values 0 to 8 stay fixed even if the members are reordered.
	/// </summary>
	public enum DecorateAction
	{
		Place = 0,
		Rotate = 1,
		MovePos = 2,
		Scale = 3,
		Clear = 4,
		Clone = 5,
		Replace = 6,
		ReplaceAll = 7,
		ClearByRes = 8
	}
	public enum GeneratorType
	{
		None,
		Voronoi,
		Curve,
		Noise,
		Terrace,
		Erosion,
		Blend,
		Shore,
		CoherentNoise
	}
	public enum LightType
	{
		None = 0,
		Line = 1,
		Point = 2,
		Spot = 3
	}
	/// <summary>
	/// Each value is a distinct power of two; Lod1 takes 2 by following Lod0.
	/// </summary>
	public enum LodType
	{
		Lod0 = 1,
		Lod1,
		Lod2 = 4,
		Lod3 = 8,
		Lod4 = 16
	}
	public enum PlaceDirection
	{
		ParallelToAxisY,
		ParallelToHitNormal
	}
	/// <summary>
	/// Height-map precision in metres per grid cell; Fine is one cell per metre.
	/// </summary>
	public enum Precision
	{
		Fine = 1
	}
	public enum RepNodeCode
	{
		None,
		RC,
		AC
	}
	public enum RepNodeType
	{
		All,
		Texture,
		Decoration,
		DistanceView,
		Reference,
		ClimateZone,
		TerrainMapFile,
		TerrainMapConfig,
		Scene
	}
	public enum ResLoaderType
	{
		Water,
		Terrain,
		Road,
		Light
	}
	public enum SerializType
	{
		All,
		EditMode,
		PlayMode
	}
	/// <summary>
	/// Numbered 0 to 10 in declaration order, so inserting a member renumbers every member after
	/// it.
	/// </summary>
	public enum TerrainLayer
	{
		VoxelTerrain_Map,
		VoxelTerrain_Water,
		VoxelTerrain_Light,
		VoxelTerrain_Face,
		VoxelTerrain_Point,
		VoxelTerrain_Decoration,
		VoxelTerrain_EditObj,
		VoxelTerrain_LockFace,
		VoxelTerrain_EditMountain,
		Terrain_Static,
		Terrain_EditObj
	}
	public enum TerrainType
	{
		Voxel_Terrain,
		HeightMap_Terrain
	}
	public enum TextureDataType
	{
		None,
		Common,
		Blend,
		Repeat
	}
}
