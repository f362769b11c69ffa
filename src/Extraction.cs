/*
 * Finds the building storey nearest the building's reference height and selects building elements
 * that are contained in it. The constructor picks that storey once and keeps it in groundStorey.
 * The three query methods compare each element's containing storey with it by reference and return
 * lazy sequences, so each enumeration reruns the filter over all model instances.
 */
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IfcGeometryExtractor
{
    public class Extraction
    {
        private IfcStore model;
        private IIfcBuildingStorey groundStorey;

        public Extraction(IfcStore model)
        {
            this.model = model;
            groundStorey = GetGroundFloor();
        }

        /// <summary>
        /// Only the first building is read, and a missing ElevationOfRefHeight counts as 0. With a
        /// reference of 0 and storeys at -3, 0.1 and 3, the distances are 3, 0.1 and 3, so the 0.1
        /// storey is chosen; on a tie the first matching entry is returned. With no storeys, Min
        /// throws.
        /// </summary>
        private IIfcBuildingStorey GetGroundFloor()
        {
            var bld = model.Instances.OfType<IIfcBuilding>().FirstOrDefault();
            double refElevBld = bld.ElevationOfRefHeight.HasValue ? bld.ElevationOfRefHeight.Value : 0;
            var storeys = bld.BuildingStoreys;
            var dist = new Dictionary<IIfcBuildingStorey, double>();
            foreach (var s in storeys)
            {
                dist.Add(s, Math.Abs(refElevBld - s.Elevation.Value));
            }
            double minVal = dist.Values.Min();
            return dist.Where(s => s.Value == minVal).Select(s => s.Key).FirstOrDefault();
        }

        public IEnumerable<IIfcBuildingElement> GetWallsOnGround()
        {
            // The interface check also accepts every wall subtype.
            IEnumerable<IIfcBuildingElement> walls = model.Instances.OfType<IIfcBuildingElement>()
                .Where(s => s is IIfcWall)
                .Where(b => b.IsContainedIn == groundStorey);

            return walls;
        }

        public IEnumerable<IIfcBuildingElement> GetProxysOnGround()
        {
            IEnumerable<IIfcBuildingElement> proxys = model.Instances.OfType<IIfcBuildingElement>()
                .Where(s => s is IIfcBuildingElementProxy)
                .Where(b => b.IsContainedIn == groundStorey);

            return proxys;
        }

        public IEnumerable<IIfcBuildingElement> GetSlabsOnGround()
        {
            // Roof slabs are left out; every other predefined type is kept.
            IEnumerable<IIfcBuildingElement> slabs = model.Instances.OfType<IIfcSlab>()
                .Where(s => s.PredefinedType != Xbim.Ifc4.Interfaces.IfcSlabTypeEnum.ROOF)
                .Where(b => b.IsContainedIn == groundStorey);
            return slabs;
        }
    }
}
