/*
 * Holds one texture layer's settings: asset guid, name, tiling, offset, rotation, RGB tint and
 * facing binding, stored as separate floats rather than Vector2 or Color values. The main
 * constructor, the copy constructor and Set each assign the same eleven fields, so a new field
 * must be added to all three. Clone goes through the copy constructor. ToString shows only the
 * facing binding.
 */
namespace VoxelTerrainCore.AutoCreateTerrain
{
    using UnityEngine;

    public class TextureParams
    {
        private const int START_TEXTUREPARAMS_INDEX = 0;
        private const int MAX_TEXTUREPARAMS_INDEX = 0x270f;
        public string TextureName;
        /// <summary>
        /// Starts at -1 and no constructor or Set assigns it, so a clone always holds -1 whatever
        /// the source had.
        /// </summary>
        public int TextureIndex = -1;
        public string TextureJsonGuid;
        public float tillingX;
        public float tillingY;
        public float offsetX;
        public float offsetY;
        public float rotation;
        public float colorR;
        public float colorG;
        public float colorB;
        public BindToward TextureBindToward;

        /// <summary>
        /// Only r, g and b are kept; the color's alpha is dropped.
        /// </summary>
        public TextureParams(string textureJsonGuid, string textureName, Vector2 tilling, Vector2 offset, float rotation, Color color, BindToward textureBindToward = BindToward.None)
        {
            this.TextureJsonGuid = textureJsonGuid;
            this.TextureName = textureName;
            this.tillingX = tilling.x;
            this.tillingY = tilling.y;
            this.offsetX = offset.x;
            this.offsetY = offset.y;
            this.rotation = rotation;
            this.colorR = color.r;
            this.colorG = color.g;
            this.colorB = color.b;
            this.TextureBindToward = textureBindToward;
        }

        /// <summary>
        /// Copies the same eleven fields as the main constructor; TextureIndex is left at -1.
        /// </summary>
        public TextureParams(TextureParams textureParams)
        {
            this.TextureJsonGuid = textureParams.TextureJsonGuid;
            this.TextureName = textureParams.TextureName;
            this.tillingX = textureParams.tillingX;
            this.tillingY = textureParams.tillingY;
            this.offsetX = textureParams.offsetX;
            this.offsetY = textureParams.offsetY;
            this.rotation = textureParams.rotation;
            this.colorR = textureParams.colorR;
            this.colorG = textureParams.colorG;
            this.colorB = textureParams.colorB;
            this.TextureBindToward = textureParams.TextureBindToward;
        }

        public TextureParams Clone()
        {
            return new TextureParams(this);
        }

        /// <summary>
        /// Overwrites the fields in place, so every holder of this object sees the new values;
        /// TextureIndex keeps its current value.
        /// </summary>
        public void Set(string textureJsonGuid, string textureName, Vector2 tilling, Vector2 offset, float rotation, Color color, BindToward textureBindToward = BindToward.None)
        {
            this.TextureJsonGuid = textureJsonGuid;
            this.TextureName = textureName;
            this.tillingX = tilling.x;
            this.tillingY = tilling.y;
            this.offsetX = offset.x;
            this.offsetY = offset.y;
            this.rotation = rotation;
            this.colorR = color.r;
            this.colorG = color.g;
            this.colorB = color.b;
            this.TextureBindToward = textureBindToward;
        }

        /// <summary>
        /// Gives a one-character label per facing, the same mapping DecorationParams uses; a value
        /// outside the five cases gives an empty string.
        /// </summary>
        private string BindTowardToString(BindToward bindToward)
        {
            string result = "";
            switch (bindToward)
            {
                case BindToward.East:
                    {
                        result = "东";
                        break;
                    }

                case BindToward.West:
                    {
                        result = "西";
                        break;
                    }

                case BindToward.South:
                    {
                        result = "南";
                        break;
                    }

                case BindToward.North:
                    {
                        result = "北";
                        break;
                    }

                case BindToward.None:
                    {
                        result = "无";
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// The text holds only the facing label, none of the tiling, offset, rotation or color
        /// values.
        /// </summary>
        public override string ToString()
        {
            return ("朝向绑定: " + this.BindTowardToString(this.TextureBindToward));
        }
    }
}
