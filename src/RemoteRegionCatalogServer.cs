using System;
using System.Runtime.InteropServices;

namespace Melmedex.Study.RemoteInterface.Interop
{
  /// <seealso cref="Melmedex.Study.RemoteInterface.Interop.RemoteServerBase" />
  public class RemoteRegionCatalogServer : RemoteServerBase
  {
    /// <summary>
    /// Creates the cpp-object.
    /// </summary>
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CreateRegionCatalogServer();

    /// <summary>
    /// Sets the mesh region catalog.
    /// </summary>
    /// <param name="regionCatalogServer">The cpp-object.</param>
    /// <param name="meshRegionCatalog">The mesh region catalog.</param>
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void SetRegionCatalog(
        IntPtr regionCatalogServer,
        IntPtr meshRegionCatalog);

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteRegionCatalogServer"/> class.
    /// </summary>
    public RemoteRegionCatalogServer()
    {
      m_pServer = CreateRegionCatalogServer();
    }

    /// <summary>
    /// The native server has to exist before the catalog is attached, so creation comes first. The
    /// server is not started here; StartServer does that.
    /// </summary>
    public RemoteRegionCatalogServer(IntPtr regionCatalog)
    {
      m_pServer = CreateRegionCatalogServer();

      SetRegionCatalog(regionCatalog);
    }

    /// <summary>
    /// Sets the region catalog.
    /// </summary>
    /// <param name="regionCatalog">The region catalog.</param>
    public void SetRegionCatalog(IntPtr regionCatalog)
    {
      // Forwards the raw catalog pointer. This class neither checks nor frees it.
      SetRegionCatalog(m_pServer, regionCatalog);
    }
  }
}
