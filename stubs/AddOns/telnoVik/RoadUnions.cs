// Stands in for the telnoVik road builder's corner, end and junction unions (the crossroads one is in src).
namespace telnoVik
{
    public class RoadUnionCorner : IRoadUnion
    {
        public RoadUnionCorner(RoadNetworkNode node)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public int ConnectionSetIndex
        {
            get { throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading"); }
        }

        public void CreateLayout(RoadBuilder roadBuilderObject)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public void CreateStreetLayout(RoadBuilder roadBuilderObject)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public void CreateMesh(IRoadBuildData roadBuilderObject)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public void AddStreetList(string streetFullName)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }
    }

    public class RoadUnionEnd : IRoadUnion
    {
        public RoadUnionEnd(RoadNetworkNode node)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public int ConnectionSetIndex
        {
            get { throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading"); }
        }

        public void CreateLayout(RoadBuilder roadBuilderObject)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public void CreateStreetLayout(RoadBuilder roadBuilderObject)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public void CreateMesh(IRoadBuildData roadBuilderObject)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public void AddStreetList(string streetFullName)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }
    }

    public class RoadUnionJunction : IRoadUnion
    {
        public RoadUnionJunction(RoadNetworkNode node)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public int ConnectionSetIndex
        {
            get { throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading"); }
        }

        public void CreateLayout(RoadBuilder roadBuilderObject)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public void CreateStreetLayout(RoadBuilder roadBuilderObject)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public void CreateMesh(IRoadBuildData roadBuilderObject)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public void AddStreetList(string streetFullName)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }
    }
}
