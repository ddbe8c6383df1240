// Stand-in for the component system's list that crosses the native boundary as a COM interface
// (Melviren.ComponentSystem.Interop.IListCpp, Melviren.ComponentSystem.ListCpp<T>).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Melviren.ComponentSystem.Interop;

namespace Melviren.ComponentSystem.Interop
{
  /// <summary>
  /// A list on either side of the native boundary: its count, and a copy of its items into a
  /// buffer that the caller allocates.
  /// </summary>
  [ComImport, Guid("2731e9c9-e262-4a78-b560-7f48afa8d774"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IListCpp
  {
    long Count();

    void CopyTo(IntPtr buffer);
  }
}

namespace Melviren.ComponentSystem
{
  /// <summary>
  /// Items of type long, int, ulong or double, read from a native list or held in managed code.
  /// </summary>
  public class ListCpp<T> : IEnumerable<T>, IListCpp where T : struct
  {
    public ListCpp() : this(Enumerable.Empty<T>()) { }

    public ListCpp(IEnumerable<T> items)
    {
      m_items = items.ToArray();
    }

    /// <summary>
    /// Reads the items of a native list and releases it.
    /// </summary>
    public ListCpp(IListCpp list)
    {
      m_items = new T[list.Count()];
      GCHandle pinned = GCHandle.Alloc(m_items, GCHandleType.Pinned);
      try
      {
        list.CopyTo(pinned.AddrOfPinnedObject());
      }
      finally
      {
        pinned.Free();
      }
      if (Marshal.IsComObject(list))
      {
        Marshal.ReleaseComObject(list);
      }
    }

    /// <summary>
    /// This list as the interface that native code takes.
    /// </summary>
    public IListCpp Component
    {
      get { return this; }
    }

    public long Count()
    {
      return m_items.Length;
    }

    public void CopyTo(IntPtr buffer)
    {
      byte[] bytes = new byte[Buffer.ByteLength(m_items)];
      Buffer.BlockCopy(m_items, 0, bytes, 0, bytes.Length);
      Marshal.Copy(bytes, 0, buffer, bytes.Length);
    }

    public IEnumerator<T> GetEnumerator()
    {
      return ((IEnumerable<T>)m_items).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    private readonly T[] m_items;
  }
}
