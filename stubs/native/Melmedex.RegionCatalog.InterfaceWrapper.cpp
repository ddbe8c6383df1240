// Stand-in for the native region catalog wrapper, with the study program's model loader: reads a
// plain text model file (see README) into a Model whose handle serves as catalog and topology.
#include "Model.h"
#include <fstream>
#include <iterator>
#include <sstream>

extern "C" {

Model* LoadModel(const char* path) {
  Model* model = new Model;
  std::ifstream file(path);
  std::string line, kind;
  while (std::getline(file, line)) {
    std::istringstream in(line);
    if (!(in >> kind)) continue;
    if (kind == "region") {
      model->regions.emplace_back();
      in >> model->regions.back().id >> std::ws;
      std::getline(in, model->regions.back().name);
      continue;
    }
    if (model->regions.empty()) continue;  // records belong to the region line before them
    Region& region = model->regions.back();
    if (kind == "node") {
      int64_t id;
      double x, y, z;
      in >> id >> x >> y >> z;
      region.nodeIds.push_back(id);
      region.x.push_back(x);
      region.y.push_back(y);
      region.z.push_back(z);
    } else if (kind == "element") {
      int64_t id;
      int type;
      in >> id >> type;
      region.elementIds.push_back(id);
      region.elementTypes.push_back(type);
      region.elementNodeIds.emplace_back(std::istream_iterator<int64_t>(in), std::istream_iterator<int64_t>());
    } else if (kind == "result") {
      uint64_t id;
      in >> id;
      region.results[id].assign(std::istream_iterator<double>(in), std::istream_iterator<double>());
    }
  }
  return model;
}

Model* IRegionCatalog_GetRegions(Model* catalog) { return catalog; }

Region* IRegionCatalog_GetRegion(Model* catalog, uint64_t id) { return catalog->find(id); }

// An unknown region's handle is null: it reads as ID 0 with no name.
uint64_t Region_GetId(Region* region) { return region ? region->id : 0; }

const char* Region_GetName(Region* region) { return region ? region->name.c_str() : nullptr; }

int RegionIterator_Count(Model* catalog) { return (int)catalog->regions.size(); }

Region* RegionIterator_At(Model* catalog, int index) { return &catalog->regions[index]; }
}
