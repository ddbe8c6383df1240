/*
 * Runs each remote job against servers built on a small model. The constructor writes the model
 * text to a temporary file, loads it through the native loader and deletes the file, so every test
 * works from the handle alone. Servers and clients made through the helpers are kept in a list and
 * disposed when the test class instance is disposed, which xUnit does after each test. Each helper
 * starts its server or connects its client before returning it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Melviren.ComponentSystem;
using Xunit;

namespace Melmedex.Study.RemoteInterface.Interop.Tests
{
  /// <summary>
  /// Each job through the library's classes, against servers on a model that the test writes.
  /// </summary>
  public class RemoteInterfaceTests : IDisposable
  {
    [DllImport("Melmedex.RegionCatalog.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr LoadModel(string path);

    /// <summary>
    /// Lines give a region by id and name, nodes by id and x y z, elements by id, type and node
    /// ids, and results by field id and one value per node of the region above them; region 1 has
    /// three nodes and three elements, region 2 one node.
    /// </summary>
    const string ModelText =
        "region 1 Hull plate\n" +
        "node 10 0 1 2\nnode 11 3 4 5\nnode 12 6 7 8\n" +
        "element 100 5 10 11 12\nelement 101 3 10 11\nelement 102 5 11 12 10\n" +
        "result 7 1.5 -2 4\nresult 8 10 20 30\n" +
        "region 2 Deck\nnode 20 0 0 1\nresult 9 -5\n";

    readonly IntPtr m_model;
    readonly List<IDisposable> m_disposables = new List<IDisposable>();

    public RemoteInterfaceTests()
    {
      string path = Path.GetTempFileName();
      File.WriteAllText(path, ModelText);
      m_model = LoadModel(path);
      File.Delete(path);
    }

    public void Dispose()
    {
      m_disposables.ForEach(disposable => disposable.Dispose());
    }

    T Started<T>(T server) where T : RemoteServerBase
    {
      m_disposables.Add(server);
      server.StartServer();
      return server;
    }

    T Connected<T>(T client, int port) where T : RemoteClientBase
    {
      m_disposables.Add(client);
      client.ConnectToRemoteServer("localhost", port);
      return client;
    }

    RemoteRegionCatalogClient CatalogClient()
    {
      return Connected(new RemoteRegionCatalogClient(), Started(new RemoteRegionCatalogServer(m_model)).GetServerPort());
    }

    RemoteMeshAndResultDataClient MeshClient()
    {
      return Connected(new RemoteMeshAndResultDataClient(), Started(new RemoteMRTServer(m_model)).GetServerPort());
    }

    static string[] Names(RemoteRegionCatalog catalog)
    {
      return catalog.GetRegions().Select(region => region.Id + " " + region.Name).ToArray();
    }

    [Fact]
    public void CatalogServerServesUntilShutdown()
    {
      var server = Started(new RemoteRegionCatalogServer(m_model));
      var client = Connected(new RemoteRegionCatalogClient(), server.GetServerPort());
      Assert.Equal(2, client.GetRemoteRegionCatalog().GetRegions().Count());
      server.Shutdown();
      // After shutdown the connected client and a new one on the same port both see no regions
      // rather than failing.
      Assert.Empty(client.GetRemoteRegionCatalog().GetRegions());
      Assert.Empty(Connected(new RemoteRegionCatalogClient(), server.GetServerPort()).GetRemoteRegionCatalog().GetRegions());
    }

    [Fact]
    public void ReadsRemoteCatalog()
    {
      RemoteRegionCatalog catalog = CatalogClient().GetRemoteRegionCatalog();
      Assert.Equal(new[] { "1 Hull plate", "2 Deck" }, Names(catalog));
      Assert.Equal("Deck", catalog.GetRegion(2).Name);
    }

    [Fact]
    public void CopiesRemoteCatalogToLocal()
    {
      var client = CatalogClient();
      Assert.Empty(client.GetLocalRegionCatalog().GetRegions());
      client.CopyRemoteCatalogToLocalCatalog();
      Assert.Equal(Names(client.GetRemoteRegionCatalog()), Names(client.GetLocalRegionCatalog()));
    }

    [Fact]
    public void MergesChosenRegions()
    {
      var client = CatalogClient();
      client.UpdateLocalCatalogWithRemoteCatalog(null);
      Assert.Empty(client.GetLocalRegionCatalog().GetRegions());
      // Id 5 is not in the model and repeating 2 adds no second copy, so only Deck is left.
      client.UpdateLocalCatalogWithRemoteCatalog(new ulong[] { 2, 5 });
      client.UpdateLocalCatalogWithRemoteCatalog(new ulong[] { 2 });
      Assert.Equal(new[] { "2 Deck" }, Names(client.GetLocalRegionCatalog()));
    }

    [Fact]
    public void TakesMinMaxOfChosenDataFields()
    {
      var client = CatalogClient();
      client.GetRemoteRegionCatalog().GetMinMax(new ListCpp<ulong>(new ulong[] { 7, 9 }), out double min, out double max);
      // Fields 7 and 9 span both regions: 1.5, -2, 4 and -5 give -5 and 4; with only region 1
      // local, field 9 drops out and the range is -2 to 4.
      Assert.Equal((-5.0, 4.0), (min, max));
      client.UpdateLocalCatalogWithRemoteCatalog(new ulong[] { 1 });
      client.GetLocalRegionCatalog().GetMinMax(new ListCpp<ulong>(new ulong[] { 7, 9 }).Component, out min, out max);
      Assert.Equal((-2.0, 4.0), (min, max));
    }

    [Fact]
    public void MeshServerServesItsTopology()
    {
      var server = Started(new RemoteMRTServer());
      var client = Connected(new RemoteMeshAndResultDataClient(), server.GetServerPort());
      // A server made without a model serves no nodes until its topology is set.
      client.GetNodes(1, 0, 10, out IEnumerable<long> ids, out _);
      Assert.Empty(ids);
      server.SetMeshRegionTopology(m_model);
      client.GetNodes(1, 0, 10, out ids, out _);
      Assert.Equal(3, ids.Count());
    }

    [Fact]
    public void PagesNodes()
    {
      var client = MeshClient();
      // Arguments are region, first node index and count: 0 and 2 give nodes 10 and 11, 2 and 2
      // the one left, 3 and 2 nothing, and region 3 does not exist.
      client.GetNodes(1, 0, 2, out IEnumerable<long> ids, out IEnumerable<double> coordinates);
      Assert.Equal(new long[] { 10, 11 }, ids);
      Assert.Equal(new double[] { 0, 3, 1, 4, 2, 5 }, coordinates);
      client.GetNodes(1, 2, 2, out ids, out coordinates);
      Assert.Equal(new long[] { 12 }, ids);
      Assert.Equal(new double[] { 6, 7, 8 }, coordinates);
      client.GetNodes(1, 3, 2, out ids, out coordinates);
      Assert.Empty(ids);
      client.GetNodes(3, 0, 2, out ids, out coordinates);
      Assert.Empty(coordinates);
    }

    [Fact]
    public void PagesElements()
    {
      var client = MeshClient();
      client.GetElements(1, -1, 0, 10, out var ids, out var types, out var counts, out var nodeIds);
      Assert.Equal(new long[] { 100, 101, 102 }, ids);
      Assert.Equal(new[] { 5, 3, 5 }, types);
      Assert.Equal(new[] { 3, 2, 3 }, counts);
      Assert.Equal(new long[] { 10, 11, 12, 10, 11, 11, 12, 10 }, nodeIds);
      // Type 5 holds elements 100 and 102, so starting at index 1 with a count of 1 leaves 102.
      client.GetElements(1, 5, 1, 1, out ids, out types, out counts, out nodeIds);
      Assert.Equal(new long[] { 102 }, ids);
      Assert.Equal(new long[] { 11, 12, 10 }, nodeIds);
    }

    [Fact]
    public void PagesNodeResultsInTheOrderGiven()
    {
      var client = MeshClient();
      // Starting at node 1 of region 1, each field gives its values for nodes 11 and 12, in the
      // order 8 then 7 asked for.
      client.GetNodeData(new ulong[] { 8, 7 }, 1, 5, out var data);
      Assert.Equal(new[] { new double[] { 20, 30 }, new double[] { -2, 4 } }, data);
      client.GetNodeData(new ulong[0], 0, 5, out data);
      Assert.Empty(data);
    }

    [Fact]
    public void Lifecycle()
    {
      var server = new RemoteRegionCatalogServer(m_model);
      server.StartServer();
      var client = new RemoteRegionCatalogClient();
      // A null host is accepted, and disposing client and server twice each does not throw;
      // afterwards a new client on the old port sees an empty catalog.
      client.ConnectToRemoteServer(null, server.GetServerPort());
      Assert.Equal(2, client.GetRemoteRegionCatalog().GetRegions().Count());
      client.Dispose();
      client.Dispose();
      int port = server.GetServerPort();
      server.Dispose();
      server.Dispose();
      Assert.Empty(Connected(new RemoteRegionCatalogClient(), port).GetRemoteRegionCatalog().GetRegions());
    }
  }
}
