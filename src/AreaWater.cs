/*
 * Models one region of water on the voxel terrain grid. It keeps the region's cells and shape data
 * from a WaterInfo, and wraps the Ocean, WaveSpectrum, PlanarReflection and UnderWater components
 * on its GameObject, plus a material, with getter and setter pairs. The WaterInfo constructor
 * copies the region data and builds a per-column lookup of z extents, which IsInWater later
 * queries with a world position. The component wrappers use fields cached by InitComponent, so
 * _obj must be assigned and InitComponent called before any of them, and before InitWithWaterInfo,
 * GetAreaWaterParam or SetAreaWaterParam. The material methods likewise need _material to be set
 * first. AreaWaterParam is a flat snapshot of the component settings that can be read out and
 * written back.
 */
using UnityEngine;
using System.Collections.Generic;
using rs;
using VoxelTerrainCore.Ceto;
namespace VoxelTerrainCore
{
    /*
     * 水的对象
     */
    public class AreaWater
    {
        /// <summary>
        /// GameObject that carries the water components; InitComponent looks them up on this
        /// object, so it must be set before that call.
        /// </summary>
        public GameObject _obj = null;
        public Vector3i _createPos;

        /// <summary>
        /// Grid cells of the region, in cell units. InitPool builds the column lookup from this
        /// list, so it must not be null when InitPool runs, and the lookup stays stale after the
        /// list changes until InitPool runs again.
        /// </summary>
        public List<Vector3i> _area = null;
        /// <summary>
        /// Null here means "same as _area"; see ConnectArea.
        /// </summary>
        List<Vector3i> _connectArea = null;
        /// <summary>
        /// The getter falls back to _area while no separate list is stored. The setter stores null
        /// when handed the very same list instance as _area, or null itself, so later changes to
        /// _area stay visible through ConnectArea.
        /// </summary>
        public List<Vector3i> ConnectArea {

            get {
                if (_connectArea == null) {
                    return _area;
                }
                return _connectArea;
            }
            set {
                if (value == _area) {
                    _connectArea = null;
                }
                else {
                    _connectArea = value;
                }
            }
        }
        public List<Vector3i> _aabb = null;
        public Bounds _bounds;
        public Vector3i _size;
        public Vector3i _center;
        public Mesh _mesh;
        public Material _material;
        /// <summary>
        /// Backing value for both WaterLevel and GetHeight; the WaterInfo constructor copies it
        /// from info.
        /// </summary>
        private float _waterLevel = 0;

        /// <summary>
        /// Material settings pushed by ResetParam; while this is null, ResetParam does nothing.
        /// </summary>
        public WaterParam param;
        public float WaterLevel {
            get {
                return _waterLevel;
            }
            set {
                _waterLevel = value;
            }
        }

        public bool isWaterPostEffect = true;

        public bool isWaterRefraction = true;

        /// <summary>
        /// Leaves every field at its default and builds no column lookup, so IsInWater returns
        /// false until _area is set and InitPool is called.
        /// </summary>
        public AreaWater() {

        }

        /*
         *初始化水的坐标和区域存储量，格子为单位，使用water对象加载区域成为水
         */
        public AreaWater(WaterInfo info) {
            // _area is assigned before ConnectArea so the setter's reference comparison can
            // recognise a connectArea that is the same list and keep only one copy.
            _createPos = info.createPos;
            _aabb = info.aabb;
            _area = info.area;
            ConnectArea = info.connectArea;

            _center = info.center;

            _size = info.size;
            _waterLevel = info.waterLevel;



            // Runs last because it reads _area, which has just been copied from info; a null
            // info.area makes the foreach in InitPool throw.
            InitPool();
        }

        public InitParams initParams;

        /// <summary>
        /// These four stay null until InitComponent runs, and every wrapper below dereferences them
        /// without a check.
        /// </summary>
        private Ocean ocean;
        private PlanarReflection planarReflection;
        private UnderWater underWater;
        private WaveSpectrum waveSpectrum;

