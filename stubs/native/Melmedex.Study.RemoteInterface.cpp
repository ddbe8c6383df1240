// Stand-in for the native remote interface: region catalog and mesh region topology servers and
// their clients over TCP, with a wire format of its own. Each message is its byte length (8
// bytes) and its body; a request body is an opcode and its arguments.
#include "Model.h"
#include <netdb.h>
#include <netinet/in.h>
#include <sys/socket.h>
#include <unistd.h>
#include <algorithm>
#include <atomic>
#include <cerrno>
#include <cmath>
#include <cstring>
#include <mutex>
#include <thread>

// The COM interface of a list: IUnknown, then the list's methods in their order.
struct Guid {
  uint32_t data1;
  uint16_t data2, data3;
  uint8_t data4[8];
};
static const Guid IID_IUnknown = {0, 0, 0, {0xc0, 0, 0, 0, 0, 0, 0, 0x46}};
static const Guid IID_IListCpp = {0x2731e9c9, 0xe262, 0x4a78, {0xb5, 0x60, 0x7f, 0x48, 0xaf, 0xa8, 0xd7, 0x74}};

struct IListCpp {
  virtual int32_t QueryInterface(const Guid& iid, void** object) = 0;
  virtual uint32_t AddRef() = 0;
  virtual uint32_t Release() = 0;
  virtual int32_t Count(int64_t* count) = 0;
  virtual int32_t CopyTo(void* buffer) = 0;
};

template <class T>
struct List final : IListCpp {
  std::vector<T> items;
  std::atomic<uint32_t> references{1};

  int32_t QueryInterface(const Guid& iid, void** object) override {
    if (memcmp(&iid, &IID_IUnknown, sizeof iid) && memcmp(&iid, &IID_IListCpp, sizeof iid)) {
      *object = nullptr;
      return (int32_t)0x80004002;  // E_NOINTERFACE
    }
    AddRef();
    *object = this;
    return 0;
  }
  uint32_t AddRef() override { return ++references; }
  uint32_t Release() override {
    uint32_t left = --references;
    if (left == 0) delete this;
    return left;
  }
  int32_t Count(int64_t* count) override {
    *count = (int64_t)items.size();
    return 0;
  }
  int32_t CopyTo(void* buffer) override {
    std::copy(items.begin(), items.end(), (T*)buffer);
    return 0;
  }
};

template <class T>
static IListCpp* ToList(std::vector<T> items) {
  List<T>* list = new List<T>;
  list->items = std::move(items);
  return list;
}

template <class T>
static std::vector<T> FromList(IListCpp* list) {
  int64_t count = 0;
  if (list) list->Count(&count);
  std::vector<T> items(count);
  if (count) list->CopyTo(items.data());
  return items;
}

struct Writer {
  std::string body;

  template <class T>
  Writer& put(T value) {
    body.append((const char*)&value, sizeof value);
    return *this;
  }
  template <class T>
  Writer& put(const std::vector<T>& items) {
    put<uint64_t>(items.size());
    body.append((const char*)items.data(), items.size() * sizeof(T));
    return *this;
  }
  Writer& put(const std::string& text) { return put(std::vector<char>(text.begin(), text.end())); }
};

// Reads what a Writer wrote; past the end of the body (a failed request) it reads zeros and empty
// lists.
struct Reader {
  std::string body;
  size_t position = 0;

  template <class T>
  T get() {
    T value{};
    if (position + sizeof value <= body.size()) memcpy(&value, body.data() + position, sizeof value);
    position += sizeof value;
    return value;
  }
  template <class T>
  std::vector<T> getList() {
    uint64_t count = get<uint64_t>();
    if (position > body.size() || count > (body.size() - position) / sizeof(T)) count = 0;
    std::vector<T> items(count);
    memcpy(items.data(), body.data() + position, count * sizeof(T));
    position += count * sizeof(T);
    return items;
  }
  std::string getText() {
    std::vector<char> text = getList<char>();
    return std::string(text.begin(), text.end());
  }
};

static bool Transfer(int socket, char* data, size_t size, bool sending) {
  while (size > 0) {
    ssize_t done = sending ? send(socket, data, size, MSG_NOSIGNAL) : recv(socket, data, size, 0);
    if (done < 0 && errno == EINTR) continue;
    if (done <= 0) return false;
    data += done;
    size -= done;
  }
  return true;
}

static bool SendMessage(int socket, std::string body) {
  uint64_t size = body.size();
  return Transfer(socket, (char*)&size, sizeof size, true) && Transfer(socket, &body[0], size, true);
}

static bool ReceiveMessage(int socket, std::string& body) {
  uint64_t size = 0;
  if (!Transfer(socket, (char*)&size, sizeof size, false)) return false;
  body.resize(size);
  return Transfer(socket, &body[0], size, false);
}

