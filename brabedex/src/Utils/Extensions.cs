using System;
using System.Numerics;

namespace brabedex.Utils
{
    
    public static class Extensions
    {
        /// <summary>
        /// Calculates the signed angle between two Vector3 instances, using a computationally efficient method.
        /// </summary>
        /// <param name="thisVec">The first vector.</param>
        /// <param name="otherVec">The other vector.</param>
        /// <param name="axis">The arbitrary axis to calculate the rotation.</param>
        /// <returns>The signed angle between the two vectors in radians.</returns>
        public static double AngleTo(this Vector3 thisVec, Vector3 otherVec, Vector3? axis = null)
        {
            // The sign is positive when the cross product of a and b points along the axis, so
            // with the Z default, X to Y gives +π/2 and X to -Y gives -π/2. The result lies in
            // (-π, π]. Input lengths cancel inside Atan2, but the axis should be unit length,
            // because its length scales only the sine term. The math runs in float precision.
            Vector3 ax = axis ?? Vector3.UnitZ;
            var a = thisVec;
            var b = otherVec;

            float cosine = Vector3.Dot(a, b);
            var cross = Vector3.Cross(a, b);
            return MathF.Atan2(Vector3.Dot(cross, ax), cosine);
        }
        
        /// <summary>
        /// Returns true if the difference between both doubles is smaller
        /// than the tolerance.
        /// </summary>
        /// <param name="value1">The first double.</param>
        /// <param name="value2">The the second double.</param>
        /// <param name="tolerance">The double tolerance.</param>
        /// <returns>True if the difference between both doubles is smaller than the tolerance,
        /// false otherwise.</returns>
        public static bool AlmostEqualTo(this double value1, double value2, double tolerance = 0.000001)
        {
            // The comparison is strict, so a difference exactly equal to the tolerance is not
            // almost equal.
            return Math.Abs(value1 - value2) < tolerance;
        }
        
        /// <summary>
        /// Returns the value or 0 depending on the tolerance.
        /// </summary>
        /// <param name="value1">The first double.</param>
        /// <param name="tolerance">The double tolerance.</param>
        /// <returns>Rounded value for smaller than tolerance, original value otherwise.</returns>
        public static float RoundedZero(this float value1, double tolerance = 0.000001)
        {
            // The float is widened to double for the comparison. With the default, 5e-7 becomes 0
            // and 2e-6 is kept.
            if (Math.Abs(value1) < tolerance)
            {
                return 0;
            }
            else
            {
                return value1;
            }
        }
        
        /// <summary>
        /// Returns the vector with rounded down components or 0 depending on the model tolerance.
        /// </summary>
        /// <param name="vec">The vector.</param>>
        /// <returns>Rounded value for smaller than tolerance, original vector otherwise.</returns>
        /// 
        public static Vector3 RoundedZero(this Vector3 vec)
        {
            // Vector3 is a struct passed by value, so callers must use the returned vector. Their
            // own copy is not changed.
            vec.X = RoundedZero(vec.X);
            vec.Y = RoundedZero(vec.Y);
            vec.Z = RoundedZero(vec.Z);
            return vec;
        }
        
        /// <summary>
        /// Checks if two Revit XYZ objects are parallel.
        /// </summary>
        /// <param name="vec1">The first vector.</param>
        /// <param name="vec2">The second vector.</param>
        /// <returns>True if they are parallel, false otherwise.</returns>
        public static bool IsParallelTo(this Autodesk.Revit.DB.XYZ vec1, Autodesk.Revit.DB.XYZ vec2)
        {
            // The cross product of a zero vector is zero, so a zero vector counts as parallel to
            // any vector. Opposite directions also count as parallel.
            return vec1.CrossProduct(vec2).IsZeroLength();
        }
    }
}