        /// <summary>
        /// Caches the four components found on _obj. GetComponent yields null for a missing one,
        /// and the wrappers for that component then throw when called.
        /// </summary>
        public void InitComponent() {
            ocean = _obj.GetComponent<Ocean>();
            planarReflection = _obj.GetComponent<PlanarReflection>();
            underWater = (UnderWater)_obj.GetComponent<UnderWater>();
            waveSpectrum = _obj.GetComponent<WaveSpectrum>();
        }

        /// <summary>
        /// Puts the rendering back into the above-water state by clearing the projected grid's
        /// underwater flag and limiting the underwater mode to ABOVE_ONLY.
        /// </summary>
        public void SetOutOfWater() {
            (ocean.Grid as ProjectedGrid).IsUnderWater = false;
            (ocean.UnderWater as UnderWater).underwaterMode = UNDERWATER_MODE.ABOVE_ONLY;
        }

        #region 海洋
        /// <summary>
        /// Setters and getters in this region pass values straight through to the Ocean component,
        /// with no validation or clamping.
        /// </summary>
        public void SetSkyColor(Color color) {

            ocean.defaultSkyColor = color;
        }
        public Color GetSkyColor() {

            return ocean.defaultSkyColor;
        }

        public void SetOceanColor(Color color) {

            ocean.defaultOceanColor = color;
        }
        public Color GetOceanColor() {

            return ocean.defaultOceanColor;
        }
        public void SetWingDir(float value) {

            ocean.windDir = value;
        }

        public float GetWingDir() {

            return ocean.windDir;
        }
        public void SetSpecularRoughness(float value) {

            ocean.specularRoughness = value;
        }
        public float GetSpecularRoughness() {

            return ocean.specularRoughness;
        }

        public void SetSpecularIntensity(float value) {

            ocean.specularIntensity = value;
        }

        public float GetSpecularIntensity() {

            return ocean.specularIntensity;
        }
        public void SetFoamIntensity(float value) {

            ocean.foamIntensity = value;
        }
        public float GetFoamIntensity() {

            return ocean.foamIntensity;
        }
        #endregion

        #region WaveSpectrum
        /// <summary>
        /// These pass straight through to the WaveSpectrum component. Fourier size, the
        /// displacement flag and the grid count are set here but are not part of GetAreaWaterParam,
        /// SetAreaWaterParam or InitWithWaterInfo.
        /// </summary>
        public void SetFoamAmount(float value) {

            waveSpectrum.foamAmount = value;

        }

        public float GetFoamAmount() {

            return waveSpectrum.foamAmount;
        }

        public void SetWindSpeed(float value) {

            waveSpectrum.windSpeed = value;
        }
        public float GetWindSpeed() {

            return waveSpectrum.windSpeed;
        }
        public void SetWaveAge(float value) {

            waveSpectrum.waveAge = value;
        }
        public float GetWaveAge() {

            return waveSpectrum.waveAge;
        }

        public void SetGridScale(float value) {

            waveSpectrum.gridScale = value;
        }

        /// <summary>
        /// The flag is stored as given, so passing true disables displacements.
        /// </summary>
        public void SetDisplacements(bool disableDisplacement) {
            waveSpectrum.disableDisplacements = disableDisplacement;
        }

        public void SetFourierSize(FOURIER_SIZE fourierSize) {
            waveSpectrum.fourierSize = fourierSize;
        }

        public void SetNumberOfGrids(int numberOfGuids) {
            waveSpectrum.numberOfGrids = numberOfGuids;
        }

        /// <summary>
        /// Gets the grid scale
        /// </summary>
        /// <returns>The grid scale.</returns>
        public float GetGridScale() {

            return waveSpectrum.gridScale;
        }
        #endregion


        #region PlanarReflection
        /// <summary>
        /// Pass-throughs to the PlanarReflection component, with no range checks.
        /// </summary>
        public void SetBlurIterations(int value) {

            planarReflection.blurIterations = value;
        }