// The entries [begin, end) of a page of count entries, cut at the end.
static std::pair<size_t, size_t> Page(size_t count, uint64_t offset, uint64_t length) {
  size_t begin = std::min<uint64_t>(offset, count);
  return {begin, begin + std::min<uint64_t>(length, count - begin)};
}

template <class T>
static std::vector<T> Slice(const std::vector<T>& items, std::pair<size_t, size_t> page) {
  return std::vector<T>(items.begin() + page.first, items.begin() + page.second);
}

static std::string Answer(Model& model, const std::string& request) {
  Reader in{request};
  Writer out;
  char opcode = in.get<char>();
  if (opcode == 'C') {  // the catalog: each region's ID, name and data fields
    out.put<uint64_t>(model.regions.size());
    for (const Region& region : model.regions) {
      out.put(region.id).put(region.name).put<uint64_t>(region.results.size());
      for (const auto& result : region.results) out.put(result.first).put(result.second);
    }
    return out.body;
  }
  uint64_t id = in.get<uint64_t>();
  int elementType = opcode == 'E' ? in.get<int>() : -1;
  uint64_t offset = in.get<uint64_t>(), length = in.get<uint64_t>();
  if (opcode == 'D') {  // a page of a data field's values
    std::vector<double> values;
    for (const Region& region : model.regions) {
      auto result = region.results.find(id);
      if (result != region.results.end()) {
        values = result->second;
        break;
      }
    }
    return out.put(Slice(values, Page(values.size(), offset, length))).body;
  }
  static const Region none;
  const Region* found = model.find(id);
  const Region& region = found ? *found : none;
  if (opcode == 'N') {  // a page of nodes: IDs, then coordinates packed as xxxyyyzzz
    auto page = Page(region.nodeIds.size(), offset, length);
    std::vector<double> coordinates = Slice(region.x, page);
    for (const std::vector<double>* axis : {&region.y, &region.z}) {
      std::vector<double> values = Slice(*axis, page);
      coordinates.insert(coordinates.end(), values.begin(), values.end());
    }
    return out.put(Slice(region.nodeIds, page)).put(coordinates).body;
  }
  // 'E', a page of the elements of one type, or of all types for -1
  std::vector<size_t> chosen;
  for (size_t i = 0; i < region.elementIds.size(); i++)
    if (elementType == -1 || region.elementTypes[i] == elementType) chosen.push_back(i);
  std::vector<int64_t> ids, nodeIds;
  std::vector<int> types, nodeCounts;
  for (size_t i : Slice(chosen, Page(chosen.size(), offset, length))) {
    ids.push_back(region.elementIds[i]);
    types.push_back(region.elementTypes[i]);
    nodeCounts.push_back((int)region.elementNodeIds[i].size());
    nodeIds.insert(nodeIds.end(), region.elementNodeIds[i].begin(), region.elementNodeIds[i].end());
  }
  return out.put(ids).put(types).put(nodeCounts).put(nodeIds).body;
}

struct Server {
  Model* model = nullptr;
  int listener = -1;
  int port = 0;
  std::thread acceptor;
  std::mutex lock;
  std::vector<std::pair<int, std::thread>> connections;
};

struct Client {
  int socket = -1;
  Model remote, local;
};

static void Serve(Server* server, int socket) {
  static Model empty;
  std::string request;
  while (ReceiveMessage(socket, request))
    if (!SendMessage(socket, Answer(server->model ? *server->model : empty, request))) break;
}

// The reply to a request; empty when the client is not connected or the connection fails.
static Reader Ask(Client* client, const Writer& request) {
  std::string reply;
  if (client->socket < 0 || !SendMessage(client->socket, request.body) || !ReceiveMessage(client->socket, reply))
    reply.clear();
  return Reader{reply};
}

static Model FetchCatalog(Client* client) {
  Reader in = Ask(client, Writer().put('C'));
  Model catalog;
  catalog.regions.resize(in.get<uint64_t>());
  for (Region& region : catalog.regions) {
    region.id = in.get<uint64_t>();
    region.name = in.getText();
    for (uint64_t count = in.get<uint64_t>(); count > 0; count--) {
      uint64_t id = in.get<uint64_t>();
      region.results[id] = in.getList<double>();
    }
  }
  return catalog;
}

