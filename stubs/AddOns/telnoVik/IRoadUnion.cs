// Stands in for the telnoVik road builder's IRoadUnion and IRoadBuildData: a node's union of roads and the data a mesh is built into.
namespace telnoVik
{
    public interface IRoadBuildData
    {
    }

    public interface IRoadUnion
    {
        int ConnectionSetIndex { get; }
        void CreateLayout(RoadBuilder roadBuilderObject);
        void CreateStreetLayout(RoadBuilder roadBuilderObject);
        void CreateMesh(IRoadBuildData roadBuilderObject);
        void AddStreetList(string streetFullName);
    }
}