        public int GetBlurIterations() {

            return planarReflection.blurIterations;
        }

        public void SetReflectionTint(Color color) {

            planarReflection.reflectionTint = color;
        }

        public Color GetReflectionTint() {

            return planarReflection.reflectionTint;
        }
        public void SetReflectionIntensity(float value) {

            planarReflection.reflectionIntensity = value;
        }
        public float GetReflectionIntensity() {

            return planarReflection.reflectionIntensity;
        }
        public void SetReflectionDistortion(float value) {

            planarReflection.reflectionDistortion = value;
        }
        public float GetReflectionDistortion() {

            return planarReflection.reflectionDistortion;
        }
        /// <summary>
        /// Rebuilds the reflection mask from scratch: it is zeroed, then each layer's mask from
        /// LayerManager is OR-ed in. Layers not in the set are dropped, and an empty set leaves the
        /// mask at 0. Example: masks 0b0010 and 0b1000 combine to 0b1010.
        /// </summary>
        public void SetLayerMask( HashSet<TerrainLayer> _waterLayers) {

            planarReflection.reflectionMask = 0;
            foreach (var ele in _waterLayers) {

                planarReflection.reflectionMask |= LayerManager.Instance.GetMask(ele);
            }
        }
        #endregion


        #region UnderWater
        /// <summary>
        /// Pass-throughs to the UnderWater component and its four modifier objects, one getter and
        /// setter per field.
        /// </summary>
        public void SetAbsorptionR(float value) {

            underWater.absorptionR = value;
        }
        public float GetAbsorptionR() {

            return underWater.absorptionR;
        }
        public void SetAbsorptionG(float value) {

            underWater.absorptionG = value;
        }
        public float GetAbsorptionG() {

            return underWater.absorptionG;
        }
        public void SetAbsorptionB(float value) {

            underWater.absorptionB = value;
        }
        public float GetAbsorptionB() {

            return underWater.absorptionB;
        }
        public void SetAboveAbsModScale(float value) {

            underWater.aboveAbsorptionModifier.scale = value;
        }
        public float GetAboveAbsModScale() {

            return underWater.aboveAbsorptionModifier.scale;
        }
        public void SetAboveAbsModIntensity(float value) {

            underWater.aboveAbsorptionModifier.intensity = value;
        }
        public float GetAboveAbsModIntensity() {

            return underWater.aboveAbsorptionModifier.intensity;
        }
        public void SetAboveAbsModColor(Color color) {

            underWater.aboveAbsorptionModifier.tint = color;
        }
        public Color GetAboveAbsModColor() {

            return underWater.aboveAbsorptionModifier.tint;
        }
        public void SetBelowAbsModScale(float value) {

            underWater.belowAbsorptionModifier.scale = value;
        }

        public float GetBelowAbsModScale() {

            return underWater.belowAbsorptionModifier.scale;
        }
        public void SetBelowAbsModIntensity(float value) {

            underWater.belowAbsorptionModifier.intensity = value;
        }
        public float GetBelowAbsModIntensity() {

            return underWater.belowAbsorptionModifier.intensity;
        }
        public void SetBelowAbsModColor(Color color) {

            underWater.belowAbsorptionModifier.tint = color;
        }
        public Color GetBelowAbsModColor() {

            return underWater.belowAbsorptionModifier.tint;
        }
        public void SetAboveInsModScale(float value) {

            underWater.aboveInscatterModifier.scale = value;
        }

        public float GetAboveInsModScale() {

            return underWater.aboveInscatterModifier.scale;
        }
        public void SetAboveInsModIntensity(float value) {

            underWater.aboveInscatterModifier.intensity = value;
        }

        public float GetAboveInsModIntensity() {

            return underWater.aboveInscatterModifier.intensity;
        }
        public void SetAboveInsModMode(INSCATTER_MODE type) {

            underWater.aboveInscatterModifier.mode = type;
        }

