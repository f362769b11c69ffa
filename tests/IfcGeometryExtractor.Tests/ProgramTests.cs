/*
 * Runs the console program end to end on a sample model, then calls the extraction and calculation
 * classes directly. Run swaps the Console's input and output for in-memory text, so each
 * end-to-end test feeds its answers as lines and reads back everything printed. Every test that
 * writes files works on its own copy of the sample and finds the outline file next to that copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BimGisCad.Representation.Geometry.Composed;
using BimGisCad.Representation.Geometry.Elementary;
using Xbim.Ifc;
using Xunit;

// The program writes to the one Console, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IfcGeometryExtractor.Tests
{
    public class ProgramTests
    {
        // The five kept slabs of sample.ifc in metres, moved by the building's placement to 100 / 200.
        private static readonly string[] Outlines =
        {
            "POLYGON((100 200, 110 200, 110 204, 106 204, 106 209, 100 209, 100 200))",
            "POLYGON((118 201, 120 201, 120 205, 118 205, 118 201))",
            "POLYGON((130 200, 133 200, 133 202, 130 202, 130 200))",
            "POLYGON((140 200, 142 200, 142 202, 140 202, 140 200))",
            "POLYGON((150 200, 153 200, 153 201, 150 201, 150 200))",
        };

        /// <summary>
        /// The argument array is wrapped in an object array so the entry point receives it as its
        /// one string[] parameter.
        /// </summary>
        private static string Run(string input, params string[] args)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            Console.SetIn(new StringReader(input));
            typeof(Extraction).Assembly.EntryPoint.Invoke(null, new object[] { args });
            return output.ToString();
        }

        // A copy of the sample in a new folder whose name holds a dot.
        private static string CopySample()
        {
            // The dot in the folder name makes the expected file name show that the output name
            // comes from the model's file name alone, with its dot turned into an underscore.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "plans.v2-" + Guid.NewGuid())).FullName;
            File.Copy("sample.ifc", Path.Combine(dir, "sample.ifc"));
            return Path.Combine(dir, "sample.ifc");
        }

        private static string WktFile(string model) => Path.Combine(Path.GetDirectoryName(model), "sample_ifc_WKT_contour_Slabs.txt");

        [Fact]
        public void EpsgArgumentWritesEwktOutlineOfEachGroundSlab()
        {
            string model = CopySample();

            string printed = Run("", model, "-epsg", "25832");

            Assert.Contains("Model successfully loaded.", printed);
            Assert.Contains("There are 5 Slabs at ground storey.", printed);
            // Each outline is one line prefixed by the SRID from the argument, in the same slab
            // order as Outlines.
            Assert.Equal(string.Concat(Outlines.Select(o => "SRID=25832;" + o + "\n")), File.ReadAllText(WktFile(model)));
        }

        [Fact]
        public void PathAloneWritesWktWithoutSrid()
        {
            string model = CopySample();

            Run("", model);

            Assert.Equal(string.Concat(Outlines.Select(o => o + "\n")), File.ReadAllText(WktFile(model)));
        }

        [Fact]
        public void PromptsWriteWktAndTheLastOutlinesPoints()
        {
            string model = CopySample();
            string points = Path.Combine(Path.GetDirectoryName(model), "points.txt");

            // Three answers are read from input: the model path, the points file path and an empty
            // line.
            Run(model + "\n" + points + "\n\n");

            Assert.Equal(string.Concat(Outlines.Select(o => o + "\n")), File.ReadAllText(WktFile(model)));
            // The points file lists the last outline's vertices, one x y pair per line, without
            // repeating the closing point 150 200.
            Assert.Equal("150 200\n153 200\n153 201\n150 201\n", File.ReadAllText(points));
        }

        [Theory]
        [InlineData("Missing argument or value", "m.ifc", "-epsg")]
        [InlineData("Not a valid epsg code", "m.ifc", "-epsg", "EPSG:25832")]
        [InlineData("Invalid argument", "m.ifc", "-srid", "25832")]
        public void WrongArgumentsAreRejected(string message, params string[] args)
        {
            // The message must be the whole output, so nothing else may be printed before the
            // arguments are rejected.
            Assert.Equal(message, Run("", args).Trim());
        }

        [Fact]
        public void MissingFileLoadsNoModel()
        {
            Assert.Contains("NO model loaded.", Run("", "missing.ifc"));
        }

        [Fact]
        public void ExtractionPicksGroundWallAndProxyAndAxisGivesTheWallLine()
        {
            var extr = new Extraction(IfcStore.Open("sample.ifc"));
            var calc = new Calculation();

            var wall = Assert.Single(extr.GetWallsOnGround());
            Assert.Single(extr.GetProxysOnGround());
            // The placement is computed before the axis is read. The expected segment stays in the
            // model's own units, unlike the metre outlines above.
            calc.GetAbsolutePlacement(wall.ObjectPlacement);
            var axis = calc.GetAxisGeometry(wall.Representation.Representations.Single(r => r.RepresentationIdentifier == "Axis"));

            Assert.Equal(new List<Segment2> { Segment2.Create(Point2.Create(160000, 200000), Point2.Create(165000, 200000)) }, axis);
        }

        [Fact]
        public void OutlineOfOverlappingSolidsFollowsEachCrossingInTurn()
        {
            // A slab body of three overlapping extrusions: its outline steps down twice.
            var calc = new Calculation();
            var lines = new List<Segment2>();
            // The rectangles run from (0,7), (4,4) and (7,0) up to the shared corner (10,9). Each
            // is added as four edges, the last closing back to the first.
            foreach (var (minX, minY) in new[] { (0, 7), (4, 4), (7, 0) })
            {
                var corners = new[] { Point2.Create(minX, minY), Point2.Create(10, minY), Point2.Create(10, 9), Point2.Create(minX, 9) };
                for (int i = 0; i < 4; i++)
                {
                    lines.Add(Segment2.Create(corners[i], corners[(i + 1) % 4]));
                }
            }
            calc.CleanUpWallLines(lines, 0);

            var outline = calc.GetPolygonPts(new List<Segment2>(calc.WallLinedClean));

            // Only the outer edges remain, stepping from 0 7 through 4 4 to 7 0 before following
            // the shared right and top sides.
            Assert.Equal("POLYGON((0 7, 4 7, 4 4, 7 4, 7 0, 10 0, 10 9, 0 9, 0 7))", new Output().CreateWKTstring(outline));
        }

        [Theory]
        [InlineData("m", 2.5)]
        [InlineData("mm", 0.0025)]
        [InlineData("cm", 0.025)]
        [InlineData("dm", 0.25)]
        [InlineData("ft", 0.762)]
        [InlineData("in", 0.0635)]
        [InlineData("yd", 2.5)]
        public void ConvertToMeterScalesByUnit(string unit, double metres)
        {
            // The 2.5 long segment is scaled by the unit's factor: ft gives 2.5 × 0.3048 = 0.762
            // and mm gives 0.0025. The end X is compared to 12 decimal places.
            var seg = Segment2.Create(Point2.Create(0, 0), Point2.Create(2.5, 0));

            var converted = new Calculation().ConvertToMeter(new List<Segment2> { seg }, unit).Single();

            Assert.Equal(metres, converted.End.X, 12);
        }
    }
}
