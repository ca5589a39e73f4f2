/*
 * Holds one decoration's placement, pool key (Guid), ID and parent transform. ShowObject takes a
 * GameObject from the shared DecorationObjectPool, and the hide methods give it back. The
 * InEditing flag only affects HideObjectAnsy.
 */
using UnityEngine;

namespace VoxelTerrainCore
{
	public class DecorationObject
	{
        public DecorationPlaceInfo PlaceInfo;
		public GameObject Object;
		public Transform ObjectParent;

		public string Guid;
		public int ID;

        public bool IsMainMaterialDecoration;

        /// <summary>
        /// While true, HideObjectAnsy keeps the current object, but HideObject still releases it.
        /// </summary>
        private bool _isInEditing = false;
        public bool InEditing
        {
            get
            {
                return _isInEditing;
            }
            set
            {
                _isInEditing = value;
            }
        }

		public DecorationObject(DecorationPlaceInfo placeInfo, string guid, Transform objectParent, int id)
		{
            PlaceInfo = placeInfo;
			ObjectParent = objectParent;
			Guid = guid;
			ID = id;
		}

		public void ShowObject()
		{
			// The null check means repeated calls while shown do not take extra objects from the
			// pool.
			if(Object == null)
				CreateObject();
		}

		public void HideObjectAnsy()
		{
			if(_isInEditing)
				return;

			if (Object != null)
			{
                DecorationObjectPool.GetInstance().FreeOne(Guid, Object);
				// Clearing the reference after freeing lets the next ShowObject fetch a fresh
				// instance and stops this wrapper from touching the pooled one again.
				Object = null;
			}
		}


		public void HideObject()
		{
			if (Object != null)
			{
                DecorationObjectPool.GetInstance().FreeOne(Guid, Object);
				Object = null;
			}
		}

		public void CreateObject()
		{
			// If there is no parent, nothing is fetched and Object stays null.
			if(ObjectParent != null)
			{
                Object = DecorationObjectPool.GetInstance().GetOne(Guid);
                if (Object != null)
                {
					// The local values are set first, and SetParent with worldPositionStays false
					// keeps them as local values relative to ObjectParent.
					Object.transform.localPosition = PlaceInfo.Position;
					Object.transform.localRotation = PlaceInfo.Rotate;
					Object.transform.localScale = PlaceInfo.Scale;
					Object.transform.SetParent(ObjectParent, false);
                }
			}
		}

        /// <summary>
        /// Recurses down to the leaves, so only objects without children get the new layer, and
        /// parent objects keep their own.
        /// </summary>
        private void SetGameObjectLayer(GameObject obj, int nLayer)
        {
            int nNum = obj.transform.childCount;
            if (nNum <= 0)
            {
                obj.layer = nLayer;
                return;
            }
            for (int i = 0; i < nNum; i++)
            {
                SetGameObjectLayer(obj.transform.GetChild(i).gameObject, nLayer);
            }
        }
	}
}