        public INSCATTER_MODE GetAboveInsModMode() {

            return underWater.aboveInscatterModifier.mode;
        }
        public void SetAboveInsModColor(Color color) {

            underWater.aboveInscatterModifier.color = color;
        }

        public Color GetAboveInsModColor() {

            return underWater.aboveInscatterModifier.color;
        }
        public void SetBelowInsModScale(float value) {

            underWater.belowInscatterModifier.scale = value;
        }

        public float GetBelowInsModScale() {

            return underWater.belowInscatterModifier.scale;
        }

        public void SetBelowInsModIntensity(float value) {

            underWater.belowInscatterModifier.intensity = value;
        }

        public float GetBelowInsModIntensity() {

            return underWater.belowInscatterModifier.intensity;
        }
        public void SetBelowInsModMode(INSCATTER_MODE type) {

            underWater.belowInscatterModifier.mode = type;
        }

        public INSCATTER_MODE GetBelowInsModMode() {

            return underWater.belowInscatterModifier.mode;
        }
        public void SetBelowInsModColor(Color color) {

            underWater.belowInscatterModifier.color = color;
        }

        public Color GetBelowInsModColor() {

            return underWater.belowInscatterModifier.color;
        }

        public void SetRefractionIntensity(float value) {

            underWater.refractionIntensity = value;
        }

        public float GetRefractionIntensity() {

            return underWater.refractionIntensity;
        }
        public void SetRefractionDistortion(float value) {

            underWater.refractionDistortion = value;
        }
        public float GetRefractionDistortion() {

            return underWater.refractionDistortion;
        }
        #endregion


        public void ApplyParam() {
        }

        /// <summary>
        /// Pushes the stored WaterParam onto _material. The base and specular colors keep the
        /// material's current alpha, so the alpha of param.baseCol and param.speCol is not used.
        /// The alpha of param.refCol does reach the material, through SetReflectivity.
        /// </summary>
        public void ResetParam() {

            if (param == null)
                return;

            SetBaseColor(param.baseCol);
            SetReflectionColor(param.refCol);
            SetSpecularColor(param.speCol);
            // SetReflectionColor above kept the material's old alpha; this call then replaces that
            // alpha with refCol's alpha.
            SetReflectivity(param.refCol.a);
            SetSpecularLightDirection(param.speLightDir);
            SetWaterTransparency(param.transparency);
        }



        /// <summary>
        /// Only RGB is taken from col. Alpha is read back from the material so that channel stays
        /// unchanged.
        /// </summary>
        public void SetBaseColor(Color col) {
            //不改变透明度
            col.a = GetBaseColor().a;

            _material.SetColor("_BaseColor", col);
        }

        public Color GetBaseColor() {

            return _material.GetColor("_BaseColor");
        }



        /// <summary>
        /// Read-modify-write of the _InvFadeParemeter vector: only x is replaced, and y, z and w
        /// keep their material values.
        /// </summary>
        public void SetWaterTransparency(float value) {
            Vector4 vec = _material.GetVector("_InvFadeParemeter");
            vec.x = value;
            _material.SetVector("_InvFadeParemeter", vec);
        }

        public float GetWaterTransparency() {

            // Reads back only the x component, which is the one SetWaterTransparency writes.
            return _material.GetVector("_InvFadeParemeter").x;
        }


        /// <summary>
        /// As with the base color, alpha is kept from the material, because that channel carries
        /// the reflectivity managed by SetReflectivity.
        /// </summary>
        public void SetReflectionColor(Color col) {
            //不改变反射
            col.a = GetReflectionColor().a;

            _material.SetColor("_ReflectionColor", col);
        }

        public Color GetReflectionColor() {

            return _material.GetColor("_ReflectionColor");
        }


