/*
 * Holds every brush setting of the terrain editor in one shared instance and saves or loads those
 * settings as a JSON text file. Properties and the Add/ReMove helpers change the private fields
 * directly. SaveBrushData copies most fields into a BrushSaveData through GetData and writes it
 * with LitJson, and ReadBrushData parses such a file and copies it back through ReadData. Each
 * persisted setting therefore needs a field in BrushSaveData and a line in both GetData and
 * ReadData. Settings that those two methods skip, such as the blend-material group, the item list
 * and the two public flags, live only in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using LitJson;

namespace VoxelTerrainCore
{
    /// <summary>
    /// Callers share settings through Instance, but every field belongs to an instance, and save
    /// and load read and write the fields of whichever instance they are called on.
    /// </summary>
    public class BrushData
    {
        /// <summary>
        /// The static initializer creates this instance eagerly, so Instance never returns null and
        /// every setting starts at the default written on its field.
        /// </summary>
        private static BrushData _instance = new BrushData();

        public static BrushData Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// This public field has no property, and GetData does not copy it, so it is neither saved
        /// nor restored by a file load.
        /// </summary>
        public bool isSinglePlaner;

        /// <summary>
        /// Int brush settings start at -100 until a caller or a loaded file sets them. Nothing in
        /// this class checks or clamps their range, so any int passes through save and load
        /// unchanged.
        /// </summary>
        private int _buildBrushShape = -100;
        public int BuildBrushShape
        {
            get
            {
                return _buildBrushShape;
            }
            set
            {
                _buildBrushShape = value;
            }
        }

        private int _buildBrushSize = -100;
        public int BuildBrushSize
        {
            get
            {
                return _buildBrushSize;
            }
            set
            {
                _buildBrushSize = value;
            }
        }

        private int _buildBrushStrength = -100;
        public int BuildBrushStrength
        {
            get
            {
                return _buildBrushStrength;
            }
            set
            {
                _buildBrushStrength = value;
            }
        }

        /// <summary>
        /// The dig brush keeps the same shape, size and strength trio as the build brush, plus the
        /// two flags below, and GetData and ReadData copy all five.
        /// </summary>
        private int _digBrushShape = -100;
        public int DigBrushShape
        {
            get
            {
                return _digBrushShape;
            }
            set
            {
                _digBrushShape = value;
            }
        }

        private int _digBrushSize = -100;
        public int DigBrushSize
        {
            get
            {
                return _digBrushSize;
            }
            set
            {
                _digBrushSize = value;
            }
        }

        private int _digBrushStrength = -100;
        public int DigBrushStrength
        {
            get
            {
                return _digBrushStrength;
            }
            set
            {
                _digBrushStrength = value;
            }
        }

        /// <summary>
        /// This field is exposed by DigBrushNoPenetra further down. The property right after it,
        /// IsLockSurface, reads and writes _isLockSurface, which is declared below it, so each
        /// property still maps to the field of its own name.
        /// </summary>
        private bool _digBrushNoPenetra = false;
        public bool IsLockSurface
        {
            get
            {
                return _isLockSurface;
            }
            set
            {
                _isLockSurface = value;
            }
        }

        private bool _isLockSurface = false;
        public bool DigBrushNoPenetra
        {
            get
            {
                return _digBrushNoPenetra;
            }
            set
            {
                _digBrushNoPenetra = value;
            }
        }

        /// <summary>
        /// The smooth brush has only size and strength, with no shape setting.
        /// </summary>
        private int _smoothBrushSize = -100;
        public int SmoothBrushSize
        {
            get
            {
                return _smoothBrushSize;
            }
            set
            {
                _smoothBrushSize = value;
            }
        }

        private int _smoothBrushStrength = -100;
        public int SmoothBrushStrength
        {
            get
            {
                return _smoothBrushStrength;
            }
            set
            {
                _smoothBrushStrength = value;
            }
        }

        /// <summary>
        /// Material brush settings, including Transparent, Lev1 and Lev2, are plain ints that are
        /// stored and reloaded exactly as given.
        /// </summary>
        private int _materialBrushShape = -100;
        public int MaterialBrushShape
        {
            get
            {
                return _materialBrushShape;
            }
            set
            {
                _materialBrushShape = value;
            }
        }

        private int _materialBrushSize = -100;
        public int MaterialBrushSize
        {
            get
            {
                return _materialBrushSize;
            }
            set
            {
                _materialBrushSize = value;
            }
        }

        private int _materialBrushTransparent = -100;
        public int MaterialBrushTransparent
        {
            get
            {
                return _materialBrushTransparent;
            }
            set
            {
                _materialBrushTransparent = value;
            }
        }

        private int _materialBrushLev1 = -100;
        public int MaterialBrushLev1
        {
            get
            {
                return _materialBrushLev1;
            }
            set
            {
                _materialBrushLev1 = value;
            }
        }

        private int _materialBrushLev2 = -100;
        public int MaterialBrushLev2
        {
            get
            {
                return _materialBrushLev2;
            }
            set
            {
                _materialBrushLev2 = value;
            }
        }

        /// <summary>
        /// Decoration settings start from 0, false or 2 rather than from -100.
        /// </summary>
        private int _randomDecorationType = 0;
        public int RandomDecorationType
        {
            get
            {
                return _randomDecorationType;
            }
            set
            {
                _randomDecorationType = value;
            }
        }

        /// <summary>
        /// This list has no setter, so callers change its contents through the three methods below
        /// or through the returned list itself. ReadData still replaces the whole list with the
        /// loaded one, so a reference taken before a load no longer matches the field afterwards.
        /// </summary>
        List<string> _randomDecorationGuid = new List<string>();
        public List<string> RandomDecorationGuid
        {
            get
            {
                return _randomDecorationGuid;
            }
        }
        /// <summary>
        /// A guid that is already present is skipped, so this method never creates duplicates:
        /// adding "a" twice leaves one entry.
        /// </summary>
        public void AddRandomDecorationGuid(string guid)
        {
            if (!_randomDecorationGuid.Contains(guid))
            {
                _randomDecorationGuid.Add(guid);
            }
        }

        /// <summary>
        /// Removing a guid that is absent leaves the list unchanged.
        /// </summary>
        public void ReMoveRandomDecorationGuid(string guid)
        {
            if (_randomDecorationGuid.Contains(guid))
            {
                _randomDecorationGuid.Remove(guid);
            }
        }

        /// <summary>
        /// The list is cleared in place rather than replaced, so references handed out earlier also
        /// see it empty. The null check covers ReadData having stored a null list from the loaded
        /// data.
        /// </summary>
        public void ReMoveAllRandomDecorationGuid()
        {
            if (_randomDecorationGuid != null)
            {
                _randomDecorationGuid.Clear();
            }
        }

        /// <summary>
        /// The page index is stored and saved as given, and nothing here checks it against any page
        /// count.
        /// </summary>
        private int _randomDecPageIndex = 0;
        public int RandomDecPageIndex
        {
            get
            {
                return _randomDecPageIndex;
            }
            set
            {
                _randomDecPageIndex = value;
            }
        }

        private bool _randomDecDirToNormal = false;
        public bool RandomDecDirToNormal
        {
            get
            {
                return _randomDecDirToNormal;
            }
            set
            {
                _randomDecDirToNormal = value;
            }
        }

        /// <summary>
        /// Density defaults to 2 and is saved. The public isCanPlantMainDec declared next is a
        /// field without a property, and GetData does not copy it.
        /// </summary>
        private int _randomDecorationDensity = 2;
        public bool isCanPlantMainDec = true;
        public int RandomDecorationDensity
        {
            get
            {
                return _randomDecorationDensity;
            }
            set
            {
                _randomDecorationDensity = value;
            }
        }

        private bool _isRandomDecScale = false;
        public bool IsRandomDecScale
        {
            get
            {
                return _isRandomDecScale;
            }
            set
            {
                _isRandomDecScale = value;
            }
        }

        private bool _isRandomDecRotate = false;
        public bool IsRandomDecRotate
        {
            get
            {
                return _isRandomDecRotate;
            }
            set
            {
                _isRandomDecRotate = value;
            }
        }

        private bool _isRandomDecClear = false;
        public bool IsRandomDecClear
        {
            get
            {
                return _isRandomDecClear;
            }
            set
            {
                _isRandomDecClear = value;
            }
        }

        private bool _allRandomDecSelect = false;
        public bool AllRandomDecSelect
        {
            get
            {
                return _allRandomDecSelect;
            }
            set
            {
                _allRandomDecSelect = value;
            }
        }

        private bool _combineDecChooseMainMaterial = false;
        public bool CombineDecChooseMainMaterial
        {
            get
            {
                return _combineDecChooseMainMaterial;
            }
            set
            {
                _combineDecChooseMainMaterial = value;
            }
        }

        private bool _combineDecChooseAuxiliaryMaterial = false;
        public bool CombineDecChooseAuxiliaryMaterial
        {
            get
            {
                return _combineDecChooseAuxiliaryMaterial;
            }
            set
            {
                _combineDecChooseAuxiliaryMaterial = value;
            }
        }

        /// <summary>
        /// Unlike RandomDecorationGuid, this list has a setter, so callers can swap in another
        /// list, and GetData saves whichever list is current at the time.
        /// </summary>
        private List<string> _combineDecMainGuid = new List<string>();
        public List<string> CombineDecMainGuid
        {
            get
            {
                return _combineDecMainGuid;
            }
            set
            {
                _combineDecMainGuid = value;
            }
        }
        /// <summary>
        /// This uses the same duplicate rule as AddRandomDecorationGuid, applied only to the main
        /// list. The auxiliary list is separate, so one guid may sit in both lists.
        /// </summary>
        public void AddCombineDecMainGuid(string guid)
        {
            if (!_combineDecMainGuid.Contains(guid))
            {
                _combineDecMainGuid.Add(guid);
            }
        }

        public void ReMoveCombineDecMainGuid(string guid)
        {
            if (_combineDecMainGuid.Contains(guid))
            {
                _combineDecMainGuid.Remove(guid);
            }
        }

        /// <summary>
        /// The auxiliary list follows the main list's rules, with its own setter and its own add
        /// and remove helpers below.
        /// </summary>
        private List<string> _combineDecAuxiliaryGuid = new List<string>();
        public List<string> CombineDecAuxiliaryGuid
        {
            get
            {
                return _combineDecAuxiliaryGuid;
            }
            set
            {
                _combineDecAuxiliaryGuid = value;
            }
        }
        public void AddCombineDecAuxiliaryGuid(string guid)
        {
            if (!_combineDecAuxiliaryGuid.Contains(guid))
            {
                _combineDecAuxiliaryGuid.Add(guid);
            }
        }

        public void ReMoveCombineDecAuxiliaryGuid(string guid)
        {
            if (_combineDecAuxiliaryGuid.Contains(guid))
            {
                _combineDecAuxiliaryGuid.Remove(guid);
            }
        }

        /// <summary>
        /// The texture id is unsigned and defaults to 0, and it is saved alongside the material
        /// count settings.
        /// </summary>
        private uint _materialTerraTextureID = 0;
        public uint MaterialTerraTextureID
        {
            get
            {
                return _materialTerraTextureID;
            }
            set
            {
                _materialTerraTextureID = value;
            }
        }

        /// <summary>
        /// This value defaults to 12. The class only stores it, and the MatCountLimit flag beside
        /// it is a separate value; both are saved and loaded.
        /// </summary>
        private int _matLimitCount = 12;
        public int MatLimitCount
        {
            get { return _matLimitCount; }
            set { _matLimitCount = value; }
        }

        private bool _matCountLimit = false;
        public bool MatCountLimit
        {
            get
            {
                return _matCountLimit;
            }
            set
            {
                _matCountLimit = value;
            }
        }

        /// <summary>
        /// GetData does not copy the blend-material group (this flag, the two face ids and the
        /// name), so a file load leaves these values as they were.
        /// </summary>
        private bool _isBlendMaterial = false;
        public bool IsBlendMaterial
        {
            get
            {
                return _isBlendMaterial;
            }
            set
            {
                _isBlendMaterial = value;
            }
        }

        private uint _materialSurfaceID = 0;//指定表面材质
        public uint MaterialSurfaceID
        {
            get
            {
                return _materialSurfaceID;
            }
            set
            {
                _materialSurfaceID = value;
            }
        }

        private uint _materialSidefaceID = 0;//指定侧面材质
        public uint MaterialSidefaceID
        {
            get
            {
                return _materialSidefaceID;
            }
            set
            {
                _materialSidefaceID = value;
            }
        }

        /// <summary>
        /// The name starts as an empty string, not null.
        /// </summary>
        private string _blendMaterialName = "";
        public string BlendMaterialName
        {
            get { return _blendMaterialName; }
            set { _blendMaterialName = value; }
        }

        

        /// <summary>
        /// The HorFlatten and SurFlatten groups each carry shape, size, strength and height, all
        /// starting at -100 and all saved and loaded field by field.
        /// </summary>
        private int _horFlattenBrushShape = -100;
        public int HorFlattenBrushShape
        {
            get
            {
                return _horFlattenBrushShape;
            }
            set
            {
                _horFlattenBrushShape = value;
            }
        }

        private int _horFlattenBrushSize = -100;
        public int HorFlattenBrushSize
        {
            get
            {
                return _horFlattenBrushSize;
            }
            set
            {
                _horFlattenBrushSize = value;
            }
        }

        private int _horFlattenBrushStrength = -100;
        public int HorFlattenBrushStrength
        {
            get
            {
                return _horFlattenBrushStrength;
            }
            set
            {
                _horFlattenBrushStrength = value;
            }
        }

        private int _horFlattenBrushHeight = -100;
        public int HorFlattenBrushHeight
        {
            get
            {
                return _horFlattenBrushHeight;
            }
            set
            {
                _horFlattenBrushHeight = value;
            }
        }

        private int _surFlattenBrushShape = -100;
        public int SurFlattenBrushShape
        {
            get
            {
                return _surFlattenBrushShape;
            }
            set
            {
                _surFlattenBrushShape = value;
            }
        }

        private int _surFlattenBrushSize = -100;
        public int SurFlattenBrushSize
        {
            get
            {
                return _surFlattenBrushSize;
            }
            set
            {
                _surFlattenBrushSize = value;
            }
        }

        private int _surFlattenBrushStrength = -100;
        public int SurFlattenBrushStrength
        {
            get
            {
                return _surFlattenBrushStrength;
            }
            set
            {
                _surFlattenBrushStrength = value;
            }
        }

        private int _surFlattenBrushHeight = -100;
        public int SurFlattenBrushHeight
        {
            get
            {
                return _surFlattenBrushHeight;
            }
            set
            {
                _surFlattenBrushHeight = value;
            }
        }

        /// <summary>
        /// The roughen, eronsion and rigidity brushes have size and strength only. Eronsion adds a
        /// lock flag, which is saved too.
        /// </summary>
        private int _roughenBrushSize = -100;
        public int RoughenBrushSize
        {
            get
            {
                return _roughenBrushSize;
            }
            set
            {
                _roughenBrushSize = value;
            }
        }

        private int _roughenBrushStrength = -100;
        public int RoughenBrushStrength
        {
            get
            {
                return _roughenBrushStrength;
            }
            set
            {
                _roughenBrushStrength = value;
            }
        }

        private int _eronsionBrushSize = -100;
        public int EronsionBrushSize
        {
            get
            {
                return _eronsionBrushSize;
            }
            set
            {
                _eronsionBrushSize = value;
            }
        }

        private int _eronsionBrushStrength = -100;
        public int EronsionBrushStrength
        {
            get
            {
                return _eronsionBrushStrength;
            }
            set
            {
                _eronsionBrushStrength = value;
            }
        }

        private bool _eronsionBrushLock = false;
        public bool EronsionBrushLock
        {
            get
            {
                return _eronsionBrushLock;
            }
            set
            {
                _eronsionBrushLock = value;
            }
        }

        private int _rigidityBrushSize = -100;
        public int RigidityBrushSize
        {
            get
            {
                return _rigidityBrushSize;
            }
            set
            {
                _rigidityBrushSize = value;
            }
        }

        private int _rigidityBrushStrength = -100;
        public int RigidityBrushStrength
        {
            get
            {
                return _rigidityBrushStrength;
            }
            set
            {
                _rigidityBrushStrength = value;
            }
        }



        /// <summary>
        /// The item list is not part of BrushSaveData, so SaveBrushData never writes it and
        /// ReadBrushData never replaces it. The setter can swap in another list.
        /// </summary>
        List<BrushItemData> _itemData = new List<BrushItemData>();
        public List<BrushItemData> ItemData
        {
            get
            {
                return _itemData;
            }
            set
            {
                _itemData = value;
            }
        }

        /// <summary>
        /// This method builds the snapshot first, then makes sure the folder exists, then creates
        /// or overwrites &lt;fileName&gt;.txt in that folder with one line of JSON. For fileName
        /// "Default", the file is streamingAssetsPath +
        /// "/VoxelTerrainConfig/Data/BrushData/Default.txt". Errors while creating or writing the
        /// file are logged and not rethrown, so callers get no sign of failure. An error from
        /// CreateDirectory happens outside the try and does propagate.
        /// </summary>
        public void SaveBrushData(string fileName)
        {
            BrushSaveData data = GetData();

            string path = UnityEngine.Application.streamingAssetsPath + "/VoxelTerrainConfig/Data/BrushData";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            path = path + "/" + fileName + ".txt";
            // CreateText creates the file or truncates an existing one, so a save replaces the
            // previous contents entirely.
            FileInfo fileInfo = new FileInfo(path);
            try
            {
                using (StreamWriter sw = fileInfo.CreateText())
                {
                    // ToJson runs after the file has been truncated, so if it throws, the file is
                    // left empty.
                    string jsonString = JsonMapper.ToJson(data);
                    sw.WriteLine(jsonString);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e);
                UnityEngine.Debug.LogError("brushData file save failed");
            }

        }

        /// <summary>
        /// This method builds the same path as SaveBrushData, and a missing file leaves every
        /// setting unchanged. A present file is read whole, parsed and copied in through ReadData.
        /// Parse errors are not caught here and reach the caller.
        /// </summary>
        public void ReadBrushData(string fileName)
        {
            string filePath = UnityEngine.Application.streamingAssetsPath + "/VoxelTerrainConfig/Data/BrushData/" + fileName + ".txt";
            if (File.Exists(filePath))
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    string jsonString = sr.ReadToEnd();
                    BrushSaveData data = JsonMapper.ToObject<BrushSaveData>(jsonString);
                    ReadData(data);
                }
            }
        }

        /// <summary>
        /// The three lists go into the snapshot as the same objects the fields hold, not as copies.
        /// This is harmless for SaveBrushData, which serializes the snapshot immediately.
        /// </summary>
        private BrushSaveData GetData()
        {
            return new BrushSaveData()
            {
                buildBrushShape = _buildBrushShape,
                buildBrushSize = _buildBrushSize,
                buildBrushStrength = _buildBrushStrength,

                digBrushShape = _digBrushShape,
                digBrushSize = _digBrushSize,
                digBrushStrength = _digBrushStrength,
                digBrushNoPenetra = _digBrushNoPenetra,
                isLockSurface = _isLockSurface,

                smoothBrushSize = _smoothBrushSize,
                smoothBrushStrength = _smoothBrushStrength,

                materialBrushShape = _materialBrushShape,
                materialBrushSize = _materialBrushSize,
                materialBrushTransparent = _materialBrushTransparent,
                materialBrushLev1 = _materialBrushLev1,
                materialBrushLev2 = _materialBrushLev2,

                randomDecorationType = _randomDecorationType,
                randomDecorationGuid = _randomDecorationGuid,
                randomDecPageIndex = _randomDecPageIndex,
                randomDecDirToNormal = _randomDecDirToNormal,
                randomDecorationDensity = _randomDecorationDensity,

                isRandomDecScale = _isRandomDecScale,
                isRandomDecRotate = _isRandomDecRotate,
                isRandomDecClear = _isRandomDecClear,
                allRandomDecSelect = _allRandomDecSelect,
                combineDecChooseMainMaterial = _combineDecChooseMainMaterial,
                combineDecChooseAuxiliaryMaterial = _combineDecChooseAuxiliaryMaterial,
                combineDecMainGuid = _combineDecMainGuid,
                combineDecAuxiliaryGuid = _combineDecAuxiliaryGuid,

                materialTerraTextureID = _materialTerraTextureID,
                matLimitCount = _matLimitCount,
                matCountLimit = _matCountLimit,
                

                horFlattenBrushShape = _horFlattenBrushShape,
                horFlattenBrushSize = _horFlattenBrushSize,
                horFlattenBrushStrength = _horFlattenBrushStrength,
                horFlattenBrushHeight = _horFlattenBrushHeight,

                surFlattenBrushShape = _surFlattenBrushShape,
                surFlattenBrushSize = _surFlattenBrushSize,
                surFlattenBrushStrength = _surFlattenBrushStrength,
                surFlattenBrushHeight = _surFlattenBrushHeight,

                roughenBrushSize = _roughenBrushSize,
                roughenBrushStrength = _roughenBrushStrength,

                eronsionBrushSize = _eronsionBrushSize,
                eronsionBrushStrength = _eronsionBrushStrength,
                eronsionBrushLock = _eronsionBrushLock,

                rigidityBrushSize = _rigidityBrushSize,
                rigidityBrushStrength = _rigidityBrushStrength
            };
        }

        /// <summary>
        /// Every persisted field is overwritten, and the three list fields end up pointing at the
        /// deserialized lists. Any field the parsed data leaves unset keeps BrushSaveData's type
        /// default (0, false or null), which then replaces the current value instead of the -100
        /// defaults.
        /// </summary>
        private void ReadData(BrushSaveData data)
        {
            _buildBrushShape = data.buildBrushShape;
            _buildBrushSize = data.buildBrushSize;
            _buildBrushStrength = data.buildBrushStrength;

            _digBrushShape = data.digBrushShape;
            _digBrushSize = data.digBrushSize;
            _digBrushStrength = data.digBrushStrength;
            _digBrushNoPenetra = data.digBrushNoPenetra;
            _isLockSurface = data.isLockSurface;


            _smoothBrushSize = data.smoothBrushSize;
            _smoothBrushStrength = data.smoothBrushStrength;


            _materialBrushShape = data.materialBrushShape;
            _materialBrushSize = data.materialBrushSize;
            _materialBrushTransparent = data.materialBrushTransparent;
            _materialBrushLev1 = data.materialBrushLev1;
            _materialBrushLev2 = data.materialBrushLev2;


            _randomDecorationType = data.randomDecorationType;
            _randomDecorationGuid = data.randomDecorationGuid;
            _randomDecPageIndex = data.randomDecPageIndex;
            _randomDecDirToNormal = data.randomDecDirToNormal;
            _randomDecorationDensity = data.randomDecorationDensity;

            _isRandomDecScale = data.isRandomDecScale;
            _isRandomDecRotate = data.isRandomDecRotate;
            _isRandomDecClear = data.isRandomDecClear;
            _allRandomDecSelect = data.allRandomDecSelect;
            _combineDecChooseMainMaterial = data.combineDecChooseMainMaterial;
            _combineDecChooseAuxiliaryMaterial = data.combineDecChooseAuxiliaryMaterial;
            _combineDecMainGuid = data.combineDecMainGuid;
            _combineDecAuxiliaryGuid = data.combineDecAuxiliaryGuid;

            _materialTerraTextureID = data.materialTerraTextureID;
            _matCountLimit = data.matCountLimit;
            _matLimitCount = data.matLimitCount;


            _horFlattenBrushShape = data.horFlattenBrushShape;
            _horFlattenBrushSize = data.horFlattenBrushSize;
            _horFlattenBrushStrength = data.horFlattenBrushStrength;
            _horFlattenBrushHeight = data.horFlattenBrushHeight;

            _surFlattenBrushShape = data.surFlattenBrushShape;
            _surFlattenBrushSize = data.surFlattenBrushSize;
            _surFlattenBrushStrength = data.surFlattenBrushStrength;
            _surFlattenBrushHeight = data.surFlattenBrushHeight;

            _roughenBrushSize = data.roughenBrushSize;
            _roughenBrushStrength = data.roughenBrushStrength;

            _eronsionBrushSize = data.eronsionBrushSize;
            _eronsionBrushStrength = data.eronsionBrushStrength;
            _eronsionBrushLock = data.eronsionBrushLock;

            _rigidityBrushSize = data.rigidityBrushSize;
            _rigidityBrushStrength = data.rigidityBrushStrength;

        }
    }

    /// <summary>
    /// Preserve keeps this type in builds, since JsonMapper.ToObject creates it through reflection.
    /// Its field names are the JSON keys, so renaming a field stops older files from filling it.
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    public class BrushSaveData
    {
        public int buildBrushShape;
        public int buildBrushSize;
        public int buildBrushStrength;

        public int digBrushShape;
        public int digBrushSize;
        public int digBrushStrength;
        public bool digBrushNoPenetra;
        public bool isLockSurface;

        public int smoothBrushSize;
        public int smoothBrushStrength;

        public int materialBrushShape;
        public int materialBrushSize;
        public int materialBrushTransparent;
        public int materialBrushLev1;
        public int materialBrushLev2;

        public int randomDecorationType;
        public List<string> randomDecorationGuid;
        public int randomDecPageIndex;
        public bool randomDecDirToNormal;
        public int randomDecorationDensity;

        public bool isRandomDecScale;
        public bool isRandomDecRotate;
        public bool isRandomDecClear;
        public bool allRandomDecSelect;
        public bool combineDecChooseMainMaterial;
        public bool combineDecChooseAuxiliaryMaterial;
        public List<string> combineDecMainGuid;
        public List<string> combineDecAuxiliaryGuid;

        public uint materialTerraTextureID;
        public int matLimitCount;
        public bool matCountLimit;

        public int horFlattenBrushShape;
        public int horFlattenBrushSize;
        public int horFlattenBrushStrength;
        public int horFlattenBrushHeight;

        public int surFlattenBrushShape;
        public int surFlattenBrushSize;
        public int surFlattenBrushStrength;
        public int surFlattenBrushHeight;

        public int roughenBrushSize;
        public int roughenBrushStrength;

        public int eronsionBrushSize;
        public int eronsionBrushStrength;
        public bool eronsionBrushLock;

        public int rigidityBrushSize;
        public int rigidityBrushStrength;
    }

    /// <summary>
    /// This is a plain record for one brush entry in ItemData, and it is not part of the saved
    /// data.
    /// </summary>
    public class BrushItemData
    {
        public int type;
        public int size;
        public int strength;//笔刷强度
        public int height;//被夷平笔刷高度
        public int shape;//形状

        /// <summary>
        /// The material and face ids are unsigned, matching the uint ids held in BrushData.
        /// </summary>
        public uint materialID;
        public string materialName;
        public int materialLev1;
        public int materialLev2;

        //精细插值笔刷锁定地表高度
        public bool isLockSurface;
        //洞穴笔刷不允许穿透其他非洞穴内体素
        public bool digBrushNoPenetra;
        //侵蚀笔刷岩石侧壁锁定
        public bool eronsionBrushLock;
        //大世界材质混合项
        public bool isBlendMaterial;
        public uint materialSurfaceID;
        public uint materialSidefaceID;
        //修改的球体材质大小
        public bool textAction;
    }
}
