/*
 * Wraps a native region catalog client handle, which the constructor creates and the base class
 * releases on dispose, and forwards copy and update requests to it. The local and remote catalog
 * getters each build a new RemoteRegionCatalog over this same handle, so those wrappers rely on
 * this client staying undisposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Melviren.ComponentSystem;
using Melviren.ComponentSystem.Interop;

namespace Melmedex.Study.RemoteInterface.Interop
{
  public class RemoteRegionCatalogClient : RemoteClientBase
  {
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr CreateRegionCatalogClient();

    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void CopyRemoteCatalogToLocalCatalog(IntPtr anyClient);

    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void UpdateLocalCatalogWithRemoteCatalog(
      IntPtr anyClient,
      [MarshalAs(UnmanagedType.Interface)] IListCpp pRegionIdList);

    /// <summary>
    /// Each getter call replaces these fields with a fresh wrapper, so they hold only the most
    /// recent one.
    /// </summary>
    RemoteRegionCatalog _localRegionCatalog;
    RemoteRegionCatalog _remoteRegionCatalog;

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteRegionCatalogClient"/> class.
    /// </summary>
    public RemoteRegionCatalogClient()
    {
      m_pClient = CreateRegionCatalogClient();
    }

    /// <summary>
    /// Copies the remote catalog to local catalog.
    /// </summary>
    public void CopyRemoteCatalogToLocalCatalog()
    {
      CopyRemoteCatalogToLocalCatalog(m_pClient);
    }

    public RemoteRegionCatalog GetLocalRegionCatalog()
    {
      // Passing false makes the wrapper fetch its catalog through GET_LocalRegionCatalog; true
      // selects the remote one.
      _localRegionCatalog = new RemoteRegionCatalog(m_pClient, false);
      return _localRegionCatalog;
    }

    public RemoteRegionCatalog GetRemoteRegionCatalog()
    {
      _remoteRegionCatalog = new RemoteRegionCatalog(m_pClient, true);
      return _remoteRegionCatalog;

    }
    /// <summary>
    /// Updates the local catalog with remote catalog.
    /// </summary>
    /// <param name="regionIds">The region ids.</param>
    public void UpdateLocalCatalogWithRemoteCatalog(IEnumerable<ulong> regionIds)
    {
      // A null sequence becomes an empty list, so the native call never receives a missing list.
      ListCpp<ulong> regionIdList = (regionIds == null) ?
          new ListCpp<ulong>() : new ListCpp<ulong>(regionIds);

      UpdateLocalCatalogWithRemoteCatalog(m_pClient, regionIdList.Component);

    }
  }
}
