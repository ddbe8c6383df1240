/*
 * Loads a model file through the native loader and gives the one handle to both a region catalog
 * server and a mesh-and-result server, then reads each back through a client on localhost and
 * prints what it gets. The catalog client lists regions, merges the first one into its local
 * catalog, copies the rest and takes a min and max over chosen data fields. The mesh client reads
 * nodes, elements and node values of that first region. Each server is started before its port is
 * read for its client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Melmedex.DataInterfaces;
using Melmedex.Study.RemoteInterface.Interop;
using Melviren.ComponentSystem;

/// <summary>
/// Serves the model file named on the command line and reads it back as a client would.
/// </summary>
class Program
{
  /// <summary>
  /// The stand-in's model loader: its handle is both the region catalog and the topology.
  /// </summary>
  [DllImport("Melmedex.RegionCatalog.InterfaceWrapper.dll", CallingConvention = CallingConvention.Cdecl)]
  static extern IntPtr LoadModel(string path);

  static void PrintRegions(string title, RemoteRegionCatalog catalog)
  {
    Console.WriteLine(title + ": " + string.Join(", ", catalog.GetRegions().Select(region => region.Id + " " + region.Name)));
  }

  /// <summary>
  /// Element node ids come flattened, one run per element as long as its entry in nodeCounts, and
  /// types and counts match ids by position: counts 3, 2, 3 over 10 11 12 10 11 11 12 10 print as
  /// 10 11 12, then 10 11, then 11 12 10.
  /// </summary>
  static void PrintElements(string title, IEnumerable<long> ids, IEnumerable<int> types, IEnumerable<int> nodeCounts,
      IEnumerable<long> nodeIds)
  {
    Console.WriteLine(title);
    int[] typeArray = types.ToArray(), countArray = nodeCounts.ToArray();
    int i = 0;
    foreach (long id in ids)
    {
      Console.WriteLine($"  element {id}, type {typeArray[i]}: nodes {string.Join(" ", nodeIds.Take(countArray[i]))}");
      nodeIds = nodeIds.Skip(countArray[i++]);
    }
  }

  static void Main(string[] args)
  {
    // The caller knows its data fields; here they are the first two that the model file names.
    ulong[] resultIds = File.ReadLines(args[0]).Where(line => line.StartsWith("result "))
        .Select(line => ulong.Parse(line.Split(' ')[1])).Take(2).ToArray();
    // args[0] must name the model file; the lines above took the field ids from its result lines.
    IntPtr model = LoadModel(args[0]);
    using (var catalogServer = new RemoteRegionCatalogServer(model))
    using (var mrtServer = new RemoteMRTServer(model))
    using (var catalogClient = new RemoteRegionCatalogClient())
    using (var meshClient = new RemoteMeshAndResultDataClient())
    {
      catalogServer.StartServer();
      mrtServer.StartServer();

      catalogClient.ConnectToRemoteServer("localhost", catalogServer.GetServerPort());
      RemoteRegionCatalog remote = catalogClient.GetRemoteRegionCatalog();
      PrintRegions("remote catalog", remote);
      IRegion first = remote.GetRegions().First();
      catalogClient.UpdateLocalCatalogWithRemoteCatalog(new[] { first.Id });
      PrintRegions("local catalog after update with region " + first.Id, catalogClient.GetLocalRegionCatalog());
      catalogClient.CopyRemoteCatalogToLocalCatalog();
      PrintRegions("local catalog after copy", catalogClient.GetLocalRegionCatalog());
      remote.GetMinMax(new ListCpp<ulong>(resultIds), out double min, out double max);
      Console.WriteLine($"min/max of data fields {string.Join(", ", resultIds)}: {min} / {max}");

      meshClient.ConnectToRemoteServer("localhost", mrtServer.GetServerPort());
      meshClient.GetNodes(first.Id, 0, 3, out IEnumerable<long> nodeIds, out IEnumerable<double> coordinates);
      long[] ids = nodeIds.ToArray();
      double[] xyz = coordinates.ToArray();
      Console.WriteLine($"region {first.Id}, nodes 0 to 2");
      for (int i = 0; i < ids.Length; i++)
      {
        // Coordinates come as all x values, then all y, then all z: nodes at (0,1,2) and (3,4,5)
        // give 0 3 1 4 2 5.
        Console.WriteLine($"  node {ids[i]}: {xyz[i]} {xyz[i + ids.Length]} {xyz[i + 2 * ids.Length]}");
      }
      // Type -1 takes every type; the last two numbers are the first element index and the count.
      meshClient.GetElements(first.Id, -1, 0, 100, out var elementIds, out var types, out var nodeCounts, out var elementNodeIds);
      PrintElements("elements of all types", elementIds, types, nodeCounts, elementNodeIds);
      // The second query filters by the first element's type, or by 0 if no element came back.
      int type = types.FirstOrDefault();
      meshClient.GetElements(first.Id, type, 0, 100, out elementIds, out types, out nodeCounts, out elementNodeIds);
      PrintElements("elements of type " + type, elementIds, types, nodeCounts, elementNodeIds);
      meshClient.GetNodeData(resultIds, 0, 3, out var nodeData);
      foreach (var (resultId, values) in resultIds.Zip(nodeData, (id, data) => (id, data)))
      {
        Console.WriteLine($"result {resultId}, nodes 0 to 2: {string.Join(" ", values)}");
      }

      catalogClient.DisconnectFromRemoteServer();
      meshClient.DisconnectFromRemoteServer();
      catalogServer.Shutdown();
      mrtServer.Shutdown();
    }
  }
}
