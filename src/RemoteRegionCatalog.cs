using System;
using Melviren.ComponentSystem;
using Melviren.ComponentSystem.Interop;
using Melmedex.DataInterfaces;
using System.Runtime.InteropServices;


namespace Melmedex.Study.RemoteInterface.Interop
{
  /// <summary>
  /// Wraps either the remote catalog or the local copy held by a region catalog client. It keeps
  /// both the client handle and the catalog handle, and its Dispose frees neither.
  /// </summary>
  public class RemoteRegionCatalog : IRegionCatalog, IDisposable
  {
    /// <summary>
    /// These two imports set no CallingConvention, so they use the default, Winapi, unlike
    /// ExtractMinMax, which is Cdecl.
    /// </summary>
    [DllImport("Melmedex.Study.RemoteInterface.dll", EntryPoint = "GET_RemoteRegionCatalog")]
    static extern IntPtr GET_RemoteRegionCatalog(IntPtr regionCatalogClient);

    [DllImport("Melmedex.Study.RemoteInterface.dll", EntryPoint = "GET_LocalRegionCatalog")]
    static extern IntPtr GET_LocalRegionCatalog(IntPtr regionCatalogClient);

    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void ExtractMinMax(
        IntPtr regionCatalogClient,
        IntPtr regionCatalog,
        [MarshalAs(UnmanagedType.Interface)]IListCpp resultIds,
        out double min,
        out double max);

    /// <summary>
    /// Overloaded constructor
    /// </summary>
    /// <param name="regionCatalogClient"></param>
    /// <param name="isRemote"></param>
    public RemoteRegionCatalog(IntPtr regionCatalogClient, Boolean isRemote)
    {
      // The client handle is kept because ExtractMinMax needs it together with the catalog handle.
      // The catalog handle is fetched only once, here.
      _myRegionCatalogClient = regionCatalogClient;

      if (isRemote)
      {
        _internalRegionCatalog = GET_RemoteRegionCatalog(_myRegionCatalogClient);
      }
      else
      {
        _internalRegionCatalog = GET_LocalRegionCatalog(_myRegionCatalogClient);
      }
    }

    public IntPtr Component
    {
      get { return _internalRegionCatalog; }
    }

    /// <summary>
    /// Get the region given its ID.
    /// </summary>
    /// <param name="id">The region id.</param>
    /// <returns>The region corresponding to the asked id.</returns>
    public IRegion GetRegion(ulong id)
    {
      // Each call wraps a newly returned region handle; nothing is cached.
      return new Melmedex.DataInterfaces.Region(IRegionCatalog_GetRegion(_internalRegionCatalog, id));
    }

    /// <summary>
    /// Get an iterator containing all the regions.
    /// </summary>
    /// <returns>An iterator over all the regions in the catalog.</returns>
    public RegionIterator GetRegions()
    {
      return new RegionIterator(IRegionCatalog_GetRegions(_internalRegionCatalog));
    }

    /// <summary>
    /// Gets the minimum and maximum values from result IDs
    /// </summary>
    /// <param name="resultIds">IDs of the data fields</param>
    /// <param name="min">minimum in double.</param>
    /// <param name="max">maximum in double.</param>
    public void GetMinMax(IListCpp resultIds, out double min, out double max)
    {
      // resultIds goes to native code as given. min and max hold whatever the native call writes.
      ExtractMinMax(_myRegionCatalogClient, _internalRegionCatalog, resultIds, out min, out max);
    }

    public void Dispose()
    {
    }

    private IntPtr _internalRegionCatalog;
        private IntPtr _myRegionCatalogClient;
        
        /// <summary>
        /// The region accessors come from a separate wrapper library and take the catalog handle as
        /// pThis.
        /// </summary>
        [DllImport("Melmedex.RegionCatalog.InterfaceWrapper.dll", EntryPoint = "IRegionCatalog_GetRegions")]
        private static extern IntPtr IRegionCatalog_GetRegions(IntPtr pThis);

        [DllImport("Melmedex.RegionCatalog.InterfaceWrapper.dll", EntryPoint = "IRegionCatalog_GetRegion")]
        private static extern IntPtr IRegionCatalog_GetRegion(IntPtr pThis, ulong id);
    }
}
