/*
 * Holds a position, a scale, a y-axis rotation, a flag, a guid and a template reference. The copy
 * constructor copies each of these six fields from another instance.
 */
namespace VoxelTerrainCore {
    using UnityEngine;

    public class VRViewData_UnRedo {
        public Vector3 Position;
        public Vector3 Scale;
        public float nRotate_y;

        public bool isYj; //是否是原件
        public string CurGuid;
        public TemplateInfo CurTemplateInfo;

        public VRViewData_UnRedo() {
        }

        public VRViewData_UnRedo(VRViewData_UnRedo data) {
            this.Position = data.Position;
            this.Scale = data.Scale;
            this.nRotate_y = data.nRotate_y;
            this.isYj = data.isYj;
            this.CurGuid = data.CurGuid;
            this.CurTemplateInfo = data.CurTemplateInfo;
        }
    }
}
