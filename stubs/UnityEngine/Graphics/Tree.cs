// Stand-in for UnityEngine.Tree: the component that marks a tree made with Unity's tree tools; it holds no data here.
namespace UnityEngine
{
    public sealed class Tree : Component
    {
    }
}