extern "C" {

Server* CreateRegionCatalogServer() { return new Server; }

Server* CreateMRTServer() { return new Server; }

void SetRegionCatalog(Server* server, Model* catalog) { server->model = catalog; }

void SetMeshRegionTopology(Server* server, Model* topology) { server->model = topology; }

void StartServer(Server* server) {
  if (server->listener >= 0) return;
  server->listener = socket(AF_INET, SOCK_STREAM, 0);
  sockaddr_in address{};
  address.sin_family = AF_INET;
  address.sin_addr.s_addr = htonl(INADDR_ANY);
  socklen_t size = sizeof address;
  bind(server->listener, (sockaddr*)&address, size);
  listen(server->listener, SOMAXCONN);
  getsockname(server->listener, (sockaddr*)&address, &size);
  server->port = ntohs(address.sin_port);
  server->acceptor = std::thread([server] {
    int socket;
    while ((socket = accept(server->listener, nullptr, nullptr)) >= 0) {
      std::lock_guard<std::mutex> guard(server->lock);
      server->connections.emplace_back(socket, std::thread(Serve, server, socket));
    }
  });
}

int GetServerPort(Server* server) { return server->port; }

void Shutdown(Server* server) {
  if (server->listener < 0) return;
  shutdown(server->listener, SHUT_RDWR);
  server->acceptor.join();
  close(server->listener);
  server->listener = -1;
  for (auto& connection : server->connections) {
    shutdown(connection.first, SHUT_RDWR);
    connection.second.join();
    close(connection.first);
  }
  server->connections.clear();
}

void DisposeServer(Server* server) {
  Shutdown(server);
  delete server;
}

Client* CreateRegionCatalogClient() { return new Client; }

Client* CreatMeshAndResultDataClient() { return new Client; }

void DisconnectFromRemoteServer(Client* client) {
  if (client->socket >= 0) close(client->socket);
  client->socket = -1;
}

void ConnectToRemoteServer(Client* client, const char* host, int port) {
  DisconnectFromRemoteServer(client);
  addrinfo hints{}, *found;
  hints.ai_family = AF_INET;
  hints.ai_socktype = SOCK_STREAM;
  if (getaddrinfo(*host ? host : "localhost", std::to_string(port).c_str(), &hints, &found)) return;
  client->socket = socket(AF_INET, SOCK_STREAM, 0);
  if (connect(client->socket, found->ai_addr, found->ai_addrlen)) DisconnectFromRemoteServer(client);
  freeaddrinfo(found);
}

void DisposeClient(Client* client) {
  DisconnectFromRemoteServer(client);
  delete client;
}

Model* GET_RemoteRegionCatalog(Client* client) {
  client->remote = FetchCatalog(client);
  return &client->remote;
}

Model* GET_LocalRegionCatalog(Client* client) { return &client->local; }

void CopyRemoteCatalogToLocalCatalog(Client* client) { client->local = FetchCatalog(client); }

void UpdateLocalCatalogWithRemoteCatalog(Client* client, IListCpp* regionIds) {
  std::vector<uint64_t> ids = FromList<uint64_t>(regionIds);
  if (ids.empty()) return;
  Model remote = FetchCatalog(client);
  for (uint64_t id : ids) {
    Region* region = remote.find(id);
    if (!region) continue;
    if (Region* own = client->local.find(id))
      *own = *region;
    else
      client->local.regions.push_back(*region);
  }
}

void ExtractMinMax(Client*, Model* catalog, IListCpp* resultIds, double* min, double* max) {
  *min = INFINITY;
  *max = -INFINITY;
  for (uint64_t id : FromList<uint64_t>(resultIds))
    for (const Region& region : catalog->regions) {
      auto result = region.results.find(id);
      if (result == region.results.end()) continue;
      for (double value : result->second) {
        *min = std::min(*min, value);
        *max = std::max(*max, value);
      }
    }
}

void GetNodes(Client* client, uint64_t regionId, uint64_t offset, uint64_t length, IListCpp** nodeIds,
              IListCpp** nodeCoordinates) {
  Reader in = Ask(client, Writer().put('N').put(regionId).put(offset).put(length));
  *nodeIds = ToList(in.getList<int64_t>());
  *nodeCoordinates = ToList(in.getList<double>());
}

void GetElements(Client* client, uint64_t regionId, int elementType, uint64_t offset, uint64_t length,
                 IListCpp** elementIds, IListCpp** elementTypes, IListCpp** elementNodeCounts,
                 IListCpp** elementNodeIds) {
  Reader in = Ask(client, Writer().put('E').put(regionId).put(elementType).put(offset).put(length));
  *elementIds = ToList(in.getList<int64_t>());
  *elementTypes = ToList(in.getList<int>());
  *elementNodeCounts = ToList(in.getList<int>());
  *elementNodeIds = ToList(in.getList<int64_t>());
}

void GetNodeData(Client* client, uint64_t resultId, uint64_t offset, uint64_t length, IListCpp** nodeData) {
  Reader in = Ask(client, Writer().put('D').put(resultId).put(offset).put(length));
  *nodeData = ToList(in.getList<double>());
}
}
