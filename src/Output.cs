/*
 * Formats a list of points as a WKT polygon ring and writes strings to text files.
 */
using BimGisCad.Representation.Geometry.Composed;
using BimGisCad.Representation.Geometry.Elementary;
using System;
using System.Collections.Generic;
using IO = System.IO;

namespace IfcGeometryExtractor
{
    public class Output
    { 
        /// <summary>
        /// Each point is rounded by Calculation and written as "x y, ", and the first point is
        /// repeated to close the ring, so p1, p2 give POLYGON((p1 p2, p1)). Commas become dots to
        /// suit cultures that write decimal commas. An empty list throws at polyPts[0].
        /// </summary>
        public string CreateWKTstring(List<Point2> polyPts)
        {
            string wkt = "POLYGON((";
            Calculation calc = new Calculation();
            foreach (Point2 pt in polyPts)
            {
                Point2 ptRound = calc.RoundPoints(pt);
                wkt = wkt + string.Format("{0} {1}, ", ptRound.X.ToString().Replace(",", "."), ptRound.Y.ToString().Replace(",", "."));
            }
            Point2 firstPt = calc.RoundPoints(polyPts[0]);
            wkt = wkt + string.Format("{0} {1}))", firstPt.X.ToString().Replace(",", "."), firstPt.Y.ToString().Replace(",", "."));
            return wkt;
        }

        public void SaveToFile(string path, string outputStr)
        {
            IO.File.WriteAllText(path, outputStr);
        }
    }
}
