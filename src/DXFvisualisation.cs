/*
 * Collects 2D geometry as DXF entities in one in-memory netDxf document and writes it to a file.
 * The constructor creates the document. The drawing methods add either a point with a marker
 * circle or a single line, each on a layer named by the caller and coloured through GetDXFColor.
 * SaveDXF then writes everything added so far. All entities are drawn at Z 0.
 */
using BimGisCad.Representation.Geometry.Elementary;
using BimGisCad.Representation.Geometry.Composed;
using IO = System.IO;

using netDxf;
using netDxf.Tables;
using netDxf.Entities;

namespace IfcGeometryExtractor
{
    public class DXFvisualisation
    {
        /// <summary>
        /// Every drawing call adds to this document, and nothing reaches disk until SaveDXF is
        /// called.
        /// </summary>
        DxfDocument dxf;
        public DXFvisualisation()
        {
            dxf = new DxfDocument();
        }

        public void SaveDXF(string path)
        {
            dxf.Save(path);
        }


        public void PointsToDXF(Point2 ptXY, string layerName, DXFcolor color)
        {
            
            Layer layer = new Layer(layerName);
            netDxf.Entities.Point point = new netDxf.Entities.Point(ptXY.X, ptXY.Y, 0.0);
            // The circle of radius 0.2 marks the same spot as the point, and both go on the same
            // layer with the same colour.
            netDxf.Entities.Circle circle = new Circle(new Vector2(ptXY.X, ptXY.Y), 0.2);

            layer.Color = GetDXFColor(color);
            point.Layer = layer;
            circle.Layer = layer;
            dxf.AddEntity(point);
            dxf.AddEntity(circle);

        }


        public void WallToDXF(Segment2 wallLine, string layerName, DXFcolor color)
        {
            Vector2 vStart = new Vector2(wallLine.Start.X, wallLine.Start.Y);
            Vector2 vEnd = new Vector2(wallLine.End.X, wallLine.End.Y);
            netDxf.Entities.Line line = new Line(vStart, vEnd);
            // A new Layer object is created for each line, named by layerName and coloured through
            // GetDXFColor.
            line.Layer = new Layer(layerName);
            line.Layer.Color = GetDXFColor(color);
            dxf.AddEntity(line);
        }

        /// <summary>
        /// Maps the enum to true colours given as RGB. All six members are matched, so the white
        /// default is reached only by values cast from outside the enum.
        /// </summary>
        private AciColor GetDXFColor(DXFcolor color)
        {
            switch (color)
            {
                case DXFcolor.red:
                    return new AciColor(255, 0, 0);
                case DXFcolor.green:
                    return new AciColor(0, 255, 0);
                case DXFcolor.blue:
                    return new AciColor(0, 0, 255);
                case DXFcolor.yellow:
                    return new AciColor(255, 255, 0);
                case DXFcolor.magenta:
                    return new AciColor(255, 0, 255);
                case DXFcolor.cyan:
                    return new AciColor(0, 255, 255);
                default:
                    return new AciColor(255,255,255);
            }
        }

        public enum DXFcolor
        {
            red,
            green,
            blue,
            cyan,
            yellow,
            magenta
        }
    }
}
