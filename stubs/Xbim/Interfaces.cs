// Stand-in for xbim (Xbim.Ifc4.Interfaces), which no registry here serves: the IFC entity interfaces
// with the members that the program reads.
using System.Collections.Generic;

namespace Xbim.Ifc4.Interfaces
{
    public enum IfcSlabTypeEnum { FLOOR, ROOF, LANDING, BASESLAB, USERDEFINED, NOTDEFINED }

    public enum IfcUnitEnum
    {
        ABSORBEDDOSEUNIT, AMOUNTOFSUBSTANCEUNIT, AREAUNIT, DOSEEQUIVALENTUNIT, ELECTRICCAPACITANCEUNIT,
        ELECTRICCHARGEUNIT, ELECTRICCONDUCTANCEUNIT, ELECTRICCURRENTUNIT, ELECTRICRESISTANCEUNIT,
        ELECTRICVOLTAGEUNIT, ENERGYUNIT, FORCEUNIT, FREQUENCYUNIT, ILLUMINANCEUNIT, INDUCTANCEUNIT,
        LENGTHUNIT, LUMINOUSFLUXUNIT, LUMINOUSINTENSITYUNIT, MAGNETICFLUXDENSITYUNIT, MAGNETICFLUXUNIT,
        MASSUNIT, PLANEANGLEUNIT, POWERUNIT, PRESSUREUNIT, RADIOACTIVITYUNIT, SOLIDANGLEUNIT,
        THERMODYNAMICTEMPERATUREUNIT, TIMEUNIT, VOLUMEUNIT, USERDEFINED
    }

    public interface IIfcBuilding
    {
        double? ElevationOfRefHeight { get; }
        IEnumerable<IIfcBuildingStorey> BuildingStoreys { get; }
    }

    public interface IIfcBuildingStorey
    {
        double? Elevation { get; }
    }

    public interface IIfcBuildingElement
    {
        IIfcBuildingStorey IsContainedIn { get; }
        IIfcProductRepresentation Representation { get; }
        IIfcObjectPlacement ObjectPlacement { get; }
    }

    public interface IIfcWall : IIfcBuildingElement { }

    public interface IIfcBuildingElementProxy : IIfcBuildingElement { }

    public interface IIfcSlab : IIfcBuildingElement
    {
        IfcSlabTypeEnum? PredefinedType { get; }
    }

    public interface IIfcProductRepresentation
    {
        IEnumerable<IIfcRepresentation> Representations { get; }
    }

    /// <summary>
    /// Items is a plain sequence of objects here, so callers pick items out by type checks; xbim
    /// types it as a set of IIfcRepresentationItem.
    /// </summary>
    public interface IIfcRepresentation
    {
        string RepresentationIdentifier { get; }
        string RepresentationType { get; }
        IEnumerable<object> Items { get; }
    }

    public interface IIfcObjectPlacement { }

    public interface IIfcLocalPlacement : IIfcObjectPlacement
    {
        IIfcObjectPlacement PlacementRelTo { get; }
        IIfcAxis2Placement RelativePlacement { get; }
    }

    public interface IIfcAxis2Placement { }

    public interface IIfcAxis2Placement3D : IIfcAxis2Placement
    {
        IIfcCartesianPoint Location { get; }
        IIfcDirection Axis { get; }
        IIfcDirection RefDirection { get; }
    }

    public interface IIfcAxis2Placement2D : IIfcAxis2Placement
    {
        IIfcCartesianPoint Location { get; }
        IIfcDirection RefDirection { get; }
    }

    public interface IIfcCartesianPoint
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
    }

    public interface IIfcDirection
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
    }

    public interface IIfcBoundingBox
    {
        IIfcCartesianPoint Corner { get; }
        double XDim { get; }
        double YDim { get; }
    }

    /// <summary>
    /// Units is a plain sequence of objects here, where xbim gives IIfcUnit values.
    /// </summary>
    public interface IIfcUnitAssignment
    {
        IEnumerable<object> Units { get; }
    }

    public interface IIfcNamedUnit
    {
        IfcUnitEnum UnitType { get; }
        string Symbol { get; }
    }

    public interface IIfcExtrudedAreaSolid
    {
        IIfcProfileDef SweptArea { get; }
        IIfcAxis2Placement3D Position { get; }
    }

    public interface IIfcProfileDef { }

    public interface IIfcArbitraryClosedProfileDef : IIfcProfileDef
    {
        IIfcCurve OuterCurve { get; }
    }

    public interface IIfcRectangleProfileDef : IIfcProfileDef
    {
        IIfcAxis2Placement2D Position { get; }
        double XDim { get; }
        double YDim { get; }
    }

    public interface IIfcCurve { }

    public interface IIfcPolyline : IIfcCurve
    {
        IEnumerable<IIfcCartesianPoint> Points { get; }
    }

    public interface IIfcFacetedBrep
    {
        IIfcClosedShell Outer { get; }
    }

    public interface IIfcClosedShell
    {
        IEnumerable<IIfcFace> CfsFaces { get; }
    }

    public interface IIfcFace
    {
        IEnumerable<IIfcFaceBound> Bounds { get; }
    }

    public interface IIfcFaceBound
    {
        IIfcPolyLoop Bound { get; }
    }

    public interface IIfcPolyLoop
    {
        IEnumerable<IIfcCartesianPoint> Polygon { get; }
    }

    public interface IIfcGeometricCurveSet
    {
        IEnumerable<object> Elements { get; }
    }
}
