using Melviren.ComponentSystem;
using System.Collections.Generic;
using System.Linq;

namespace Melmedex.Study.RemoteInterface.Interop
{
  /// <summary>
  /// Contract for paged reads of a region's mesh and node results. offset and length count entries
  /// (nodes, elements or data values), not bytes. With length 1000, the third page starts at offset
  /// 2000. By the xxxyyyzzz packing, a node page of 1000 nodes carries up to 1000 IDs and 3000
  /// coordinates.
  /// </summary>
  public interface IRemoteMeshAndResultDataProvider
  {
    /// <summary>
    /// Gets the node IDs and coordinates for a region
    /// goes from flat C++ data structures to object oriented IEnumerables (to be used in Python and others)
    /// </summary>
    /// <param name="regionId">region ID as obtained from the RegionCatalog</param>
    /// <param name="offset">offset into region, used for pagination</param>
    /// <param name="length">number of nodes to get, used for pagination</param>
    /// <param name="nodeIds">list of node IDS</param>
    /// <param name="nodeCoords">node coordinates packed as xxxyyyzzz</param>
    void GetNodes(
        ulong regionId,
        ulong offset,
        ulong length,
        out IEnumerable<long> nodeIds,
        out IEnumerable<double> nodeCoords);

    /// <summary>
    /// Gets the element data including connectivity
    /// </summary>
    /// <param name="regionId">region ID as obtained from the RegionCatalog</param>
    /// <param name="elementType">element type as obtained from the MeshRegion. Set to -1 if all element types should be used</param>
    /// <param name="offset">offset into region, used for pagination</param>
    /// <param name="length">number of elements to get, used for pagination</param>
    /// <param name="elementIds">list of element ids</param>
    /// <param name="elementTypes">list of element types (see MeshRegion)</param>
    /// <param name="elementNodeCounts">list of nodes per element. These lists are used to be looped through the
    /// elementNodeIds list to build the connectivity from Python</param>
    /// <param name="elementNodeIds">connectivity of elements</param>
    void GetElements(
        ulong regionId,
        int elementType,
        ulong offset,
        ulong length,
        out IEnumerable<long> elementIds,
        out IEnumerable<int> elementTypes,
        out IEnumerable<int> elementNodeCounts,
        out IEnumerable<long> elementNodeIds);

    /// <summary>
    /// get the node data for a set of results to stream it over the network in chunks
    /// </summary>
    /// <param name="resultIds">the list of IDs that should be obtained at once</param>
    /// <param name="offset">offset into the data field</param>
    /// <param name="length">the number of entries that should be obtained</param>
    /// <param name="nodeData">result arrays in the same order as resultIds</param>
    void GetNodeData(
        IEnumerable<ulong> resultIds,
        ulong offset,
        ulong length,
        out IEnumerable<IEnumerable<double>> nodeData);
  };
}
