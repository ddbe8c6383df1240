using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Melviren.ComponentSystem;
using Melviren.ComponentSystem.Interop;

namespace Melmedex.Study.RemoteInterface.Interop
{
  /// <summary>
  /// Pages nodes, elements and node results of a remote region through the native client created in
  /// the constructor. Each native out list is wrapped in a ListCpp so callers see an IEnumerable.
  /// The handle is freed by RemoteClientBase.Dispose.
  /// </summary>
  public class RemoteMeshAndResultDataClient : RemoteClientBase, IRemoteMeshAndResultDataProvider
  {
    /// <summary>
    /// Creates remote Mesh and result data provider C#-object.
    /// </summary>
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CreatMeshAndResultDataClient();

    /// <summary>
    /// Gets nodes from specified region.
    /// </summary>
    /// <param name="client">The C#-object handle.</param>
    /// <param name="regionId">The region ID.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="length">The length.</param>
    /// <param name="nodeIdList">The NodeID list.</param>
    /// <param name="nodeCoordList">The NodeCoord list.</param>
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void GetNodes(
        [In] IntPtr client,
        [In] ulong regionId,
        [In] ulong offset,
        [In] ulong length,
        [MarshalAs(UnmanagedType.Interface)] out IListCpp nodeIdList,
        [MarshalAs(UnmanagedType.Interface)] out IListCpp nodeCoordList);

    /// <summary>
    /// Gets elements from specified region.
    /// </summary>
    /// <param name="client">The C#-object handle.</param>
    /// <param name="regionId">The region ID.</param>
    /// <param name="elementType">The ElementType.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="length">The length.</param>
    /// <param name="elementIdList">The ElementID list.</param>
    /// <param name="elementTypeList">The ElementType list.</param>
    /// <param name="elementNodeCountList">The ElementNodeCount list.</param>
    /// <param name="elementNodeIdList">The ElementNodeID list.</param>
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void GetElements(
        [In] IntPtr client,
        [In] ulong regionId,
        [In] int elementType,
        [In] ulong offset,
        [In] ulong length,
        [MarshalAs(UnmanagedType.Interface)] out IListCpp elementIdList,
        [MarshalAs(UnmanagedType.Interface)] out IListCpp elementTypeList,
        [MarshalAs(UnmanagedType.Interface)] out IListCpp elementNodeCountList,
        [MarshalAs(UnmanagedType.Interface)] out IListCpp elementNodeIdList);

    /// <summary>
    /// Gets node data.
    /// </summary>
    /// <param name="client">The C#-object handle.</param>
    /// <param name="resultId">The result ID.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="length">The length.</param>
    /// <param name="nodeData">The NodeData.</param>
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void GetNodeData(
        [In] IntPtr client,
        [In] ulong resultId,
        [In] ulong offset,
        [In] ulong length,
        [MarshalAs(UnmanagedType.Interface)] out IListCpp nodeData);

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteMeshAndResultDataClient"/> class.
    /// </summary>
    public RemoteMeshAndResultDataClient()
    {
      // The handle goes into m_pClient, which RemoteClientBase also uses for connect, disconnect
      // and dispose.
      m_pClient = CreatMeshAndResultDataClient();
    }

    /// <summary>
    /// Gets the nodes.
    /// </summary>
    /// <param name="regionId">The region ID.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="length">The length.</param>
    /// <param name="nodeIds">The node IDs.</param>
    /// <param name="nodeCoords">The node coordinates.</param>
    public void GetNodes(ulong regionId,
    ulong offset,
    ulong length,
    out IEnumerable<long> nodeIds,
    out IEnumerable<double> nodeCoords)
    {
      // offset and length are forwarded unchanged, so both lists describe the same page of nodes.
      // The coordinate list follows the xxxyyyzzz packing stated in the interface.
      GetNodes(m_pClient, regionId, offset, length, out IListCpp idList, out IListCpp coordList);
      nodeIds = new ListCpp<long>(idList);
      nodeCoords = new ListCpp<double>(coordList);
    }

    /// <summary>
    /// Gets the elements.
    /// </summary>
    /// <param name="regionId">The region ID.</param>
    /// <param name="elementType">Type of the element.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="length">The length.</param>
    /// <param name="elementIds">The element IDs.</param>
    /// <param name="elementTypes">The element types.</param>
    /// <param name="elementNodeCounts">The element node counts.</param>
    /// <param name="elementNodeIds">The element node IDs.</param>
    public void GetElements(ulong regionId,
      int elementType,
    ulong offset,
    ulong length,
    out IEnumerable<long> elementIds,
    out IEnumerable<int> elementTypes,
        out IEnumerable<int> elementNodeCounts,
        out IEnumerable<long> elementNodeIds)
    {
      // Passing -1 as elementType selects all element types, as the interface states.
      // elementNodeIds is flat and is read with elementNodeCounts. For counts [4, 3] it holds 7
      // IDs: the first four belong to the first element and the next three to the second.
      GetElements(m_pClient, regionId, elementType, offset, length, out IListCpp idList, out IListCpp typeList,
          out IListCpp countList, out IListCpp nodeIdList);
      elementIds = new ListCpp<long>(idList);
      elementTypes = new ListCpp<int>(typeList);
      elementNodeCounts = new ListCpp<int>(countList);
      elementNodeIds = new ListCpp<long>(nodeIdList);
    }

    /// <summary>
    /// Gets the node data.
    /// </summary>
    /// <param name="resultIds">The result IDs.</param>
    /// <param name="offset">The offset.</param>
    /// <param name="length">The length.</param>
    /// <param name="nodeData">The node data.</param>
    public void GetNodeData(
        IEnumerable<ulong> resultIds,
        ulong offset,
        ulong length,
        out IEnumerable<IEnumerable<double>> nodeData)
    {
      // Makes one native call per result ID, each with the same offset and length, so the outer
      // list follows the order of resultIds. An empty resultIds gives an empty list and makes no
      // native call. A null resultIds throws a NullReferenceException in the foreach.
      List<IEnumerable<double>> retVal = new List<IEnumerable<double>>();

      foreach (ulong resultId in resultIds)
      {
        GetNodeData(m_pClient, resultId, offset, length, out IListCpp dataList);
        retVal.Add(new ListCpp<double>(dataList));
      }

      nodeData = retVal;
    }
  }
}