        /// <summary>
        /// Reflectivity lives in the alpha of _ReflectionColor; the RGB part is read back and
        /// written out unchanged.
        /// </summary>
        public void SetReflectivity(float value) {

            Color col = GetReflectionColor();

            col.a = value;

            _material.SetColor("_ReflectionColor", col);
        }

        public float GetReflectivity() {

            return GetReflectionColor().a;
        }


        /// <summary>
        /// Alpha is kept from the material, in the same way as SetBaseColor.
        /// </summary>
        public void SetSpecularColor(Color col) {
            col.a = GetSpecularColor().a;

            _material.SetColor("_SpecularColor", col);
        }

        public Color GetSpecularColor() {

            return _material.GetColor("_SpecularColor");
        }


        /// <summary>
        /// The vector is written as given, with no normalisation.
        /// </summary>
        public void SetSpecularLightDirection(Vector4 vec) {

            _material.SetVector("_WorldLightDir", vec);
        }

        public Vector4 GetSpecularLightDirection() {

            return  _material.GetVector("_WorldLightDir");


        }

        public void SetHeight(float height) {
        }
        /// <summary>
        /// Returns the same value as the WaterLevel getter.
        /// </summary>
        public float GetHeight()
        {
            return _waterLevel;
        }

        /**
         * 判定是否在这个水里
         */
        public bool IsInWater(Vector3 worldPos) {

            // Converts world x and z to cell coordinates by dividing by the terrain unit. It then
            // tests whether z falls inclusively within the stored range of the column at the floor
            // of x, and then the column at the ceiling of x. worldPos.y is ignored. Example: with
            // unit 2, worldPos (5, y, 7) gives x 2.5 and z 3.5; if pool[2] = (1, 4), the floor
            // column matches and the result is true.
            float step = TerrainMap.GetInstance().GetUnit();

            float x = worldPos.x / step;
            float z = worldPos.z / step;

            int xInt = Mathf.FloorToInt(x);
            // When x is a whole number, the floor and the ceiling are equal and the same column is
            // tested twice.
            int xIntCeil = Mathf.CeilToInt(x);
            

            // z is compared unrounded, so against the range (1, 4) a z of 4.0 passes and 4.5
            // fails. Only each column's min and max are stored, so a z between them counts as
            // inside even where that cell is not in _area.
            if (pool.ContainsKey(xInt)) {
                if (z >= pool[xInt].x && z <= pool[xInt].y) {
                    return true;
                }
            }
            if (pool.ContainsKey(xIntCeil)) {
                if (z >= pool[xIntCeil].x && z <= pool[xIntCeil].y) {
                    return true;
                }
            }

            // Reached when neither column exists in the lookup or z lies outside both ranges; an
            // empty lookup always ends here.
            return false;
        }


