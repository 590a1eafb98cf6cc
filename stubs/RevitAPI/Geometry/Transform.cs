// Stand-in for Revit's API (Transform, BoundingBoxXYZ), written from the add-in's callers: an
// affine map held as an origin and three basis vectors.
using System;

namespace Autodesk.Revit.DB
{
    public class Transform
    {
        private Transform(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
        {
            Origin = origin;
            BasisX = basisX;
            BasisY = basisY;
            BasisZ = basisZ;
        }

        public XYZ Origin { get; }
        public XYZ BasisX { get; }
        public XYZ BasisY { get; }
        public XYZ BasisZ { get; }

        public static Transform Identity => new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        public static Transform CreateTranslation(XYZ offset) =>
            new Transform(offset, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        /// <summary>Right-handed rotation by angle (radians) about an axis through the origin.</summary>
        public static Transform CreateRotation(XYZ axis, double angle)
        {
            var k = axis.Normalize();
            if (k.IsZeroLength())
                throw new Autodesk.Revit.Exceptions.ArgumentException("The axis is zero length.");
            XYZ Rotate(XYZ v) =>
                v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            return new Transform(XYZ.Zero, Rotate(XYZ.BasisX), Rotate(XYZ.BasisY), Rotate(XYZ.BasisZ));
        }

        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;

        /// <summary>this * right: right is applied first.</summary>
        public Transform Multiply(Transform right) =>
            new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));

        internal double Determinant => BasisX.DotProduct(BasisY.CrossProduct(BasisZ));
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
    }
}
