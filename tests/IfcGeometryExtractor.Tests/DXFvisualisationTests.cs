/*
 * Builds a drawing with two points on one layer and a wall segment on another, saves it to a
 * temporary file and reads the text back as group code and value pairs. The pairs are grouped into
 * records. Each record is reduced to its type, name, layer, coordinates, radius and colour values,
 * so layers and entities can be compared as short strings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BimGisCad.Representation.Geometry.Composed;
using BimGisCad.Representation.Geometry.Elementary;
using Xunit;
using static IfcGeometryExtractor.DXFvisualisation;

namespace IfcGeometryExtractor.Tests
{
    public class DXFvisualisationTests
    {
        [Fact]
        public void SavedDrawingHoldsLayersPointsCirclesAndWall()
        {
            string path = Path.GetTempFileName();
            var dxf = new DXFvisualisation();
            dxf.PointsToDXF(Point2.Create(1, 2), "Points", DXFcolor.red);
            dxf.PointsToDXF(Point2.Create(3, 4.5), "Points", DXFcolor.red);
            dxf.WallToDXF(Segment2.Create(Point2.Create(0, 0), Point2.Create(5, 0)), "Walls", DXFcolor.blue);

            dxf.SaveDXF(path);

            // The file is a list of group code and value pairs; each record starts at code 0.
            var records = new List<List<(int Code, string Value)>>();
            // Lines are taken two at a time, so the file must begin with a code 0 pair; any other
            // first code would leave Last() with no record to add to.
            foreach (var pair in File.ReadAllLines(path).Chunk(2))
            {
                if (pair[0].Trim() == "0")
                {
                    records.Add(new List<(int, string)>());
                }
                records.Last().Add((int.Parse(pair[0]), pair[1]));
            }
            string Describe(List<(int Code, string Value)> record) =>
                string.Join(" ", record.Where(p => p.Code == 0 || p.Code == 2 || p.Code == 8 || (p.Code >= 10 && p.Code < 50) || p.Code == 62 || p.Code == 420).Select(p => p.Value));
            Assert.Equal(new[] { "LAYER Points 1 16711680", "LAYER Walls 5 255" }, records.Where(r => r[0].Value == "LAYER").Select(Describe));
            // Each point yields a POINT followed by a CIRCLE of radius 0.2 around it, and the wall
            // yields one LINE at height 0.
            Assert.Equal(new[] { "POINT Points 1 2 0", "CIRCLE Points 1 2 0 0.2", "POINT Points 3 4.5 0", "CIRCLE Points 3 4.5 0 0.2", "LINE Walls 0 0 0 5 0 0" },
                records.Where(r => r[0].Value is "POINT" or "CIRCLE" or "LINE").Select(Describe));
            Assert.Equal("EOF", records.Last()[0].Value);
        }
    }
}