        /// <summary>
        /// Copies the current component settings into a new AreaWaterParam. Material values,
        /// Fourier size, the displacement flag and the grid count are not part of the snapshot.
        /// InitComponent must have run first.
        /// </summary>
        public AreaWaterParam GetAreaWaterParam() {

            AreaWaterParam areaWaterParam = new AreaWaterParam();

            areaWaterParam._skyColor = ocean.defaultSkyColor;

            areaWaterParam._oceanColor = ocean.defaultOceanColor;

            areaWaterParam._windDir = ocean.windDir;

            areaWaterParam._specularRoughness = ocean.specularRoughness;

            areaWaterParam._specularIntensity = ocean.specularIntensity;

            areaWaterParam._foamIntensity = ocean.foamIntensity;

            areaWaterParam._foamAmount = waveSpectrum.foamAmount;

            areaWaterParam._windSpeed = waveSpectrum.windSpeed;

            areaWaterParam._waveAge = waveSpectrum.waveAge;

            areaWaterParam._gridScale = waveSpectrum.gridScale;

            areaWaterParam._blurIterations = planarReflection.blurIterations;

            areaWaterParam._reflectionTint = planarReflection.reflectionTint;

            areaWaterParam._reflectionIntensity = planarReflection.reflectionIntensity;

            areaWaterParam._reflectionDistortion = planarReflection.reflectionDistortion;

            areaWaterParam._absorptionR = underWater.absorptionR;

            areaWaterParam._absorptionG = underWater.absorptionG;

            areaWaterParam._absorptionB = underWater.absorptionB;

            areaWaterParam._aboveAbsModScale = underWater.aboveAbsorptionModifier.scale;

            areaWaterParam._aboveAbsModIntensity = underWater.aboveAbsorptionModifier.intensity;

            areaWaterParam._aboveAbsModColor = underWater.aboveAbsorptionModifier.tint;

            areaWaterParam._belowAbsModScale = underWater.belowAbsorptionModifier.scale;

            areaWaterParam._belowAbsModIntensity = underWater.belowAbsorptionModifier.intensity;

            areaWaterParam._belowAbsModColor = underWater.belowAbsorptionModifier.tint;

            areaWaterParam._aboveInsModScale = underWater.aboveInscatterModifier.scale;

            areaWaterParam._aboveInsModIntensity = underWater.aboveInscatterModifier.intensity;

            areaWaterParam._aboveInsModColor = underWater.aboveInscatterModifier.color;

            areaWaterParam._aboveInsModMode = underWater.aboveInscatterModifier.mode;

            areaWaterParam._belowInsModScale = underWater.belowInscatterModifier.scale;

            areaWaterParam._belowInsModIntensity = underWater.belowInscatterModifier.intensity;

            areaWaterParam._belowInsModColor = underWater.belowInscatterModifier.color;

            areaWaterParam._belowInsModMode = underWater.belowInscatterModifier.mode;

            areaWaterParam._refractionIntensity = underWater.refractionIntensity;

            areaWaterParam._refractionDistortion = underWater.refractionDistortion;

            return areaWaterParam;

        }

