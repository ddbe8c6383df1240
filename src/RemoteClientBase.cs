using System;
using System.Runtime.InteropServices;

namespace Melmedex.Study.RemoteInterface.Interop
{
  /// <summary>
  /// Base class for remote client.
  /// </summary>
  public abstract class RemoteClientBase : IDisposable
  {
    /// <summary>
    /// Disposes the client.
    /// </summary>
    /// <param name="anyClientPtr">any client pointer.</param>
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void DisposeClient(IntPtr anyClientPtr);

    /// <summary>
    /// Connects to remote server.
    /// </summary>
    /// <param name="anyClient">any client.</param>
    /// <param name="host">The server host.</param>
    /// <param name="port">The server port.</param>
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void ConnectToRemoteServer(IntPtr anyClient, [In] string host, int port);

    /// <summary>
    /// Disconnects from remote server.
    /// </summary>
    /// <param name="anyClient">any client.</param>
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void DisconnectFromRemoteServer(IntPtr anyClient);

    /// <summary>
    /// A null host is sent as an empty string, so the native side never receives a null string
    /// pointer.
    /// </summary>
    public void ConnectToRemoteServer(string host, int port)
    {
      ConnectToRemoteServer(m_pClient, host ?? "", port);
    }

    public void DisconnectFromRemoteServer()
    {
      DisconnectFromRemoteServer(m_pClient);
    }

    public void Dispose()
    {
      Dispose(true);
    }

    // clean up managed and unmanaged resources
    protected virtual void Dispose(bool bDisposing)
    {
      // Clearing the pointer after freeing it makes Dispose repeatable: a second call does not
      // free the native client twice. After Dispose, every other call passes IntPtr.Zero to native
      // code.
      if (m_pClient != IntPtr.Zero)
      {
        DisposeClient(m_pClient);
        m_pClient = IntPtr.Zero;
      }

      // Only an explicit Dispose suppresses finalization. From the finalizer, bDisposing is false
      // and the handle is freed without it.
      if (bDisposing)
      {
        // remove this object from the finalization queue
        GC.SuppressFinalize(this);
      }
    }

    // unmanaged resources will always be cleaned up
    ~RemoteClientBase()
    {
      Dispose(false);
    }

    /// <summary>
    /// Derived constructors must set m_pClient. Until they do it is IntPtr.Zero, and disposing does
    /// nothing.
    /// </summary>
    protected RemoteClientBase() { }

    /// <summary>
    /// Pointer to the C#-object instance.
    /// </summary>
    protected IntPtr m_pClient;
  }

  /// <summary>
  /// Owns the native server in m_pServer, which derived constructors set. Dispose or the finalizer
  /// frees it once. The start, shutdown and port calls forward to the native server unchanged.
  /// </summary>
  public abstract class RemoteServerBase : IDisposable
  {


    /// <summary>
    /// Starts the server.
    /// </summary>
    /// <param name="anyServerPtr">any server.</param>
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void StartServer(IntPtr anyServerPtr);

    /// <summary>
    /// Shutdowns the specified any server.
    /// </summary>
    /// <param name="anyServerPtr">any server.</param>
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void Shutdown(IntPtr anyServerPtr);

    /// <summary>
    /// Gets the server port.
    /// </summary>
    /// <param name="anyServerPtr">any server.</param>
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern int GetServerPort(IntPtr anyServerPtr);

    /// <summary>
    /// Disposes the server.
    /// </summary>
    /// <param name="anyServerPtr">any server pointer.</param>
    [DllImport("Melmedex.Study.RemoteInterface.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern void DisposeServer(IntPtr anyServerPtr);

    /// <summary>
    /// The server pointer.
    /// </summary>
    protected IntPtr m_pServer;

    public void StartServer()
    {
      StartServer(m_pServer);
    }

    /// <summary>
    /// Shutdowns this instance.
    /// </summary>
    public void Shutdown()
    {
      Shutdown(m_pServer);
    }

    /// <summary>
    /// Gets the server port.
    /// </summary>
    public int GetServerPort()
    {
      return GetServerPort(m_pServer);
    }

    public void Dispose()
    {
      Dispose(true);
    }

    // clean up managed and unmanaged resources
    protected virtual void Dispose(bool bDisposing)
    {
      // The same zero check and reset as the client keeps a repeated Dispose from freeing the
      // server twice. Dispose only frees the server; it never calls Shutdown.
      if (m_pServer != IntPtr.Zero)
      {
        DisposeServer(m_pServer);
        m_pServer = IntPtr.Zero;
      }

      if (bDisposing)
      {
        // remove this object from the finalization queue
        GC.SuppressFinalize(this);
      }
    }

    // unmanaged resources will always be cleaned up
    ~RemoteServerBase()
    {
      Dispose(false);
    }

    protected RemoteServerBase() { }
  }
}
