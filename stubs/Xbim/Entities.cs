// Stand-in for xbim (Xbim.Ifc4), which no registry here serves: the IFC entities that the program
// reads, each taking its members from the attribute values of its STEP record, in IFC2X3 and IFC4
// files alike. Entities that nothing reads are kept as plain IfcEntity objects.
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;

namespace Xbim.Ifc4
{
    internal class IfcEntity
    {
        /// <summary>
        /// IFCWALLSTANDARDCASE is built as a plain IfcWall and IFCFACEOUTERBOUND as a plain
        /// IfcFaceBound, so no type check can tell them apart here, whereas xbim has a class for
        /// each. A type that is not in this table becomes a bare IfcEntity that implements none of
        /// the interfaces.
        /// </summary>
        internal static readonly Dictionary<string, Func<IfcEntity>> Types = new Dictionary<string, Func<IfcEntity>>
        {
            { "IFCBUILDING", () => new IfcBuilding() },
            { "IFCBUILDINGSTOREY", () => new IfcBuildingStorey() },
            { "IFCWALL", () => new IfcWall() },
            { "IFCWALLSTANDARDCASE", () => new IfcWall() },
            { "IFCBUILDINGELEMENTPROXY", () => new IfcBuildingElementProxy() },
            { "IFCSLAB", () => new IfcSlab() },
            { "IFCPRODUCTDEFINITIONSHAPE", () => new IfcProductDefinitionShape() },
            { "IFCSHAPEREPRESENTATION", () => new IfcShapeRepresentation() },
            { "IFCLOCALPLACEMENT", () => new IfcLocalPlacement() },
            { "IFCAXIS2PLACEMENT3D", () => new IfcAxis2Placement3D() },
            { "IFCAXIS2PLACEMENT2D", () => new IfcAxis2Placement2D() },
            { "IFCCARTESIANPOINT", () => new IfcCartesianPoint() },
            { "IFCDIRECTION", () => new IfcDirection() },
            { "IFCBOUNDINGBOX", () => new IfcBoundingBox() },
            { "IFCUNITASSIGNMENT", () => new IfcUnitAssignment() },
            { "IFCSIUNIT", () => new IfcSIUnit() },
            { "IFCCONVERSIONBASEDUNIT", () => new IfcConversionBasedUnit() },
            { "IFCEXTRUDEDAREASOLID", () => new IfcExtrudedAreaSolid() },
            { "IFCARBITRARYCLOSEDPROFILEDEF", () => new IfcArbitraryClosedProfileDef() },
            { "IFCRECTANGLEPROFILEDEF", () => new IfcRectangleProfileDef() },
            { "IFCPOLYLINE", () => new IfcPolyline() },
            { "IFCFACETEDBREP", () => new IfcFacetedBrep() },
            { "IFCCLOSEDSHELL", () => new IfcClosedShell() },
            { "IFCFACE", () => new IfcFace() },
            { "IFCFACEOUTERBOUND", () => new IfcFaceBound() },
            { "IFCFACEBOUND", () => new IfcFaceBound() },
            { "IFCPOLYLOOP", () => new IfcPolyLoop() },
            { "IFCGEOMETRICCURVESET", () => new IfcGeometricCurveSet() },
        };

        internal IfcStore Model;
        internal int Label;
        internal string Type;
        internal List<object> Args;
        // Filled by IfcStore.Open from IFCRELCONTAINEDINSPATIALSTRUCTURE and IFCRELAGGREGATES.
        internal IfcEntity ContainedIn;
        internal List<IfcEntity> Parts = new List<IfcEntity>();

        public override string ToString() => "#" + Label + "=" + Type;

        // A reference is kept as the int #id and looked up in the model when it is read.
        private object Resolve(object value) => value is int id ? Model.Get(id) : value;

        internal object Arg(int i) => i < Args.Count ? Resolve(Args[i]) : null;

        internal T Ref<T>(int i) where T : class => Arg(i) as T;

        internal string Str(int i) => Arg(i) as string;

        internal IEnumerable<T> List<T>(int i) => (Arg(i) as List<object> ?? new List<object>()).Select(Resolve).OfType<T>();
    }

    internal class IfcBuilding : IfcEntity, IIfcBuilding
    {
        public double? ElevationOfRefHeight => Arg(9) as double?;
        public IEnumerable<IIfcBuildingStorey> BuildingStoreys => Parts.OfType<IIfcBuildingStorey>();
    }

    internal class IfcBuildingStorey : IfcEntity, IIfcBuildingStorey
    {
        public double? Elevation => Arg(9) as double?;
    }

    internal class IfcBuildingElement : IfcEntity, IIfcBuildingElement
    {
        /// <summary>
        /// Gives null here when the containing structure is a building, site or space and not a
        /// storey, whereas xbim's IsContainedIn gives any spatial structure element.
        /// </summary>
        public IIfcBuildingStorey IsContainedIn => ContainedIn as IIfcBuildingStorey;
        public IIfcProductRepresentation Representation => Ref<IIfcProductRepresentation>(6);
        public IIfcObjectPlacement ObjectPlacement => Ref<IIfcObjectPlacement>(5);
    }

    internal class IfcWall : IfcBuildingElement, IIfcWall { }

    internal class IfcBuildingElementProxy : IfcBuildingElement, IIfcBuildingElementProxy { }

    internal class IfcSlab : IfcBuildingElement, IIfcSlab
    {
        public IfcSlabTypeEnum? PredefinedType => Enum.TryParse(Str(8), out IfcSlabTypeEnum type) ? type : null;
    }