        /// <summary>
        /// Inverse of GetAreaWaterParam: each snapshot field is written back to the same component
        /// field it was read from, so passing in a snapshot restores those settings.
        /// </summary>
        public void SetAreaWaterParam(AreaWaterParam areaWaterParam) {

            ocean.defaultSkyColor = areaWaterParam._skyColor;

            ocean.defaultOceanColor = areaWaterParam._oceanColor;

            ocean.windDir = areaWaterParam._windDir;

            ocean.specularRoughness = areaWaterParam._specularRoughness;

            ocean.specularIntensity = areaWaterParam._specularIntensity;

            ocean.foamIntensity = areaWaterParam._foamIntensity;

            waveSpectrum.foamAmount = areaWaterParam._foamAmount;

            waveSpectrum.windSpeed = areaWaterParam._windSpeed;

            waveSpectrum.waveAge = areaWaterParam._waveAge;

            waveSpectrum.gridScale = areaWaterParam._gridScale;

            planarReflection.blurIterations = areaWaterParam._blurIterations;

            planarReflection.reflectionTint = areaWaterParam._reflectionTint;

            planarReflection.reflectionIntensity = areaWaterParam._reflectionIntensity;

            planarReflection.reflectionDistortion = areaWaterParam._reflectionDistortion;

            underWater.absorptionR = areaWaterParam._absorptionR;

            underWater.absorptionG = areaWaterParam._absorptionG;

            underWater.absorptionB = areaWaterParam._absorptionB;

            underWater.aboveAbsorptionModifier.scale = areaWaterParam._aboveAbsModScale;

            underWater.aboveAbsorptionModifier.intensity = areaWaterParam._aboveAbsModIntensity;

            underWater.aboveAbsorptionModifier.tint = areaWaterParam._aboveAbsModColor;

            underWater.belowAbsorptionModifier.scale = areaWaterParam._belowAbsModScale;

            underWater.belowAbsorptionModifier.intensity = areaWaterParam._belowAbsModIntensity;

            underWater.belowAbsorptionModifier.tint = areaWaterParam._belowAbsModColor;

            underWater.aboveInscatterModifier.scale = areaWaterParam._aboveInsModScale;

            underWater.aboveInscatterModifier.intensity = areaWaterParam._aboveInsModIntensity;

            underWater.aboveInscatterModifier.color = areaWaterParam._aboveInsModColor;

            underWater.aboveInscatterModifier.mode = areaWaterParam._aboveInsModMode;

            underWater.belowInscatterModifier.scale = areaWaterParam._belowInsModScale;

            underWater.belowInscatterModifier.intensity = areaWaterParam._belowInsModIntensity;

            underWater.belowInscatterModifier.color = areaWaterParam._belowInsModColor;

            underWater.belowInscatterModifier.mode = areaWaterParam._belowInsModMode;

            underWater.refractionIntensity = areaWaterParam._refractionIntensity;

            underWater.refractionDistortion = areaWaterParam._refractionDistortion;
            
        }
        /// <summary>
        /// Applies the per-component values stored in WaterInfo through the setters above. Colors
        /// are built from separate R, G and B fields with Unity's three-argument Color constructor,
        /// so their alpha is 1. InitComponent must have run first.
        /// </summary>
        public void InitWithWaterInfo(WaterInfo info) {
            SetAboveAbsModColor(new Color(info.aboveAbsorptionModifierTintR, info.aboveAbsorptionModifierTintG, info.aboveAbsorptionModifierTintB));
            SetAboveAbsModIntensity(info.aboveAbsorptionModifierIntensity);
            SetAboveAbsModScale(info.aboveAbsorptionModifierScale);

            SetAboveInsModColor(new Color(info.aboveInscatterModifierColorR, info.aboveInscatterModifierColorG, info.aboveInscatterModifierColorB));
            SetAboveInsModIntensity(info.aboveInscatterModifierIntensity);
            SetAboveInsModMode(info.aboveInscatterModifierMode);
            SetAboveInsModScale(info.aboveInscatterModifierScale);

            SetAbsorptionB(info.absorptionB);
            SetAbsorptionG(info.absorptionG);
            SetAbsorptionR(info.absorptionR);

            SetBelowAbsModColor(new Color(info.belowAbsorptionModifierTintR, info.belowAbsorptionModifierTintG, info.belowAbsorptionModifierTintB));
            SetBelowAbsModIntensity(info.belowAbsorptionModifierIntensity);
            SetBelowAbsModScale(info.belowAbsorptionModifierScale);

            SetBelowInsModColor(new Color(info.belowInscatterModifierColorR, info.belowInscatterModifierColorG, info.belowInscatterModifierColorB));
            SetBelowInsModIntensity(info.belowInscatterModifierIntensity);
            SetBelowInsModMode(info.belowInscatterModifierMode);
            SetBelowInsModScale(info.belowInscatterModifierScale);

            SetBlurIterations(info.blurIterations);

            SetFoamAmount(info.foamAmount);
            SetFoamIntensity(info.foamIntensity);

            SetGridScale(info.gridScale);

            SetHeight(info.waterLevel);

            SetOceanColor(new Color(info.defaultOceanColR, info.defaultOceanColG, info.defaultOceanColB));

            SetReflectionDistortion(info.reflectionDistortion);
            SetReflectionIntensity(info.reflectionIntensity);
            SetReflectionTint(new Color(info.reflectionTintR, info.reflectionTintG, info.reflectionTintB));

            SetSkyColor(new Color(info.defaultSkyColR, info.defaultSkyColG, info.defaultSkyColB));

            SetSpecularIntensity(info.specularIntensity);
            SetSpecularRoughness(info.specularRoughness);

            SetWaveAge(info.waveAge);

            SetWindSpeed(info.windSpeed);
            SetWingDir(info.windDir);

            SetRefractionIntensity(info.refractionIntensity);
            SetRefractionDistortion(info.refractionDistortion);

        }


