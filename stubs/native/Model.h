// Stand-in for the study program's model, as both native stand-ins share it (see README): one
// handle is the region catalog, the mesh region topology and the region iterator.
#pragma once
#include <cstdint>
#include <map>
#include <string>
#include <vector>

struct Region {
  uint64_t id = 0;
  std::string name;
  std::vector<int64_t> nodeIds;
  std::vector<double> x, y, z;
  std::vector<int64_t> elementIds;
  std::vector<int> elementTypes;
  std::vector<std::vector<int64_t>> elementNodeIds;
  // Data fields by result ID: one value per node, in node order.
  std::map<uint64_t, std::vector<double>> results;
};

struct Model {
  std::vector<Region> regions;

  Region* find(uint64_t id) {
    for (Region& region : regions)
      if (region.id == id) return &region;
    return nullptr;
  }
};
