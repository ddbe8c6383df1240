// Stand-in for the study program's region interfaces (Melmedex.DataInterfaces): regions are read
// through the native region wrapper's accessors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Melmedex.DataInterfaces
{
  public interface IRegionCatalog
  {
    IRegion GetRegion(ulong id);

    RegionIterator GetRegions();
  }

  public interface IRegion
  {
    ulong Id { get; }

    string Name { get; }
  }

  /// <summary>
  /// A region of a catalog, by its native handle.
  /// </summary>
  public class Region : IRegion
  {
    [DllImport("Melmedex.RegionCatalog.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern ulong Region_GetId(IntPtr region);

    [DllImport("Melmedex.RegionCatalog.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr Region_GetName(IntPtr region);

    public Region(IntPtr region)
    {
      m_pRegion = region;
    }

    public ulong Id
    {
      get { return Region_GetId(m_pRegion); }
    }

    public string Name
    {
      get { return Marshal.PtrToStringAnsi(Region_GetName(m_pRegion)); }
    }

    private readonly IntPtr m_pRegion;
  }

  /// <summary>
  /// The regions of a catalog, by the native iterator's handle.
  /// </summary>
  public class RegionIterator : IEnumerable<IRegion>
  {
    [DllImport("Melmedex.RegionCatalog.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern int RegionIterator_Count(IntPtr iterator);

    [DllImport("Melmedex.RegionCatalog.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr RegionIterator_At(IntPtr iterator, int index);

    public RegionIterator(IntPtr iterator)
    {
      m_pIterator = iterator;
    }

    public IEnumerator<IRegion> GetEnumerator()
    {
      for (int i = 0; i < RegionIterator_Count(m_pIterator); i++)
      {
        yield return new Region(RegionIterator_At(m_pIterator, i));
      }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    private readonly IntPtr m_pIterator;
  }
}