        /// <summary>
        /// Column lookup keyed by cell x; each value holds the smallest (in x) and largest (in y)
        /// cell z seen in _area for that column.
        /// </summary>
        readonly Dictionary<int, Vector2i> pool = new Dictionary<int, Vector2i>();
        /// <summary>
        /// 初始化缓存
        /// </summary>
        public void InitPool() {


            // Cleared first so that a rebuild after _area changes does not keep columns from the
            // old area.
            pool.Clear();

            // Example: cells (3,0,5), (3,1,9) and (3,0,2) give pool[3] = (2, 9). Cell y is
            // ignored, duplicate cells leave the range unchanged, and an empty _area leaves the
            // lookup empty.
            foreach (var pos in _area) {

                int xInt = pos.x;
                int zInt = pos.z;

                if (!pool.ContainsKey(xInt)) {

                    // The first cell seen in a column starts a range of just its own z.
                    pool.Add(xInt, new Vector2i(zInt, zInt));
                }
                else {

                    // Widens the column's range to include this z; the Vector2i is then replaced
                    // as a whole.
                    int min = Mathf.Min(pool[xInt].x, zInt);
                    int max = Mathf.Max(pool[xInt].y, zInt);

                    pool[xInt] = new Vector2i(min, max);
                }
            }
        }
    }

    /// <summary>
    /// 水的参数
    /// </summary>
    public class WaterParam
    {
        /// <summary>
        /// Read by AreaWater.ResetParam, which pushes these values onto the water material. The
        /// alpha of refCol becomes the reflectivity, while the alpha of baseCol and speCol is not
        /// used there.
        /// </summary>
        public Color baseCol;
        public Color refCol;
        public Color speCol;
        /// <summary>
        /// Written to the material's _WorldLightDir as given.
        /// </summary>
        public Vector4 speLightDir;
        /// <summary>
        /// Written into the x component of the material's _InvFadeParemeter vector.
        /// </summary>
        public float transparency;

    }

    public class AreaWaterSign
    {

        /// <summary>
        /// Plain data holder pairing two GameObjects with a grid position; it has no behaviour of
        /// its own.
        /// </summary>
        public GameObject _sign;
        public GameObject _waterObj;
        public Vector3i _createPos;
    }


    public class AreaWaterParam
    {
        /// <summary>
        /// Flat snapshot filled by AreaWater.GetAreaWaterParam and read back by SetAreaWaterParam.
        /// Each field maps to exactly one component field in those two methods, so adding a setting
        /// means adding it to both methods or it will not round-trip.
        /// </summary>
        public Color _skyColor;
        public Color _oceanColor;
        public float _windDir;
        public float _specularRoughness;
        public float _specularIntensity;
        public float _foamIntensity;

        public float _foamAmount;

        public float _windSpeed;

        public float _waveAge;

        public float _gridScale;

        public int _blurIterations;

        public Color _reflectionTint;

        public float _reflectionIntensity;

        public float _reflectionDistortion;

        public float _absorptionR;
        public float _absorptionG;
        public float _absorptionB;

        public float _aboveAbsModScale;
        public float _aboveAbsModIntensity;
        public Color _aboveAbsModColor;

        public float _belowAbsModScale;
        public float _belowAbsModIntensity;
        public Color _belowAbsModColor;

        public float _aboveInsModScale;
        public float _aboveInsModIntensity;
        public Color _aboveInsModColor;
        /// <summary>
        /// The above and below modes are copied as enum values alongside their scale, intensity and
        /// color.
        /// </summary>
        public INSCATTER_MODE _aboveInsModMode;

        public float _belowInsModScale;
        public float _belowInsModIntensity;
        public Color _belowInsModColor;
        public INSCATTER_MODE _belowInsModMode;

        /// <summary>
        /// Refraction values here come from the UnderWater component, not from the material.
        /// </summary>
        public float _refractionIntensity;
        public float _refractionDistortion;


        



    }
}
