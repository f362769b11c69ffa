/*
 * Turns IFC building elements into 2D line work in metres and derives an outline polygon from it.
 * GetAbsolutePlacement must run first: it stores the combined placement in bldgSystem, which every
 * geometry reader uses to move points into one reference system. The resulting segments go through
 * ConvertToMeter and CleanUpWallLines, which merge overlapping lines into WallLinedClean.
 * GetPolygonPts then builds a convex hull of the wall endpoints and cleans it into CvxLinedClean.
 * CalcPolygon then walks that hull, replacing each hull edge with matching walls or with concave
 * walls found by ray casting. Both cleaned lists keep growing across calls until CleanLists
 * empties them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Ifc4.Interfaces;
using BimGisCad.Representation.Geometry.Composed;
using BimGisCad.Representation.Geometry.Elementary;
using BimGisCad.Representation.Geometry;
using MIConvexHull;


namespace IfcGeometryExtractor
{
    public class Calculation
    {
        /// <summary>
        /// Combined placement from the last GetAbsolutePlacement call. The bounding box, body,
        /// footprint and axis readers all map their points through it, so they depend on that call
        /// having run first.
        /// </summary>
        private Axis2Placement3D bldgSystem;
        /// <summary>
        /// Each entry is a representation identifier joined to its type with no separator. For
        /// example, identifier "Body" with type "SweptSolid" gives "BodySweptSolid".
        /// </summary>
        private List<string> suppGeomTypes = new List<string>() {"BodySweptSolid" , "BodyBrep", "FootprintGeometricCurveSet", "BoxBoundingBox", "AxisCurve2D" };

        /// <summary>
        /// Results of CleanUpWallLines with task 0. Each call adds to the existing contents, and
        /// only CleanLists empties the list.
        /// </summary>
        public List<Segment2> WallLinedClean { get; set; } = new List<Segment2>();
        /// <summary>
        /// Results of CleanUpWallLines with task 1, which GetPolygonPts uses for hull edges.
        /// CalcPolygon reads the whole list, so edges left over from an earlier GetPolygonPts call
        /// stay in it unless CleanLists runs in between.
        /// </summary>
        public List<Segment2> CvxLinedClean { get; set; } = new List<Segment2>();

        public Calculation()
        {

        }

        /// <summary>
        /// Returns false as soon as one element has no representation whose identifier and type
        /// combination appears in suppGeomTypes. Every element must offer at least one supported
        /// combination. An empty sequence returns true.
        /// </summary>
        public bool CompareSupportedRepTypes(IEnumerable<IIfcBuildingElement> elem)
        {
            foreach (var e in elem)
            {
                // A fresh set for each element, so a match has to come from that element's own
                // representations.
                HashSet<string> inTypes = new HashSet<string>();

                foreach (var rep in e.Representation.Representations)
                {
                    // The identifier and type are concatenated as they are, so the result matches
                    // the suppGeomTypes entries only when both parts are spelled exactly.
                    inTypes.Add((string)rep.RepresentationIdentifier + (string)rep.RepresentationType);
                }
                if ((!inTypes.Where(r => suppGeomTypes.Contains(r))
                    .Any()))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Scales the X and Y of both endpoints of each segment by the factor for the unit string
        /// and returns new segments. The input list is left as it is. Example: "mm" turns an end at
        /// (2500, 1200) into (2.5, 1.2).
        /// </summary>
        public List<Segment2> ConvertToMeter(List<Segment2> elems, string unit)
        {
            List<Segment2> convSegments = new List<Segment2>();
            Point2 conv_st = new Point2();
            Point2 conv_end = new Point2();
            foreach (Segment2 elem in elems)
            {
                // The unit match is exact and case-sensitive. Any string not listed, including "M"
                // or "MM", goes to the default branch and leaves the coordinates unscaled.
                switch (unit)
                {
                    case "m":
                        conv_st = Point2.Create(elem.Start.X, elem.Start.Y);
                        conv_end = Point2.Create(elem.End.X, elem.End.Y);
                        break;
                    case "mm":
                        conv_st = Point2.Create(elem.Start.X / 1000, elem.Start.Y / 1000);
                        conv_end = Point2.Create(elem.End.X / 1000, elem.End.Y / 1000);
                        break;
                    case "cm":
                        conv_st = Point2.Create(elem.Start.X / 100, elem.Start.Y / 100);
                        conv_end = Point2.Create(elem.End.X / 100, elem.End.Y / 100);
                        break;
                    case "dm":
                        conv_st = Point2.Create(elem.Start.X / 10, elem.Start.Y / 10);
                        conv_end = Point2.Create(elem.End.X / 10, elem.End.Y / 10);
                        break;
                    case "ft":
                        // Feet and inches use their exact international factors. For example, 10
                        // ft becomes 3.048 m.
                        conv_st = Point2.Create(elem.Start.X * 0.3048, elem.Start.Y * 0.3048);
                        conv_end = Point2.Create(elem.End.X * 0.3048, elem.End.Y * 0.3048);
                        break;
                    case "in":
                        conv_st = Point2.Create(elem.Start.X * 0.0254, elem.Start.Y * 0.0254);
                        conv_end = Point2.Create(elem.End.X * 0.0254, elem.End.Y * 0.0254);
                        break;
                    default:
                        conv_st = Point2.Create(elem.Start.X, elem.Start.Y);
                        conv_end = Point2.Create(elem.End.X, elem.End.Y);
                        break;
                }

                convSegments.Add(Segment2.Create(conv_st, conv_end));

            }
            return convSegments;
        }

        /// <summary>
        /// Merges overlapping or touching collinear segments. Each segment that overlaps nothing
        /// except itself goes straight into the result list chosen by task. Each group of mutually
        /// overlapping segments is replaced by one spanning segment, and these replacements are
        /// cleaned again by recursion until a pass produces none. Task 0 fills WallLinedClean and
        /// task 1 fills CvxLinedClean; any other value drops the isolated segments.
        /// </summary>
        public void CleanUpWallLines(List<Segment2> elems, int task)
        {
            // Indices already claimed by an earlier group in this pass. They are shared across all
            // i, so a segment is merged into at most one group per pass.
            List<int> postProcIdenElemIndx = new List<int>();
            // Spanning segments produced in this pass. They become the input of the next recursive
            // pass.
            List<Segment2> restElems = new List<Segment2>();

            for (int i = 0; i < elems.Count; i++)
            {
                List<Segment2> wallline = new List<Segment2>();
                List<bool> overlapsOther = new List<bool>();
                // j also takes the value i, so the segment is compared with itself and can join
                // its own group.
                for (int j = 0; j < elems.Count; j++)
                {
                    try
                    {
                        if (IdentifyOverlapLines(elems[i], elems[j]))
                        {
                            // Only a match with a different segment counts as an overlap. Matching
                            // itself alone leaves the segment isolated.
                            if (!i.Equals(j))
                            {
                                overlapsOther.Add(true);
                            }
                            // A segment already claimed by another group is still reported as
                            // overlapping, but it is not added to this group a second time.
                            if (!postProcIdenElemIndx.Contains(j))
                            {
                                postProcIdenElemIndx.Add(j);
                                wallline.Add(elems[j]);
                            }
                        }
                        else
                        {
                            overlapsOther.Add(false);
                        }
                    }
                    catch
                    {
                        // When a comparison throws, nothing is recorded for that pair, so it
                        // counts neither as an overlap nor as a non-overlap.
                        Console.WriteLine("lines error by:" + i.ToString() + " and " + j.ToString());
                    }

                }

                // No recorded overlap with any other segment: the segment is final as it stands.
                if (!overlapsOther.Contains(true))
                {
                    if (task == 0)
                    { this.WallLinedClean.Add(elems[i]); }
                    if (task == 1)
                    { this.CvxLinedClean.Add(elems[i]); }

                }
                else
                {
                    // The group collapses to the two endpoints that lie farthest apart. Example:
                    // (0,0)-(2,0) and (1,0)-(5,0) become (0,0)-(5,0).
                    var uniLines = UnifyWallLines(wallline);
                    // A spanning segment whose ends are equal is dropped, so degenerate results
                    // never go into the next pass.
                    if (!(uniLines.Start.Equals(uniLines.End)))
                    { restElems.Add(uniLines); }

                }
            }
            Console.WriteLine("Restsegmente nach Durchlauf: " + restElems.Count.ToString());
            // The recursion stops only on a pass in which every segment is isolated or collapses
            // to a point.
            if (restElems.Count > 0)
            {
                CleanUpWallLines(restElems, task);
            }
            else { Console.WriteLine("Vorgang beendet!"); }
        }
        //Unifiziert Wandlinien auf Grundlage der am weitesten entfernten EckPunkte der übergebenen Menge (Wände)
        private Segment2 UnifyWallLines(List<Segment2> relElems)
        {
            Point2 distPt_Start = new Point2();
            Point2 distPt_End = new Point2();

            var wallStartPts = relElems.Select(elem => elem.Start);
            var wallEndPts = relElems.Select(elem => elem.End);
            var allPoints = new List<Point2>();
            allPoints.AddRange(wallStartPts);
            allPoints.AddRange(wallEndPts);

            // Starting at zero means that if every point is identical, the two Point2 values
            // created at the top are returned unchanged.
            double maxDist = 0;
            for (int i = 0; i < allPoints.Count; i++)
            {
                for (int j = 0; j < allPoints.Count; j++)
                {
                    double calcDist = CalcDistance(allPoints[i], allPoints[j]);
                    if (calcDist > maxDist)
                    {
                        distPt_Start = allPoints[i];
                        distPt_End = allPoints[j];
                        maxDist = calcDist;
                    }
                }
            }

            return Segment2.Create(distPt_Start, distPt_End);
        }

        /// <summary>
        /// Builds the object's absolute placement from its chain of relative placements. The result
        /// is stored in bldgSystem for the geometry readers and is also returned.
        /// </summary>
        public Axis2Placement3D GetAbsolutePlacement(IIfcObjectPlacement plcmRelObj)
        {
            var absPlcms = new List<Axis2Placement3D>();
            var combPlcms = GetRelativePlacements(plcmRelObj, absPlcms);
            // The list holds the object's own placement first and its outermost parent last. This
            // is the order in which it is handed to Combine.
            bldgSystem = Axis2Placement3D.Combine(combPlcms);

            return bldgSystem;

        }

        /// <summary>
        /// Walks the placement chain recursively from the given placement up through
        /// PlacementRelTo. Each link is appended to plcmts, the same list that is returned.
        /// </summary>
        private List<Axis2Placement3D> GetRelativePlacements(IIfcObjectPlacement plcmRelObj, List<Axis2Placement3D> plcmts)
        {
            if (plcmRelObj is IIfcLocalPlacement)
            {
                // The relative placement is cast to the 3D axis placement interface. A link that
                // holds any other kind makes the cast throw InvalidCastException.
                var relPlcm = (IIfcAxis2Placement3D)(plcmRelObj as IIfcLocalPlacement).RelativePlacement;
                plcmts.Add(ConvertAxis2Plcm(relPlcm));

                var relFollPlcm = (plcmRelObj as IIfcLocalPlacement).PlacementRelTo;
                // A null PlacementRelTo marks the top of the chain and ends the recursion.
                if (relFollPlcm != null)
                {
                    GetRelativePlacements(relFollPlcm, plcmts);
                }
            }
            else
            {
                // Any placement that is not a local placement adds nothing and ends the walk at
                // that point.
                Console.WriteLine("Currently only IfcLocalPlacement in scope.");
            }

            return plcmts;
        }

        /// <summary>
        /// Copies an IFC 3D axis placement into the geometry library's type. The location always
        /// becomes the origin.
        /// </summary>
        private Axis2Placement3D ConvertAxis2Plcm(IIfcAxis2Placement3D ifcPlcm)
        {
            Vector3 absPlcmOrig = Vector3.Create(ifcPlcm.Location.X, ifcPlcm.Location.Y, ifcPlcm.Location.Z);
            Axis2Placement3D convPlcm;
            // Both directions must be present for either to be used. If one is missing, both are
            // ignored and only the origin is passed on.
            if (ifcPlcm.RefDirection != null && ifcPlcm.Axis != null)
            {
                Direction3 absDir = Direction3.Create(ifcPlcm.RefDirection.X, ifcPlcm.RefDirection.Y, ifcPlcm.RefDirection.Z, 1);
                Direction3 absAxis = Direction3.Create(ifcPlcm.Axis.X, ifcPlcm.Axis.Y, ifcPlcm.Axis.Z, 1);
                convPlcm = Axis2Placement3D.Create(absPlcmOrig, absAxis, absDir, true);
            }
            else
            {
                convPlcm = Axis2Placement3D.Create(absPlcmOrig);
            }

            return convPlcm;
        }

        /// <summary>
        /// Returns the four edges of a bounding box representation, mapped through bldgSystem into
        /// the reference plane. Any other representation type gives an empty list.
        /// </summary>
        public List<Segment2> GetBboxGeometry(IIfcRepresentation rep)
        {
            List<Segment2> bboxlines = new List<Segment2>();
            // The type string here is "BoundingBox"; the "Box" prefix in suppGeomTypes is the
            // representation identifier.
            if (rep.RepresentationType == "BoundingBox")
            {
                // The first item must be a bounding box. Otherwise bbox is null and the next line
                // throws.
                var bbox = rep.Items.FirstOrDefault() as IIfcBoundingBox;
                // Corner is taken as the minimum corner. Example: Corner (1,2), XDim 3, YDim 4
                // give (1,2), (4,2), (4,6) and (1,6) before the mapping.
                var bboxlowLeft = Axis2Placement3D.ToReference(bldgSystem, Point2.Create(bbox.Corner.X, bbox.Corner.Y), AxisPlane.XY);
                var bboxlowRight = Axis2Placement3D.ToReference(bldgSystem, Point2.Create(bbox.Corner.X + (double)bbox.XDim, bbox.Corner.Y), AxisPlane.XY);
                var bboxupRight = Axis2Placement3D.ToReference(bldgSystem, Point2.Create(bbox.Corner.X + (double)bbox.XDim, bbox.Corner.Y + (double)bbox.YDim), AxisPlane.XY);
                var bboxupLeft = Axis2Placement3D.ToReference(bldgSystem, Point2.Create(bbox.Corner.X, bbox.Corner.Y + (double)bbox.YDim), AxisPlane.XY);

                // Only X and Y of the mapped points are kept; Z is discarded.
                Point2 lowLeft = Point2.Create(bboxlowLeft.X, bboxlowLeft.Y);
                Point2 lowRight = Point2.Create(bboxlowRight.X, bboxlowRight.Y);
                Point2 upRight = Point2.Create(bboxupRight.X, bboxupRight.Y);
                Point2 upLeft = Point2.Create(bboxupLeft.X, bboxupLeft.Y);

                // The edges run from lower left up to upper left and back round to lower left, so
                // each end is the next start and the ring closes.
                bboxlines.Add(Segment2.Create(lowLeft, upLeft));
                bboxlines.Add(Segment2.Create(upLeft, upRight));
                bboxlines.Add(Segment2.Create(upRight, lowRight));
                bboxlines.Add(Segment2.Create(lowRight, lowLeft));
            }
            return bboxlines;
        }

        /// <summary>
        /// Projects body geometry onto the reference XY plane. Extruded solids give the outline of
        /// their profile: an arbitrary closed polyline or a rectangle. Faceted breps give every
        /// edge of every face bound. Other item kinds and representation types add nothing.
        /// </summary>
        public List<Segment2> GetBodyGeometry(IIfcRepresentation rep)
        {
            List<Segment2> bodylines = new List<Segment2>();
            if (rep?.RepresentationType == "SweptSolid")
            {
                foreach (var solid in rep.Items.OfType<IIfcExtrudedAreaSolid>())
                {
                    // The profile lies in the XY plane of the solid's position, which is placed in
                    // the building system stored by GetAbsolutePlacement.
                    var solidSystem = Axis2Placement3D.Combine(new List<Axis2Placement3D> { ConvertAxis2Plcm(solid.Position), bldgSystem });
                    // Only a profile whose outer curve is a polyline is read here. Other profile
                    // types are skipped silently.
                    if (solid.SweptArea is IIfcArbitraryClosedProfileDef arbProfile && arbProfile.OuterCurve is IIfcPolyline outerCurve)
                    {
                        bodylines.AddRange(GetPolylineGeometry(ToPoints(outerCurve.Points), solidSystem));
                    }
                    else if (solid.SweptArea is IIfcRectangleProfileDef rectProfile)
                    {
                        // The rectangle is centred on its own 2D position, with RefDirection as its
                        // X axis; the ring's last corner repeats its first.
                        var profPlcm = rectProfile.Position;
                        Vector3 profOrig = Vector3.Create(profPlcm.Location.X, profPlcm.Location.Y, 0);
                        Axis2Placement3D profSystem = profPlcm.RefDirection == null ? Axis2Placement3D.Create(profOrig) :
                            Axis2Placement3D.Create(profOrig, Direction3.Create(0, 0, 1, 1), Direction3.Create(profPlcm.RefDirection.X, profPlcm.RefDirection.Y, 0, 1), true);
                        // Half sizes place the rectangle symmetrically about its local origin.
                        // Example: XDim 4 and YDim 2 give corners (-2,-1), (2,-1), (2,1) and
                        // (-2,1).
                        double halfX = rectProfile.XDim / 2;
                        double halfY = rectProfile.YDim / 2;
                        var corners = new List<Point2>() { Point2.Create(-halfX, -halfY), Point2.Create(halfX, -halfY), Point2.Create(halfX, halfY), Point2.Create(-halfX, halfY), Point2.Create(-halfX, -halfY) };
                        // The rectangle's own system is listed before the solid's, so it goes
                        // profile to solid to building. Five corners produce four closed edges.
                        bodylines.AddRange(GetPolylineGeometry(corners, Axis2Placement3D.Combine(new List<Axis2Placement3D> { profSystem, solidSystem })));
                    }
                }
            }
            else if (rep?.RepresentationType == "Brep")
            {
                // Every edge of every face loop is projected to XY; a vertical edge gives a
                // zero-length segment.
                foreach (var face in rep.Items.OfType<IIfcFacetedBrep>().SelectMany(brep => brep.Outer.CfsFaces))
                {
                    foreach (var bound in face.Bounds)
                    {
                        List<Point2> loop = ToPoints(bound.Bound.Polygon);
                        // Repeating the first point closes the loop, so a loop of n points yields
                        // n edges. An empty polygon makes loop[0] throw.
                        loop.Add(loop[0]);
                        bodylines.AddRange(GetPolylineGeometry(loop, bldgSystem));
                    }
                }
            }
            return bodylines;
        }

        /// <summary>
        /// Reads the polylines inside geometric curve sets and maps them through bldgSystem. Other
        /// curve types in a set are filtered out by OfType.
        /// </summary>
        public List<Segment2> GetFootprintGeometry(IIfcRepresentation rep)
        {
            List<Segment2> footprintlines = new List<Segment2>();
            if (rep?.RepresentationType == "GeometricCurveSet")
            {
                foreach (var curve in rep.Items.OfType<IIfcGeometricCurveSet>().SelectMany(set => set.Elements).OfType<IIfcPolyline>())
                {
                    // Each polyline is used as written: an open polyline stays open, because no
                    // closing edge is added.
                    footprintlines.AddRange(GetPolylineGeometry(ToPoints(curve.Points), bldgSystem));
                }
            }
            return footprintlines;
        }

        /// <summary>
        /// Reads 2D axis polylines of a "Curve2D" representation, mapped through bldgSystem in the
        /// same way as footprints.
        /// </summary>
        public List<Segment2> GetAxisGeometry(IIfcRepresentation rep)
        {
            List<Segment2> axislines = new List<Segment2>();
            if (rep?.RepresentationType == "Curve2D")
            {
                foreach (var curve in rep.Items.OfType<IIfcPolyline>())
                {
                    axislines.AddRange(GetPolylineGeometry(ToPoints(curve.Points), bldgSystem));
                }
            }
            return axislines;
        }

        /// <summary>
        /// Keeps only X and Y of each IFC point, in their original order. Any Z value is dropped.
        /// </summary>
        private List<Point2> ToPoints(IEnumerable<IIfcCartesianPoint> ifcPts)
        {
            return ifcPts.Select(pt => Point2.Create(pt.X, pt.Y)).ToList();
        }

        /// <summary>
        /// Turns a point sequence into consecutive segments in the reference system. n points give
        /// n−1 segments, and fewer than two points give an empty list.
        /// </summary>
        private List<Segment2> GetPolylineGeometry(List<Point2> pts, Axis2Placement3D system)
        {
            // Each pair of consecutive points gives one line, moved from the given system into the
            // reference system.
            var refPts = pts.Select(pt => Axis2Placement3D.ToReference(system, pt, AxisPlane.XY)).Select(pt => Point2.Create(pt.X, pt.Y)).ToList();
            List<Segment2> polylines = new List<Segment2>();
            for (int i = 1; i < refPts.Count; i++)
            {
                polylines.Add(Segment2.Create(refPts[i - 1], refPts[i]));
            }
            return polylines;
        }

        /// <summary>
        /// Builds the 2D convex hull of the points with MIConvexHull and returns its edges as a
        /// closed ring. The hull result is used in the order the library gives, and each vertex is
        /// joined to the next.
        /// </summary>
        public List<Segment2> CalcConvexHull(IList<Point2> absPts)
        {
            VtxForHull2D[] init_pt_set = new VtxForHull2D[absPts.Count];
            for (int i = 0; i < init_pt_set.Length; i++)
            {
                init_pt_set[i] = new VtxForHull2D(absPts[i].X, absPts[i].Y);
            }

            var startTime = DateTime.Now;
            // A tolerance of 1e-10 is passed to the hull builder. Result holds the hull vertices.
            var cvxHull = MIConvexHull.ConvexHull.Create2D(init_pt_set, 1e-10).Result;
            TimeSpan duration = DateTime.Now - startTime;
            Console.WriteLine("Out of the {0} 2D vertices, there are {1} on the convex hull.", init_pt_set.Length, cvxHull.Count());
            Console.WriteLine("time = " + duration);

            List<Segment2> cvxLines = new List<Segment2>();
            for (int i = 0; i < cvxHull.Count(); i++)
            {
                var cvxpt_1 = Point2.Create(cvxHull[i].X, cvxHull[i].Y);
                Point2 cvxpt_2;
                // The last vertex is joined back to the first. Example: four hull vertices give
                // four edges, the fourth running from vertex 3 back to vertex 0.
                if (i != (cvxHull.Count - 1))
                {
                    cvxpt_2 = Point2.Create(cvxHull[i + 1].X, cvxHull[i + 1].Y);
                }
                else
                {
                    cvxpt_2 = Point2.Create(cvxHull[0].X, cvxHull[0].Y);
                }
                var seg = Segment2.Create(cvxpt_1, cvxpt_2);

                cvxLines.Add(seg);
            }

            return cvxLines;

        }

        /// <summary>
        /// Derives the outline polygon of the given walls. It gathers all wall endpoints, computes
        /// their centroid and bounding box, builds the convex hull, and merges collinear hull edges
        /// into CvxLinedClean. CalcPolygon then turns the cleaned hull into polygon corners. The
        /// uniqueWalls list is changed by CalcPolygon, which removes walls as they are matched.
        /// </summary>
        public List<Point2> GetPolygonPts(List<Segment2> uniqueWalls)
        {
            var eckpunkte = new List<Point2>();

            // Shared corners appear once per touching wall, so they occur more than once in the
            // list passed to Centroid.
            eckpunkte.AddRange(uniqueWalls.Select(lines => lines.Start));
            eckpunkte.AddRange(uniqueWalls.Select(lines => lines.End));

            Point2 centroid = Point2.Centroid(eckpunkte);

            BboxIFC ifcBbox = new BboxIFC(eckpunkte);

            // The bounding box diagonal later serves as the ray length. Since every hull point
            // lies inside the box, a ray of that length from any of them reaches across the whole
            // box.
            List<Segment2> cvxLines = CalcConvexHull(eckpunkte);

            //CVX CleanUp
            CleanUpWallLines(cvxLines, 1);
            // CalcPolygon reads all of CvxLinedClean, including anything left there by earlier
            // calls.
            return CalcPolygon(CvxLinedClean, uniqueWalls, centroid, ifcBbox);
        }

        /// <summary>
        /// Finds walls that are visible from the given segment. Ray bundles start from points
        /// spread along the segment, and for each ray the nearest hit point selects the walls
        /// touching that point. A wall is returned only if it was recorded at least twice, so walls
        /// met by a single ray are dropped as stray hits.
        /// </summary>
        private List<Segment2> FindConcaveWallSegments(Segment2 cvxSeg, IList<Segment2> segments, double diag)
        {
            var cncvSegments = new List<Segment2>();
            // Each bundle holds rays in all directions, one per degree, each diag long.
            var rayBunch = DensifyRayOrigins(cvxSeg, diag);
            var extSegments = new List<Segment2>();
            // Schnittberechnung nur mit Strecken, die auch tatsächlich verschneiden!

            foreach (var rayBundle in rayBunch)
            {
                foreach (var ray in rayBundle.rays)
                {
                    var intersections = new List<Point2>();
                    foreach (var seg in segments)
                    {
                        // The Intersect pretest means Intersection is computed only for pairs
                        // reported as crossing. The hit must also lie on the wall within 1e-4.
                        if (Segment2.Intersect(ray, seg))
                        {
                            var inter = Segment2.Intersection(ray, seg);
                            if (inter.HasValue && Segment2.Touches(seg, (Point2)inter, 1E-04))
                            { intersections.Add((Point2)inter); }
                        }
                    }

                     if (intersections.Count > 0)
                    {
                        // The hit nearest to the bundle's origin is the first wall that this ray
                        // meets. Farther hits lie behind it and are ignored.
                        var firstSec = intersections.OrderBy(s => CalcDistance(rayBundle.rayOrigin, s)).First();

                        // Every wall touching that point is taken. At a corner, both walls that
                        // meet there are recorded.
                        foreach (var extWall in segments.Where(wall => Segment2.Touches(wall, firstSec, 1E-04)))
                        {
                            if (Segment2.Touches(extWall, firstSec, 1E-04))
                            {
                                // Each wall is stored at most twice. That is enough for the "hit
                                // at least twice" test below and keeps the list small.
                                if ((extSegments.Count(e => e.Equals(extWall)) <= 1))
                                {
                                    extSegments.Add(extWall);
                                }
                            }
                        }
                    } 
                }
            }
            // Walls stored only once are removed, and each remaining wall is returned once.
            var notInner = extSegments.GroupBy(e => e).Where(ex => ex.Count() < 2).Select(ex => ex.Key);

            // Bestimme die Wände, welche mehr als 1 mal geschnitten wurden
            return extSegments.Except(notInner).Distinct().ToList();
        }

        /// <summary>
        /// True when the segments coincide within 1e-4, or when their directions are collinear
        /// after rounding and an endpoint of one lies on the other. Being parallel and sharing a
        /// point puts them on the same line. Example: (0,0)-(2,0) and (2,0)-(5,0) overlap, while
        /// (0,0)-(2,0) and (0,1)-(2,1) do not.
        /// </summary>
        private bool IdentifyOverlapLines(Segment2 a, Segment2 b)
        {
            if (a.Coincident(b, 1E-4)) { return true; }

           

            // Direction2 is built from each segment's direction vector before the collinearity
            // test.
            Direction2 dirA = Direction2.Create(a.Direction, 1);
            Direction2 dirB = Direction2.Create(b.Direction, 1);

             // Rounding to six decimals lets directions that differ only by floating noise be
             // treated as collinear.
             var dirCollinear = Direction2.AreCollinear(RoundDirection(dirA), RoundDirection(dirB));

            if (dirCollinear)
            {
                // All four endpoint checks are needed. A short segment lying inside a longer one
                // touches it only with its own ends.
                if (Segment2.Touches(a, b.Start, 1E-4) || Segment2.Touches(a, b.End, 1E-4) ||
                    Segment2.Touches(b, a.Start, 1E-4) || Segment2.Touches(b, a.End, 1E-4))
                { return true; }
            }


            return false;
        }

        /// <summary>
        /// True when a and b coincide within 1e-4 as given.
        /// </summary>
        private bool StrictlyCoincident(Segment2 a, Segment2 b)
        {
            if (a.Coincident(b, 1e-4))
                return true;
            return false;
        }

        /// <summary>
        /// Tests a against revb with its ends swapped. Together with StrictlyCoincident it accepts
        /// a wall lying on a hull edge in either orientation.
        /// </summary>
        private bool ReversedCoincident(Segment2 a, Segment2 revb)
        {
            var b = Segment2.Create(revb.End, revb.Start);
            if (a.Coincident(b, 1e-4))
                return true;
            return false;
        }

        /// <summary>
        /// Walks the hull edges as a chain and replaces each edge with walls. One matching wall is
        /// used directly and any gap is filled with hull pieces. Several matching walls are joined
        /// through concave walls. With no matching wall, concave walls are searched, and the hull
        /// edge is the fallback. The start point of each collected segment, in order, forms the
        /// polygon.
        /// </summary>
        public List<Point2> CalcPolygon(List<Segment2> cvxHull, List<Segment2> walls, Point2 centroid, BboxIFC bbox)
        {
            List<Segment2> relWalls = new List<Segment2>();

            // The bounding box diagonal is the ray length for the concave wall search.
            var maxLen = bbox.diagLength;
            // The chain starts at the first cleaned hull edge. An empty hull list makes this line
            // throw.
            Segment2 coSeg = cvxHull[0];

            for (int i = 0; i < cvxHull.Count; i++)
            {
                // Iteration des nächsten Segmentes (Segmentendpunkt = anliegender Startpunkt)
                if (i != 0)
                {
                    // The next edge is the one whose start meets the current end. Single throws if
                    // no edge or several edges qualify, and because this is outside the try, it
                    // ends the whole call.
                    coSeg = cvxHull.Where(c => coSeg.End.Coincident(c.Start, 1E-4)).Single();
                }
                Console.WriteLine("Cvx = " + coSeg.Start.ToString() + " ," + coSeg.End.ToString());
                // Walls already added for this hull segment are dropped again when an error
                // follows, so the hull fallback in the catch does not repeat their points.
                int relWallsBefore = relWalls.Count;
                try
                {

                    // Matches are walls lying on the same line as the hull edge and overlapping or
                    // touching it.
                    List<Segment2> matches = FindEquivalentWall(coSeg, walls, centroid);
                    Console.WriteLine("-CvxMatch = " + matches.Count.ToString());
                    //Bedingung 1:    Eine sich geometrisch überschneidene Wand vorhanden
                    if (matches.Count > 0)
                    {
                        //Bedingung 1.1: genau 1 geometrischer Repräsentant (d.h. Wand) vorhanden
                        //Rückkontrolle, ob:
                        //      Repräsentationswand strikt 1:1 auf der cvx Linie liegt. (koinzident, ohne Umkehrung)
                        //      Umkehrung der Wand
                        //      Ermittlung gemeinsamer, eindeutiger Punkte --> Unterscheidung: 2 Punkte,1 Punkt, 0 Punkte
                        if (matches.Count == 1)
                        {
                            // The wall is turned so that the centroid is not on its negative side.
                            // This gives every wall the same winding as the outline.
                            var matchedSeg = CheckSegmentDirection(matches.First(), centroid);
                            // A wall that covers the hull edge exactly, in either direction, is
                            // used as the edge.
                            if (StrictlyCoincident(coSeg, matches.First()) || ReversedCoincident(coSeg, matches.First()))
                            {
                                relWalls.Add(matchedSeg);
                            }
                            else
                            {
                                // The endpoints are compared with the turned wall, not with the
                                // wall as stored.
                                var st_touches = coSeg.Start.Coincident(matchedSeg.Start, 1E-4);
                                var end_touches = coSeg.End.Coincident(matchedSeg.End, 1E-4);

                                // If both ends match without being coincident, or neither end
                                // matches, the hull edge itself is used.
                                if ((st_touches && end_touches) || (!st_touches && !end_touches))
                                {
                                    // --> gebe konvexe Hülle aus
                                    relWalls.Add(coSeg);
                                }
                                else if (st_touches)
                                {
                                    // Example: hull (0,0)-(10,0) with wall (0,0)-(6,0) gives the
                                    // wall, then the hull piece (6,0)-(10,0). The corners become
                                    // (0,0) and (6,0).
                                    relWalls.Add(matchedSeg);
                                    var extSeg = Segment2.Create(matchedSeg.End, coSeg.End);
                                    relWalls.Add(extSeg);
                                }
                                else if (end_touches)
                                {
                                    var extSeg = Segment2.Create(coSeg.Start, matchedSeg.Start);
                                    relWalls.Add(extSeg);
                                    relWalls.Add(matchedSeg);
                                }
                            }
                            // The matched wall is removed from the caller's list, so later concave
                            // searches and later hull edges no longer see it.
                            walls.Remove(matches.First());

                        }
                        //Bedingung 1.2: mehrere geometrische Repräsentanten vorhanden (Multiple Wände in einer Hülle)
                        else
                        {
                            //Ausrichtung der Wände zum Schwerpunkt und Ordnung entlang der cvx Linie,
                            //Lücken zwischen den Wänden werden über konkave Wände geschlossen
                            var tempSegs = new List<Segment2>();
                            foreach (var tS in matches)
                            {
                                tempSegs.Add(CheckSegmentDirection(tS, centroid));
                            }
                            // Walls are ordered by the distance of their start from the hull
                            // edge's start, which places them along the edge.
                            var matchSegs = tempSegs.OrderBy(d => CalcDistance(coSeg.Start, d.Start)).ToList();
                            for (int mS = 1; mS < matchSegs.Count; mS++)
                            {
                                // The gap runs from the end of one wall to the start of the next,
                                // and the concave search treats it like a hull edge.
                                var transSeg = Segment2.Create(matchSegs[mS - 1].End, matchSegs[mS].Start);

                                var relExtSegs = FindConcaveWallSegments(transSeg, walls, maxLen);

                                var orderedExt = OrderConcaveWalls(transSeg,relExtSegs);

                                if (mS == 1)
                                {
                                    // The first wall is added only once, before the first gap, so
                                    // each wall appears exactly once in the sequence.
                                    relWalls.Add(matchSegs[0]);
                                }

                                relWalls.AddRange(orderedExt);
                                relWalls.Add(matchSegs[mS]);
                            }
                        }
                    }
                    // Bedingung 2: Keine Wand vorhanden! Alternative Regel erzeugen (Findung konkaver Wände)
                    else
                    { 
                        // No wall lies on this hull edge, so the outline has to dip inward. Rays
                        // from along the edge find the walls that form the recess.
                        List<Segment2> insWall = FindConcaveWallSegments(coSeg, walls,maxLen);
                        Console.WriteLine("-Konkave Wände = " + insWall.Count.ToString());
                        // Fewer than two concave walls cannot connect both ends of the edge, so
                        // the hull edge is kept.
                        if (insWall.Count < 2)
                        {
                            Console.WriteLine("Nur eine konkave Wand gefunden! Cvx wird stattdessen verwendet!");
                            relWalls.Add(coSeg);
                            // continue skips the separator line printed at the end of the try.
                            continue;
                        }
                        else
                        { 
                            var ordWalls = OrderConcaveWalls(coSeg,insWall);
                            relWalls.AddRange(ordWalls);
                        }
                    }
                    Console.WriteLine("--------------------------------------");

                }
                catch
                {
                    relWalls.RemoveRange(relWallsBefore, relWalls.Count - relWallsBefore);
                    relWalls.Add(coSeg);
                    Console.WriteLine("Error while detecting concave lines. Use of cvx instead.");
                }

            }
            // Only the start of each segment is used. Each segment's end is expected to be the
            // next segment's start, so the ends would only repeat corners.
            var polygonPts = new List<Point2>();
            for (int i = 0; i < relWalls.Count; i++)
            {
                polygonPts.Add(relWalls[i].Start);
            }

            return polygonPts;
        }

        /// <summary>
        /// Orders concave walls into a path from the start of cvxSeg to its end. It takes the wall
        /// at each end, turns both to run along the path, then links inner walls by shared
        /// endpoints, by crossings, or by straight bridges until the last wall is reached. First
        /// throws when no wall touches an end of cvxSeg, and CalcPolygon catches that.
        /// </summary>
        private List<Segment2> OrderConcaveWalls(Segment2 cvxSeg, List<Segment2> concSegs)
        {
            var orderedConcWalls = new List<Segment2>();
          
            Console.WriteLine("-Konkave Wände = " + concSegs.Count.ToString());

            // The first wall is one whose start or end lies on the start of cvxSeg, and the last
            // is one touching its end. If several qualify, the earliest in the list is used.
            var firstConcSeg = concSegs.Where(ext => cvxSeg.Start.Coincident(ext.Start, 1E-4) ||
                                                    cvxSeg.Start.Coincident(ext.End, 1E-4)).First();
            var lastConcSeg = concSegs.Where(ext => cvxSeg.End.Coincident(ext.Start, 1E-4) ||
                                                     cvxSeg.End.Coincident(ext.End, 1E-4)).First();

            List<Segment2> innerConcSegs = new List<Segment2>();

            // The inner set contains every wall except the first, so the last wall can also be met
            // while linking.
            innerConcSegs.AddRange(concSegs);
            innerConcSegs.Remove(firstConcSeg);

            Console.WriteLine("--Konkave innere Wände = " + innerConcSegs.Count.ToString());

            // Kontrolle der Liniensegmentkoinzidenz! i.d.R. werden sie andersrum im Iterationsdurchlauf temporär gespeichert
            // d.H. object 1 = ext Seg, .. obj 2 = SegStart; obj 3 = SegEnd .. obj n = ext Seg

            if (!cvxSeg.Start.Coincident(firstConcSeg.Start, 1E-4))
            { 
                // Turning the first wall makes it start at the start of cvxSeg, so its end is
                // where the walk continues.
                firstConcSeg = Segment2.Create(firstConcSeg.End, firstConcSeg.Start);
            }
            // Turning the last wall makes it end at the end of cvxSeg.
            if (!cvxSeg.End.Coincident(lastConcSeg.End, 1E-4))
            { 
                lastConcSeg = Segment2.Create(lastConcSeg.End, lastConcSeg.Start);
            }

            orderedConcWalls.Add(firstConcSeg);
            Console.WriteLine("---Erstes Segment, added = " + firstConcSeg.Start.ToString() + " ," + firstConcSeg.End.ToString());

            // With exactly two walls, they either meet at a corner or cross each other. If they do
            // neither, only the first wall is returned.
            if (concSegs.Count == 2)
            {
                if (firstConcSeg.End.Coincident(lastConcSeg.Start, 1E-4))
                {
                    orderedConcWalls.Add(lastConcSeg);
                    Console.WriteLine("---Zweites = letztes Segment, added via Koinzidenz = " + lastConcSeg.Start.ToString() + " ," + lastConcSeg.End.ToString());
                }
                else
                {
                    // If the walls cross, only the part of the last wall from the crossing point
                    // onward is kept, which trims the overhang.
                    var interSecPt = Segment2.Intersection(firstConcSeg, lastConcSeg);

                    if (interSecPt.HasValue && Segment2.Touches(firstConcSeg, (Point2)interSecPt, 1E-4) && Segment2.Touches(lastConcSeg, (Point2)interSecPt, 1E-4))
                    {
                        var partConcSeg = Segment2.Create((Point2)interSecPt, lastConcSeg.End);
                        orderedConcWalls.Add(partConcSeg);

                        Console.WriteLine("---Zweites = letztes Segment, added via Schnitt = " + partConcSeg.Start.ToString() + " ," + partConcSeg.End.ToString());

                    }
                }

            }
            // The walk keeps firstConcSeg as the current segment. It advances it step by step
            // until a step meets the last wall.
            if (concSegs.Count > 2)
            {
                // When the first wall already meets the last one, the last wall is added at once
                // and no inner wall is walked.
                bool finConcDetect = firstConcSeg.End.Coincident(lastConcSeg.Start, 1E-4);
                if (finConcDetect)
                {
                    orderedConcWalls.Add(lastConcSeg);
                }
                // Inner walls already placed in the path. The search skips them, so the walk does
                // not turn back.
                var usedInnerConcSegs = new List<Segment2>();
                while (!finConcDetect)
                {
                    // cvxSeg serves as the "nothing found yet" value. Later checks compare against
                    // it to know whether a step was found.
                    Segment2 tempConcSeg = cvxSeg;

                    // An unused inner wall sharing an endpoint with the current end is the
                    // preferred next step.
                    var innerConcSegCoin = innerConcSegs.Where(ext => (!usedInnerConcSegs.Contains(ext)) && (firstConcSeg.End.Coincident(ext.Start, 1E-4) || firstConcSeg.End.Coincident(ext.End, 1E-4)));

                    if (innerConcSegCoin.Any())
                    {
                        tempConcSeg = innerConcSegCoin.First();
                        usedInnerConcSegs.Add(tempConcSeg);
                        // If the shared point is the wall's end, the wall is turned so it starts
                        // there.
                        if (firstConcSeg.End.Coincident(tempConcSeg.End, 1E-4))
                        {
                            tempConcSeg = Segment2.Create(tempConcSeg.End, tempConcSeg.Start);
                        }
                        Console.WriteLine("---Koinzidenz gefunden!");
                    }
                    else
                    {
                        // Crossings are tried in their order along the current wall and only
                        // the first that leads on is taken; tempConcSeg stays cvxSeg until then.
                        foreach (Segment2 icw in innerConcSegs.OrderBy(w => Segment2.Intersection(firstConcSeg, w) is Point2 crossPt ? CalcDistance(firstConcSeg.Start, crossPt) : 0))
                        {
                            // The check on tempConcSeg stops the search once a crossing step has
                            // been chosen.
                            if (Segment2.Intersection(firstConcSeg, icw) != null && (!usedInnerConcSegs.Contains(icw)) && tempConcSeg.Coincident(cvxSeg, 1E-4))
                            {
                                var intPt = Segment2.Intersection(firstConcSeg, icw);

                                if (Segment2.Touches(icw, (Point2)intPt, 1E-4) && Segment2.Touches(firstConcSeg, (Point2)intPt, 1E-4))
                                {
                                    Console.WriteLine("---Schnitt gefunden!");
                                    // A crossing wall is followed from the crossing point toward
                                    // whichever of its ends connects to another unused inner wall,
                                    // either by a shared endpoint or by crossing it.
                                    foreach (Segment2 icwB in innerConcSegs)
                                    {
                                        if (!icwB.Coincident(icw, 1E-4) && !usedInnerConcSegs.Contains(icwB))
                                        {

                                            if (icw.End.Coincident(icwB.Start, 1E-4) || icw.End.Coincident(icwB.End, 1E-4))
                                            {
                                                tempConcSeg = Segment2.Create((Point2)intPt, icw.End);
                                                usedInnerConcSegs.Add(icw);
                                                Console.WriteLine("----Schnitt (--> Koinzidenz des Endpunktes mit Folgelinie) gefunden!");
                                                break;
                                            }
                                            else if (icw.Start.Coincident(icwB.Start, 1E-4) || icw.Start.Coincident(icwB.End, 1E-4))
                                            {
                                                tempConcSeg = Segment2.Create((Point2)intPt, icw.Start);
                                                usedInnerConcSegs.Add(icw);
                                                Console.WriteLine("----Schnitt (--> Koinzidenz des Startpunktes mit Folgelinie) gefunden!");
                                                break;
                                            }
                                            else
                                            {
                                                // If no endpoint is shared, the piece from the
                                                // crossing to each end of icw is tested for crossing
                                                // icwB. The start side is tried first.
                                                Segment2 intToStart = Segment2.Create((Point2)intPt, icw.Start);
                                                if (Segment2.Intersection(intToStart, icwB) != null)
                                                {
                                                    var intPtB = Segment2.Intersection(intToStart, icwB);
                                                    if (Segment2.Touches(icwB, (Point2)intPtB, 1E-4) && Segment2.Touches(intToStart, (Point2)intPtB, 1E-4))
                                                    {
                                                        tempConcSeg = Segment2.Create((Point2)intPt, icw.Start);
                                                        usedInnerConcSegs.Add(icw);
                                                        Console.WriteLine("----Schnitt (--> Schnitt des Startpunktes mit Folgelinie) gefunden!");
                                                        break;
                                                    }
                                                }
                                                Segment2 intToEnd = Segment2.Create((Point2)intPt, icw.End);
                                                if (Segment2.Intersection(intToEnd, icwB) != null)
                                                {
                                                    var intPtC = Segment2.Intersection(intToEnd, icwB);
                                                    if (Segment2.Touches(icwB, (Point2)intPtC, 1E-4) && Segment2.Touches(intToEnd, (Point2)intPtC, 1E-4))
                                                    {
                                                        tempConcSeg = Segment2.Create((Point2)intPt, icw.End);
                                                        usedInnerConcSegs.Add(icw);
                                                        Console.WriteLine("----Schnitt (--> Schnitt des Endpunktes mit Folgelinie) gefunden!");
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // No step was found, so a straight bridge is drawn to the nearest unused inner
                    // wall endpoint. That wall is not marked used, so the next round reaches it
                    // through the shared endpoint.
                    if (tempConcSeg.Coincident(cvxSeg, 1E-4))
                    {
                        // First throws once every inner wall is used. CalcPolygon catches that and
                        // uses the hull edge instead.
                        var closestStart = innerConcSegs.Where(icw => !(usedInnerConcSegs.Contains(icw))).OrderBy(icw => CalcDistance(firstConcSeg.End, icw.Start)).First();
                        var closestEnd = innerConcSegs.Where(icw => !(usedInnerConcSegs.Contains(icw))).OrderBy(icw => CalcDistance(firstConcSeg.End, icw.End)).First();

                        // The nearer of the two candidate ends is chosen. Example: from (0,0), a
                        // start at (1,0) beats an end at (0,2).
                        if (CalcDistance(firstConcSeg.End, closestStart.Start) < CalcDistance(firstConcSeg.End, closestEnd.End))
                        {
                            tempConcSeg = Segment2.Create(firstConcSeg.End, closestStart.Start);
                            orderedConcWalls.Add(tempConcSeg);
                            Console.WriteLine("---Inneres Segment, added via kürzester Punktabstand (Start) = " + tempConcSeg.Start.ToString() + " ," + tempConcSeg.End.ToString());
                        }
                        else
                        {
                            tempConcSeg = Segment2.Create(firstConcSeg.End, closestEnd.End);
                            orderedConcWalls.Add(tempConcSeg);
                            Console.WriteLine("---Inneres Segment, added via kürzester Punktabstand (End) = " + tempConcSeg.Start.ToString() + " ," + tempConcSeg.End.ToString());
                        }
                    }
                    else
                    {
                        orderedConcWalls.Add(tempConcSeg);
                        Console.WriteLine("---Inneres Segment, added via Koinzidenz = " + tempConcSeg.Start.ToString() + " ," + tempConcSeg.End.ToString());
                    }

                    //Kontrolle des letzten Schnittes 

                    if (lastConcSeg.Start.Coincident(tempConcSeg.End, 1E-4))
                    {
                        // The walk ends because the step reaches the start of the last wall.
                        finConcDetect = true;
                        orderedConcWalls.Add(lastConcSeg);
                        Console.WriteLine("---Last Segment added via Koinzidenz = " + lastConcSeg.Start.ToString() + " ," + lastConcSeg.End.ToString());
                        continue;
                    }

                    // A step that crosses the last wall ends the walk there. The last wall is cut
                    // to run from the crossing to its end.
                    if (Segment2.Intersection(tempConcSeg, lastConcSeg) != null )
                    {
                        var intPt = Segment2.Intersection(tempConcSeg, lastConcSeg);
                        if (Segment2.Touches(tempConcSeg, (Point2)intPt, 1E-4) && Segment2.Touches(lastConcSeg, (Point2)intPt, 1E-4))
                        {
                            lastConcSeg = Segment2.Create((Point2)intPt, lastConcSeg.End);
                            orderedConcWalls.Add(lastConcSeg);
                            Console.WriteLine("---Last Segment added via Schnitt = " + lastConcSeg.Start.ToString() + " ," + lastConcSeg.End.ToString());

                            finConcDetect = true;

                        }
                        else
                        {
                            // Without a real crossing, the step becomes the current segment and
                            // the search goes on from its end.
                            firstConcSeg = tempConcSeg;
                                Console.WriteLine("---Suche nach nächstem innerem Segment (kein reeller Schnitt)");
                        }
                    }
                    else
                    {
                        firstConcSeg = tempConcSeg;
                        Console.WriteLine("---Suche nach nächstem innerem Segment");
                    }
                }

            }

            return orderedConcWalls;

        }


        /// <summary>
        /// Returns every wall that IdentifyOverlapLines pairs with the hull edge, in list order.
        /// </summary>
        private List<Segment2> FindEquivalentWall(Segment2 cvx, List<Segment2> segments, Point2 centroid)
        {

            return segments.Where(w => IdentifyOverlapLines(cvx, w)).ToList();
        }

        /// <summary>
        /// Reverses the segment when SideOf puts the centroid on its negative side. This gives
        /// every wall on the outline a consistent orientation.
        /// </summary>
        private Segment2 CheckSegmentDirection(Segment2 seg, Point2 centroid)
        {
            if ((Segment2.SideOf(seg, centroid)) < 0)
            {
                return Segment2.Create(seg.End, seg.Start);
            }


            return seg;
        }

        /// <summary>
        /// Places ray bundle origins at the centres of equal pieces along the segment. The count
        /// starts as floor(length) and is raised for short segments: 0 becomes 4, values up to 2
        /// are multiplied by 4, and values from 3 to 5 are doubled. Because the rules run in turn,
        /// lengths below 3 all end with 8 origins; 3, 4 and 5 give 6, 8 and 10; 6 or more give
        /// floor(length).
        /// </summary>
        private List<RayBundle> DensifyRayOrigins(Segment2 cvxO, double diagLength)
        {
            var initRayOrigins = new List<RayBundle>();
            var diffX = cvxO.End.X - cvxO.Start.X;
            var diffY = cvxO.End.Y - cvxO.Start.Y;

            // Ziel: Dichte Planung des Origins für die Ray-Strahlen
            double originCount = Math.Floor(cvxO.Length);
            // Ausgangsoption: Eine Initialisierung an x Punkten entlang der Grundlinie
            if (originCount == 0) { originCount = 4; }
            // A value of 4 set for zero length passes the next test as well and doubles to 8.
            if (originCount > 0 && originCount <= 2)
            {
                originCount = originCount*4;
            }
            if (originCount > 2 && originCount <= 5)
            {
                originCount = originCount * 2;
            }

            // The step per piece. For a zero-length segment the step is zero, so every origin sits
            // on Start.
            double diffXMove = diffX / originCount;
            double diffYMove = diffY / originCount;

            int i = 1;
            // Each origin sits at the centre of one of originCount equal pieces. Example: length 6
            // with 6 origins places them 0.5, 1.5, …, 5.5 from Start. The first and last cases use
            // the same formula as the middle one, so origins never sit on the segment ends.
            do
            {
                if (i == 1)
                {
                    initRayOrigins.Add(new RayBundle(Point2.Create(cvxO.Start.X + diffXMove / 2, cvxO.Start.Y + diffYMove / 2), diagLength));
                }
                if (i > 1 && i < originCount)
                {
                    initRayOrigins.Add(new RayBundle(Point2.Create(cvxO.Start.X + diffXMove * (i - 1) + diffXMove / 2, cvxO.Start.Y + diffYMove * (i - 1) + diffYMove / 2), diagLength));

                }
                if (i == originCount)
                {
                    initRayOrigins.Add(new RayBundle(Point2.Create(cvxO.Start.X + diffXMove * i - diffXMove / 2, cvxO.Start.Y + diffYMove * i - diffYMove / 2), diagLength));
                }
                i = i + 1;
            } while (i <= originCount);

            return initRayOrigins;
        }


        /// <summary>
        /// Euclidean distance in the plane. Example: (0,0) to (3,4) gives 5.
        /// </summary>
        private double CalcDistance(Point2 a, Point2 b)
        {
            var dx = a.X - b.X;
            var dy = a.Y - b.Y;

            return (Math.Sqrt(dx * dx + dy * dy));
        }

        /// <summary>
        /// Rounds both coordinates to four decimals, matching the 1e-4 tolerance used in the
        /// comparisons.
        /// </summary>
        public Point2 RoundPoints(Point2 pt)
        {
            return Point2.Create(RoundCoords(pt.X), RoundCoords(pt.Y));
        }

        /// <summary>
        /// Math.Round with its default midpoint handling rounds halves to the even digit.
        /// </summary>
        private double RoundCoords(double coord)
        {
            return Math.Round(coord, 4);
        }

        /// <summary>
        /// Six decimals remove floating noise from unit directions before the collinearity test.
        /// </summary>
        private Direction2 RoundDirection(Direction2 direc)
        {
            var round_X = Math.Round(direc.X, 6);
            var round_Y = Math.Round(direc.Y, 6);
            return Direction2.Create(round_X, round_Y, 1);
        }

        /// <summary>
        /// Empties both accumulated result lists. Call it before handling a new set of walls so
        /// that earlier results do not mix in.
        /// </summary>
        public void CleanLists()
        {
            WallLinedClean.Clear();
            CvxLinedClean.Clear();
        }

        /// <summary>
        /// A fan of rays from one origin, used by FindConcaveWallSegments to find the nearest wall
        /// in every direction.
        /// </summary>
        public class RayBundle
        {
            public IList<Segment2> rays { get; set; }
            public Point2 rayOrigin { get; set; }

            public RayBundle(Point2 rayOrigin, double diag)
            {
                this.rayOrigin = rayOrigin;
                this.rays = InitializeRays(rayOrigin, diag);
            }

            /// <summary>
            /// Adds rays at 1° steps from angle 0 while the angle stays below 2π, each ending diag
            /// away from the origin.
            /// </summary>
            private IList<Segment2> InitializeRays(Point2 rayOrigin, double diag)
            {
                IList<Segment2> startingRayBundle = new List<Segment2>();


                // Erzeuge ein Strahlenbündel im Abstand von 1°
                double deltaAngle = 1 * (Math.PI / 180);
                double curAngle = 0;
                while (curAngle < (2 * Math.PI))
                {

                    // The ray's end is the point diag along the line from the origin in the
                    // current direction.
                    Point2 roundPoint = Line2.PointOnLine(Line2.Create(rayOrigin, Direction2.Create(curAngle)), diag);

                    Segment2 generatedRay = Segment2.Create(rayOrigin, roundPoint);
                    startingRayBundle.Add(generatedRay);
                    curAngle += deltaAngle;
                }

                return startingRayBundle;
            }

        }

        /// <summary>
        /// Axis-aligned bounding box of a point list. Its diagonal sets the ray length.
        /// </summary>
        public class BboxIFC
        {
            public Point2 lowerLeftPt { get; }
            public Point2 upperRightPt { get; }
            public double widthX { get; }
            public double widthY { get; }
            public double diagLength { get; }

            /// <summary>
            /// Min and Max throw on an empty list, so at least one point is required.
            /// </summary>
            public BboxIFC(IList<Point2> ifcPoints)
            {
                var xCoords = ifcPoints.Select(x => x.X);
                var yCoords = ifcPoints.Select(y => y.Y);
                double minX = xCoords.Min();
                double maxX = xCoords.Max();
                double minY = yCoords.Min();
                double maxY = yCoords.Max();

                lowerLeftPt = Point2.Create(minX, minY);
                upperRightPt = Point2.Create(maxX, maxY);

                widthX = maxX - minX;
                widthY = maxY - minY;
                // Example: points (0,0) and (3,4) give widths 3 and 4 and a diagonal of 5.
                diagLength = Math.Sqrt(widthX * widthX + widthY * widthY);
            }
        }

        /// <summary>
        /// Adapter that lets MIConvexHull read the X and Y of each input point.
        /// </summary>
        public class VtxForHull2D : IVertex2D
        {
            /// <summary>
            /// The parameterless constructor leaves X and Y at 0.
            /// </summary>
            public VtxForHull2D() { }

            public VtxForHull2D(double x, double y)
            {
                X = x;
                Y = y;
            }

            public double X { get; }

            public double Y { get; }
        }
    }
}
