/*
 * Picks a point inside a closed planar outline made of Revit lines. Execute returns the
 * bounding-box center when the even-odd test puts it inside. Otherwise it draws a line through the
 * length-weighted center of the edges and the bounding-box center, stretches it far past both,
 * collects where it crosses the outline and returns the midpoint between two of those crossings.
 * The inside test and the bounding box use only X and Y.
 */
using Autodesk.Revit.DB;
using System;
using System.Linq;

namespace brabedex.Utils
{
    public class VisualCenterFinder
    {
        public static XYZ Execute(CurveArray crvArr)
        {
            XYZ boundingBoxCenter = ComputeBoundingBoxCenter(crvArr);
            if (IsPointInPolygon(boundingBoxCenter, crvArr))
            {
                return boundingBoxCenter; // Already the visual center
            }

            // Compute weighted center
            XYZ weightedCenter = ComputeWeightedCenter(crvArr);

            // Create an extended line through both points
            Line initialLine = Line.CreateBound(weightedCenter, boundingBoxCenter);
            // Direction is a unit vector, so each end moves 100000 model units outward, enough to
            // cross the whole outline on both sides whenever the outline is smaller than that.
            int farValue = 100000;
            XYZ direction = initialLine.Direction;
            XYZ extendedStart = initialLine.GetEndPoint(0) - (direction * farValue);
            XYZ extendedEnd = initialLine.GetEndPoint(1) + (direction * farValue);
            Line extendedLine = Line.CreateBound(extendedStart, extendedEnd);

            // Find intersection points with the polygon boundary
            var intersections = ComputeIntersections(extendedLine, crvArr);
            // The first pole is the crossing nearest the weighted center; once it is removed, the
            // second pole is the crossing nearest the first, so the result lies between two nearby
            // crossings rather than the outermost ones.
            XYZ firstPole = intersections.MinBy(p => weightedCenter.DistanceTo(p));
            intersections.Remove(firstPole);
            XYZ secondPole = intersections.MinBy(p => firstPole.DistanceTo(p));

            // Create a new line between the two poles
            Line finalLine = Line.CreateBound(firstPole, secondPole);

            // Return the midpoint of this line
            return finalLine.Evaluate(0.5, true);
        }

        private static System.Collections.Generic.List<XYZ> ComputeIntersections(Line extendedLine, CurveArray polygonLines)
        {
            var all_intersections = new System.Collections.Generic.List<XYZ>();

            // The foreach casts each curve to Line, so the array must hold only lines; Disjoint
            // pairs are skipped and no duplicates are removed, so a crossing at a vertex shared by
            // two edges is added once for each edge that reports it.
            foreach (Line polygonLine in polygonLines)
            {
                SetComparisonResult intersect = extendedLine.Intersect(polygonLine, out IntersectionResultArray intersectionResult);
                if (intersect == SetComparisonResult.Disjoint) continue;
                foreach (IntersectionResult insResult in intersectionResult)
                {
                    all_intersections.Add(insResult.XYZPoint);
                }
            }
            return all_intersections;
        }

        private static bool IsPointInPolygon(XYZ point, CurveArray polygonLines)
        {
            bool isInside = false;

            foreach (Line line in polygonLines)
            {
                XYZ p1 = line.GetEndPoint(0);
                XYZ p2 = line.GetEndPoint(1);

                // Even-odd ray cast toward +X: an edge toggles the result when it straddles
                // point.Y and meets that horizontal line to the right of the point. Horizontal
                // edges fail the straddle test, so the division never sees p2.Y == p1.Y. For (1,1)
                // in the square 0..2, only the right edge toggles, meeting at x = 2, which gives
                // inside.
                if (((p1.Y > point.Y) != (p2.Y > point.Y)) &&
                    (point.X < (p2.X - p1.X) * (point.Y - p1.Y) / (p2.Y - p1.Y) + p1.X))
                {
                    isInside = !isInside;
                }
            }

            return isInside;
        }


        public static XYZ ComputeBoundingBoxCenter(CurveArray crvArr)
        {
            double xMin = double.MaxValue, yMin = double.MaxValue;
            double xMax = double.MinValue, yMax = double.MinValue;
            // Z is copied from the first curve's start point while X and Y span all endpoints, so
            // edges spanning x 0..4 and y 0..2 give (2, 1, z).
            var z = crvArr[0].GetEndPoint(0).Z;

            foreach (Line line in crvArr)
            {
                var p1 = line.GetEndPoint(0);
                var p2 = line.GetEndPoint(1);
                xMin = Math.Min(xMin, Math.Min(p1.X, p2.X));
                xMax = Math.Max(xMax, Math.Max(p1.X, p2.X));
                yMin = Math.Min(yMin, Math.Min(p1.Y, p2.Y));
                yMax = Math.Max(yMax, Math.Max(p1.Y, p2.Y));
            }

            return new XYZ((xMax + xMin) / 2, (yMax + yMin) / 2, z);
        }

        /// <summary>
        /// Averages edge midpoints weighted by edge length, over every curve. For the square 0..2
        /// listed bottom, right, top, left, the sum is 2·(4, 4) over length 8, giving (1, 1).
        /// </summary>
        private static XYZ ComputeWeightedCenter(CurveArray crvArr)
        {
            if (crvArr == null || crvArr.Size < 2)
                throw new ArgumentException("Polyline must contain at least two points");

            double totalLength = 0;
            XYZ weightedSum = XYZ.Zero;

            for (int i = 0; i < crvArr.Size; i++)
            {
                Curve curve = crvArr[i];
                XYZ midpoint = curve.Evaluate(0.5, true); // Calculate midpoint between two points
                double segmentLength = curve.Length;
                totalLength += segmentLength;

                // Aggregate weighted sum
                weightedSum += (midpoint * segmentLength);
            }

            if (totalLength == 0) return crvArr[0].GetEndPoint(0); // Edge case: single-point polyline

            return weightedSum / totalLength;
        }

        private static XYZ ComputeCenter(CurveArray crvArr)
        {
            if (crvArr == null || crvArr.Size < 2)
                throw new ArgumentException("Polyline must contain at least two points");

            XYZ weightedSum = XYZ.Zero;

            for (int i = 0; i < crvArr.Size - 1; i++)
            {
                Curve curve = crvArr[i];
                XYZ midpoint = curve.Evaluate(0.5, true); // Calculate midpoint between two points
                weightedSum += midpoint;
            }
            return weightedSum / crvArr.Size;
        }

    }
}
