using System;
using System.Runtime.InteropServices;

namespace Melmedex.Study.RemoteInterface.Interop
{
  /// <seealso cref="Melmedex.Study.RemoteInterface.Interop.RemoteServerBase" />
  public class RemoteMRTServer : RemoteServerBase
  {
    /// <summary>
    /// Creates the cpp-object.
    /// </summary>
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CreateMRTServer();

    /// <summary>
    /// Sets the mesh region topology.
    /// </summary>
    /// <param name="meshRegionTopologyServer">The cpp-object.</param>
    /// <param name="meshRegionTopology">The mesh region topology.</param>
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void SetMeshRegionTopology(
        IntPtr meshRegionTopologyServer,
        IntPtr meshRegionTopology);

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteMRTServer"/> class.
    /// </summary>
    public RemoteMRTServer()
    {
      m_pServer = CreateMRTServer();
    }

    /// <summary>
    /// The native server has to exist before the topology is attached, so CreateMRTServer runs
    /// first. Publishing still needs a separate StartServer call.
    /// </summary>
    public RemoteMRTServer(IntPtr meshRegionTopology)
    {
      m_pServer = CreateMRTServer();

      SetMeshRegionTopology(meshRegionTopology);
    }

    /// <summary>
    /// Sets the mesh region topology.
    /// </summary>
    /// <param name="meshRegionTopology">The mesh region topology.</param>
    public void SetMeshRegionTopology(IntPtr meshRegionTopology)
    {
      // Forwards the raw topology pointer. This class neither checks nor frees it.
      SetMeshRegionTopology(m_pServer, meshRegionTopology);
    }
  }
}
