/*
 * A pool of IDynamicObject wrappers of one type. The wrapper type is created by reflection and
 * given param through Create; callers see only the wrapped object (GetInnerObject) and hand that
 * back to FreeObject. initcount wrappers are made up front; capacity caps the wrappers alive at
 * once, free and active together. A wrapper that is no longer valid is released, not reused.
 */
using System;
using System.Collections.Generic;

namespace VoxelTerrainCore
{
    public class ObjectPool
    {
        private readonly Type _type;
        private readonly object _param;
        private readonly int _capacity;
        private readonly Stack<IDynamicObject> _freeObjects = new Stack<IDynamicObject>();
        private readonly Dictionary<object, IDynamicObject> _activeObjects =
            new Dictionary<object, IDynamicObject>(ReferenceEqualityComparer.Instance);

        public ObjectPool(Type type, object param, int initcount, int capacity)
        {
            _type = type;
            _param = param;
            _capacity = capacity;
            for (int i = 0; i < initcount && i < capacity; i++)
            {
                _freeObjects.Push(CreateObject());
            }
        }

        public int FreeCount
        {
            get { return _freeObjects.Count; }
        }

        public int ActiveCount
        {
            get { return _activeObjects.Count; }
        }

        public object GetOne()
        {
            IDynamicObject dynamicObject = null;
            while (_freeObjects.Count > 0)
            {
                dynamicObject = _freeObjects.Pop();
                if (dynamicObject.IsValidate())
                {
                    break;
                }
                dynamicObject.Release();
                dynamicObject = null;
            }
            if (dynamicObject == null)
            {
                if (_activeObjects.Count >= _capacity)
                {
                    throw new InvalidOperationException("ObjectPool is full: " + _capacity + " objects of " + _type.Name + " are in use.");
                }
                dynamicObject = CreateObject();
            }
            object inner = dynamicObject.GetInnerObject();
            _activeObjects[inner] = dynamicObject;
            return inner;
        }

        public void FreeObject(object obj)
        {
            IDynamicObject dynamicObject;
            if (obj == null || !_activeObjects.TryGetValue(obj, out dynamicObject))
            {
                return;
            }
            _activeObjects.Remove(obj);
            if (dynamicObject.IsValidate())
            {
                _freeObjects.Push(dynamicObject);
            }
            else
            {
                dynamicObject.Release();
            }
        }

        private IDynamicObject CreateObject()
        {
            IDynamicObject dynamicObject = (IDynamicObject)Activator.CreateInstance(_type, true);
            dynamicObject.Create(_param);
            return dynamicObject;
        }
    }
}
