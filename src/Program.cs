/*
 * Reads an IFC path, an optional EPSG code and an optional output path from the arguments or the
 * console, loads the model and picks ground-storey elements through Extraction. For each element,
 * Calculation turns a Body, Footprint, Box or Axis representation into 2D segments. Slab segments
 * form one list per element, while wall segments share one list. Each list is converted to metres,
 * cleaned, turned into a polygon and written as a WKT line next to the input file. When an output
 * path was given, the last polygon's points are also written there.
 */
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.IO;
using System.Diagnostics;
using BimGisCad.Representation.Geometry.Elementary;
using BimGisCad.Representation.Geometry.Composed;

namespace IfcGeometryExtractor
{
    class Program
    {
        /// <summary>
        /// Accepted argument forms are a path alone, or a path followed by "-epsg" and an integer.
        /// Exactly two arguments are rejected, and four or more are read as a path alone. When
        /// arguments are given, outputPath stays empty, so no point file is written.
        /// </summary>
        static void Main(string[] args)
        {
            string path = "";
            // An epsg of 0 means the WKT lines get no SRID prefix.
            int epsg = 0;
            string outputPath = "";
            if (args.Length != 0)
            {
                path = args[0];
                if (args.Length == 2)
                {
                    Console.WriteLine("Missing argument or value");
                    return;
                }
                else if (args.Length == 3)
                {
                    if (args[1] == "-epsg")
                    {
                        if (!Int32.TryParse(args[2], out epsg))
                        {
                            Console.WriteLine("Not a valid epsg code");
                            return;
                        }
                    }
                    else
                    {
                        Console.WriteLine("Invalid argument");
                        return;
                    }
                }
            }
            else
            {
                Console.WriteLine("Welcome to the Building geometry extractor!");
                Console.WriteLine("The tool calculates the buiding perimeter out of imported IFC file.");
                Console.WriteLine();
                Console.WriteLine("Please enter an file path:");
                path = Console.ReadLine();
                Console.WriteLine();
                Console.WriteLine("Please enter an output path:");
                outputPath = Console.ReadLine();
                Console.WriteLine();
                Console.WriteLine("Enter an EPSG code or leaf it empty");
                // A blank or non-numeric answer leaves epsg at 0, so no SRID is written.
                Int32.TryParse(Console.ReadLine(), out epsg);
            }

            try
            {
                Console.WriteLine();
                IfcStore model = null;
                // A failed open only prints the error, and execution goes on past the messages
                // below with model still null.
                try
                {
                    model = IfcStore.Open(path);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                }
                if (model != null)
                {
                    Console.WriteLine("Model successfully loaded.");
                }
                else
                {
                    Console.WriteLine("NO model loaded.");
                }

                Console.WriteLine();
                string userSelection = "0";

                List<IIfcBuildingElement> bldElement = new List<IIfcBuildingElement>();

                //Filter IfcSlab
                Extraction extr = new Extraction(model);
                DXFvisualisation dxf = new DXFvisualisation();
                Calculation calc = new Calculation();

                string ifcType = "";
                switch (userSelection)
                {
                    case "0":
                        bldElement = extr.GetSlabsOnGround().ToList();
                        ifcType = "Slabs";
                        break;
                    case "1":
                        bldElement = extr.GetWallsOnGround().ToList();
                        ifcType = "Walls";
                        break;
                    case "2":
                        bldElement = extr.GetProxysOnGround().ToList();
                        ifcType = "BuildingElementProxys";
                        break;
                    default:
                        var slabs = extr.GetSlabsOnGround();
                        if (slabs.Any() && calc.CompareSupportedRepTypes(slabs))
                        {
                            bldElement = slabs.ToList();
                            ifcType = "Slabs";
                            Console.WriteLine("Slabs will be investigated!");
                        }
                        else
                        {
                            var walls = extr.GetWallsOnGround();
                            if (walls.Any() && calc.CompareSupportedRepTypes(walls))
                            {
                                bldElement = walls.ToList();
                                ifcType = "Walls";
                                Console.WriteLine("Walls will be investigated!");
                            }
                            else
                            {
                                bldElement = extr.GetProxysOnGround().ToList();
                                ifcType = "BuildingElementProxys";
                                Console.WriteLine("BuildingElementProxys will be investigated!");
                            }
                        }
                        break;
                }


                Console.WriteLine("There are {0} {1} at ground storey.", bldElement.Count(), ifcType);

                // Lists each element with its Body representation; an element without one prints
                // an empty line.
                foreach(IIfcBuildingElement bld in bldElement)
                {
                    Console.WriteLine(bld.ToString());
                    Console.WriteLine(bld.Representation.Representations.Where(rep => rep.RepresentationIdentifier == "Body").FirstOrDefault());
                }

                List<Segment2> lineSegments = new List<Segment2>();
                string wktSt = "";
                Output output = new Output();
                // Each inner list is later turned into one polygon.
                List<List<Segment2>> lineSegmentsLists = new List<List<Segment2>>();
                foreach (var buildingElement in bldElement)
                {
                    calc.GetAbsolutePlacement(buildingElement.ObjectPlacement);
                    var representations = buildingElement.Representation.Representations;

                    IEnumerable<IIfcRepresentation> repGeometry = representations.Where(rep => rep.RepresentationIdentifier == "Body");

                    List<Segment2> segments = calc.GetBodyGeometry(repGeometry.FirstOrDefault());

                    // Body geometry is used when it yields segments. Otherwise the first present
                    // of Footprint, Box and Axis is used, and only an empty Axis result is
                    // reported as an error.
                    if(segments.Count> 0)
                    {
                        lineSegments.AddRange(segments);
                        Console.WriteLine("For " + buildingElement.GetHashCode() + " " + segments.Count + " walllines were detected.");

                        foreach (var s in segments)
                        {
                            // A segment whose start and end coincide exactly has zero length. It
                            // is logged with its representation type but still kept in
                            // lineSegments.
                            double diffX = (s.Start.X - s.End.X);
                            double diffY = (s.Start.Y - s.End.Y);
                            if (diffX == 0 && diffY == 0)
                            {
                                Console.WriteLine("Segmente Pkt gleich: " + s.Start.X.ToString() + " / " + s.Start.Y.ToString());
                                Console.WriteLine(repGeometry.FirstOrDefault().RepresentationType.ToString());
                            }
                        }
                        Console.WriteLine("For " + buildingElement.GetHashCode() + " Body Geometry was added.");
                    }
                    else
                    {
                        var representationsFootprint = representations.Where(rep => rep.RepresentationIdentifier == "Footprint");
                        var representationsBBOX = representations.Where(rep => rep.RepresentationIdentifier == "Box");
                        if (representationsFootprint.Any())
                        {
                            lineSegments.AddRange(calc.GetFootprintGeometry(representationsFootprint.FirstOrDefault()));
                            Console.WriteLine("For " + buildingElement.GetHashCode() + " Footprint Geometry was added.");
                        }
                        else if(representationsBBOX.Any())
                        {
                            lineSegments.AddRange(calc.GetBboxGeometry(representationsBBOX.FirstOrDefault()));
                            Console.WriteLine("For " + buildingElement.GetHashCode() + " Bbox Geometry was added.");
                        }
                        else
                        {
                            var representationsAxis = representations.Where(rep => rep.RepresentationIdentifier == "Axis");
                            var segmentsAxis = calc.GetAxisGeometry(representationsAxis.FirstOrDefault());
                            lineSegments.AddRange(segmentsAxis);
                            if (segmentsAxis.Any())
                            {
                                Console.WriteLine("For " + buildingElement.GetHashCode() + " Axis Geometry was added.");
                            }
                            else
                            {
                                Console.WriteLine("Error! For " + buildingElement.GetHashCode() + " NO Geometry was added.");
                            }
                        }


                    }

                    // Each slab's segments become a list of their own, so one polygon is produced
                    // per slab. The copy is needed because lineSegments is cleared right after and
                    // would otherwise empty the stored list as well.
                    if (ifcType == "Slabs")
                    {
                        if (lineSegments.Count > 0)
                        {
                            lineSegmentsLists.Add(new List<Segment2>(lineSegments));
                        }
                        lineSegments.Clear();
                    }

                }

                // For walls, the segments of all elements form one list, which gives a single
                // polygon for the whole ground storey.
                if (ifcType == "Walls")
                {
                    lineSegmentsLists.Add(lineSegments);
                }

                // This is reassigned on each pass, so after the loop it holds only the contour of
                // the last list.
                List<Point2> finalContour = new List<Point2>();

                foreach (List<Segment2> listSeg in lineSegmentsLists)
                {
                    Console.WriteLine("Gefundene Segmente: " + listSeg.Count().ToString());
                    Console.WriteLine();

                    //get unit name
                    var unitAssignment = model.Instances.OfType<IIfcUnitAssignment>().Select(u => u.Units);
                    // First throws when the model has no unit assignment, and only the first
                    // assignment is searched.
                    var units = unitAssignment.First();
                    var namedUnit = units.OfType<IIfcNamedUnit>();
                    // Single requires exactly one length unit; none or several throw and end in
                    // the outer catch. The unit's symbol tells ConvertToMeter which unit the
                    // segments are in.
                    string unitName = namedUnit.Where(s => s.UnitType.ToString().Equals("LENGTHUNIT")).Select(un => un.Symbol).Single();

                    var listCleanUpwallLines = calc.ConvertToMeter(listSeg, unitName);

                    // CleanUpWallLines leaves its result in calc.WallLinedClean instead of
                    // returning it. That is why the cleaned lines are read from calc next, and why
                    // calc.CleanLists runs at the end of each pass before the next list.
                    calc.CleanUpWallLines(listCleanUpwallLines, 0);

                    List<Segment2> uniqueWalls = new List<Segment2>();
                    foreach (Segment2 seg in calc.WallLinedClean)
                    {
                        uniqueWalls.Add(seg);
                    }

                    Console.WriteLine("Unique walls count:" + uniqueWalls.Count);

                    finalContour = calc.GetPolygonPts(uniqueWalls);

                    string wktStStr = output.CreateWKTstring(finalContour);

                    // A non-zero code adds an SRID prefix, so epsg 25832 gives
                    // SRID=25832;POLYGON((...)). Each polygon takes its own line in wktSt.
                    if (epsg != 0 )
                    {
                        wktSt = wktSt + "SRID=" + epsg.ToString() + ";" + wktStStr + "\n";
                       
                    }
                    else
                    {
                        wktSt = wktSt + wktStStr + "\n";
                    }
                    // The whole accumulated text is printed, so earlier polygons show again on
                    // every pass.
                    Console.WriteLine(wktSt);
                    Console.WriteLine();

                    calc.CleanLists();
                }

                // The model is closed after its last read, the unit assignment in the loop above.
                model.Close();

                // Only the dots in the file name are replaced and its folder is kept, so
                // "C:\a.b\m.ifc" gives "C:\a.b\m_ifc_WKT_contour_Slabs.txt".
                string modelPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), System.IO.Path.GetFileName(path).Replace('.', '_'));
                // The element type is part of the file name, so slab and wall runs on the same
                // model write separate files. WriteAllText overwrites an existing file of the same
                // name.
                output.SaveToFile(modelPath + "_WKT_contour_" + ifcType + ".txt", wktSt);

                // The point file gets one Point2.ToString() line per point of finalContour, which
                // holds the last polygon only.
                if (outputPath != "")
                {
                    string contourString = "";
                    foreach(Point2 pt in finalContour)
                    {
                        contourString = contourString + pt.ToString() + "\n";
                    }
                    output.SaveToFile(outputPath, contourString);
                }

                // Waits for a key so that the console stays open after the results.
                Console.ReadKey();
            }
            catch (Exception exc)
            {
                // Any exception after the model-open block lands here. The message is shown, and
                // ReadLine waits before the program ends.
                Console.WriteLine("Error occured:");
                Console.WriteLine(exc.Message);
                Console.ReadLine();
            }
        }
    }
}
