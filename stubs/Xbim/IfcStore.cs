// Stand-in for xbim (Xbim.Ifc.IfcStore), which no registry here serves: opens an IFC file from its
// own STEP text; each #id is one object, and the spatial relations are joined once on opening.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xbim.Ifc4;
using Xbim.IO;

namespace Xbim.Ifc
{
    public class IfcStore
    {
        private readonly Dictionary<int, IfcEntity> entities = new Dictionary<int, IfcEntity>();

        public IEnumerable<object> Instances => entities.Values;

        /// <summary>
        /// Throws when the file is missing or its text is not STEP.
        /// </summary>
        public static IfcStore Open(string path)
        {
            var model = new IfcStore();
            foreach (var record in StepReader.Read(File.ReadAllText(path)))
            {
                var entity = IfcEntity.Types.TryGetValue(record.Type, out var create) ? create() : new IfcEntity();
                entity.Model = model;
                entity.Label = record.Id;
                entity.Type = record.Type;
                entity.Args = record.Args;
                model.entities[record.Id] = entity;
            }
            foreach (var rel in model.entities.Values.Where(e => e.Type == "IFCRELAGGREGATES"))
            {
                rel.Ref<IfcEntity>(4)?.Parts.AddRange(rel.List<IfcEntity>(5));
            }
            foreach (var rel in model.entities.Values.Where(e => e.Type == "IFCRELCONTAINEDINSPATIALSTRUCTURE"))
            {
                foreach (var element in rel.List<IfcEntity>(4))
                {
                    element.ContainedIn = rel.Ref<IfcEntity>(5);
                }
            }
            return model;
        }

        internal IfcEntity Get(int id) => entities.GetValueOrDefault(id);

        public void Close()
        {
            entities.Clear();
        }
    }
}
