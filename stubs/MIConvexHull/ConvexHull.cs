// Stand-in for MIConvexHull, which no registry here serves: the convex hull of points in the plane
// (monotone chain).
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIConvexHull
{
    public interface IVertex2D
    {
        double X { get; }
        double Y { get; }
    }

    public class ConvexHullCreationResult<TVertex>
    {
        public ConvexHullCreationResult(IList<TVertex> result)
        {
            Result = result;
        }

        public IList<TVertex> Result { get; }
    }

    public static class ConvexHull
    {
        /// <summary>
        /// The hull's vertices, each once, counter-clockwise from the one with the least X (then Y).
        /// Repeated points and points within tolerance of a hull edge are left out.
        /// </summary>
        public static ConvexHullCreationResult<TVertex> Create2D<TVertex>(IList<TVertex> points, double tolerance) where TVertex : IVertex2D
        {
            var sorted = points.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            var hull = new List<TVertex>();
            // The lower chain runs left to right, the upper one back; each ends where the other starts.
            foreach (var chain in new[] { sorted, Enumerable.Reverse(sorted).ToList() })
            {
                int start = hull.Count;
                foreach (var p in chain)
                {
                    while (hull.Count >= start + 2 && !IsLeftTurn(hull[hull.Count - 2], hull[hull.Count - 1], p, tolerance))
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            return new ConvexHullCreationResult<TVertex>(hull);
        }

        // True when b lies farther than tolerance to the right of the line from a to c.
        private static bool IsLeftTurn(IVertex2D a, IVertex2D b, IVertex2D c, double tolerance)
        {
            double cross = (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
            return cross > tolerance * Math.Sqrt((c.X - a.X) * (c.X - a.X) + (c.Y - a.Y) * (c.Y - a.Y));
        }
    }
}