    internal class IfcProductDefinitionShape : IfcEntity, IIfcProductRepresentation
    {
        public IEnumerable<IIfcRepresentation> Representations => List<IIfcRepresentation>(2);
    }

    internal class IfcShapeRepresentation : IfcEntity, IIfcRepresentation
    {
        public string RepresentationIdentifier => Str(1);
        public string RepresentationType => Str(2);
        public IEnumerable<object> Items => List<object>(3);
    }

    internal class IfcLocalPlacement : IfcEntity, IIfcLocalPlacement
    {
        public IIfcObjectPlacement PlacementRelTo => Ref<IIfcObjectPlacement>(0);
        public IIfcAxis2Placement RelativePlacement => Ref<IIfcAxis2Placement>(1);
    }

    internal class IfcAxis2Placement3D : IfcEntity, IIfcAxis2Placement3D
    {
        public IIfcCartesianPoint Location => Ref<IIfcCartesianPoint>(0);
        public IIfcDirection Axis => Ref<IIfcDirection>(1);
        public IIfcDirection RefDirection => Ref<IIfcDirection>(2);
    }

    internal class IfcAxis2Placement2D : IfcEntity, IIfcAxis2Placement2D
    {
        public IIfcCartesianPoint Location => Ref<IIfcCartesianPoint>(0);
        public IIfcDirection RefDirection => Ref<IIfcDirection>(1);
    }

    internal class IfcCoordinates : IfcEntity
    {
        /// <summary>
        /// A missing Y or Z gives 0 here. For the Z of a 2D point, xbim gives NaN instead.
        /// </summary>
        public double X => List<double>(0).First();
        public double Y => List<double>(0).ElementAtOrDefault(1);
        public double Z => List<double>(0).ElementAtOrDefault(2);
    }

    internal class IfcCartesianPoint : IfcCoordinates, IIfcCartesianPoint { }

    internal class IfcDirection : IfcCoordinates, IIfcDirection { }

    internal class IfcBoundingBox : IfcEntity, IIfcBoundingBox
    {
        public IIfcCartesianPoint Corner => Ref<IIfcCartesianPoint>(0);
        public double XDim => (double)Arg(1);
        public double YDim => (double)Arg(2);
    }

    internal class IfcUnitAssignment : IfcEntity, IIfcUnitAssignment
    {
        public IEnumerable<object> Units => List<object>(0);
    }

    internal class IfcNamedUnit : IfcEntity
    {
        // Symbols of the prefixes and names, so that MILLI METRE gives "mm" and FOOT gives "ft"; any
        // other prefix or name stands as it is written.
        private static readonly Dictionary<string, string> Symbols = new Dictionary<string, string>
        {
            { "MILLI", "m" }, { "CENTI", "c" }, { "DECI", "d" }, { "METRE", "m" }, { "FOOT", "ft" }, { "INCH", "in" }
        };

        public IfcUnitEnum UnitType => Enum.Parse<IfcUnitEnum>(Str(1));

        internal static string SymbolOf(string name) => name == null ? "" : Symbols.GetValueOrDefault(name, name);
    }

    internal class IfcSIUnit : IfcNamedUnit, IIfcNamedUnit
    {
        public string Symbol => SymbolOf(Str(2)) + SymbolOf(Str(3));
    }

    internal class IfcConversionBasedUnit : IfcNamedUnit, IIfcNamedUnit
    {
        public string Symbol => SymbolOf(Str(2));
    }

    internal class IfcExtrudedAreaSolid : IfcEntity, IIfcExtrudedAreaSolid
    {
        public IIfcProfileDef SweptArea => Ref<IIfcProfileDef>(0);
        public IIfcAxis2Placement3D Position => Ref<IIfcAxis2Placement3D>(1);
    }

    internal class IfcArbitraryClosedProfileDef : IfcEntity, IIfcArbitraryClosedProfileDef
    {
        public IIfcCurve OuterCurve => Ref<IIfcCurve>(2);
    }

    internal class IfcRectangleProfileDef : IfcEntity, IIfcRectangleProfileDef
    {
        public IIfcAxis2Placement2D Position => Ref<IIfcAxis2Placement2D>(2);
        public double XDim => (double)Arg(3);
        public double YDim => (double)Arg(4);
    }

    internal class IfcPolyline : IfcEntity, IIfcPolyline
    {
        public IEnumerable<IIfcCartesianPoint> Points => List<IIfcCartesianPoint>(0);
    }

    internal class IfcFacetedBrep : IfcEntity, IIfcFacetedBrep
    {
        public IIfcClosedShell Outer => Ref<IIfcClosedShell>(0);
    }

    internal class IfcClosedShell : IfcEntity, IIfcClosedShell
    {
        public IEnumerable<IIfcFace> CfsFaces => List<IIfcFace>(0);
    }

    internal class IfcFace : IfcEntity, IIfcFace
    {
        public IEnumerable<IIfcFaceBound> Bounds => List<IIfcFaceBound>(0);
    }

    internal class IfcFaceBound : IfcEntity, IIfcFaceBound
    {
        public IIfcPolyLoop Bound => Ref<IIfcPolyLoop>(0);
    }

    internal class IfcPolyLoop : IfcEntity, IIfcPolyLoop
    {
        public IEnumerable<IIfcCartesianPoint> Polygon => List<IIfcCartesianPoint>(0);
    }

    internal class IfcGeometricCurveSet : IfcEntity, IIfcGeometricCurveSet
    {
        public IEnumerable<object> Elements => List<object>(0);
    }
}
