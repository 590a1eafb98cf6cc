/*
 * Models a position, a rotation and a scale with System.Numerics types and combines them into
 * matrices for mapping points, vectors and directions. It can also build such a transform from a
 * plane given as three axis vectors and an origin. Matrix multiplies scale, then rotation, then
 * translation under the row-vector convention, so a point is scaled first and moved last.
 * Translate, Rotate and ScaleBy change the instance in place, while the constructors, Copy,
 * Inverse and the * operator return new instances.
 */
using System;
using System.Numerics;

namespace brabedex.Models.CubsModel.CubsObject.Geometry.Primitives
{
    public class Plane3d
    {
        [Newtonsoft.Json.JsonProperty("xAxis")]
        public Vector3 XAxis { get; set; }

        [Newtonsoft.Json.JsonProperty("yAxis")]
        public Vector3 YAxis { get; set; }

        [Newtonsoft.Json.JsonProperty("zAxis")]
        public Vector3 ZAxis { get; set; }

        [Newtonsoft.Json.JsonProperty("origin")]
        public Vector3 Origin { get; set; }

        public static Plane3d WorldXY = new Plane3d { Origin = Vector3.Zero, XAxis = Vector3.UnitX, YAxis = Vector3.UnitY, ZAxis = Vector3.UnitZ };
    }

    public class Transform
    {
        /// <summary>
        /// Threshold below which an axis or vector length is treated as zero.
        /// </summary>
        const float EPS = 1e-9f;

        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; }
        public Vector3 Scale { get; set; }

        public Transform()
        {
            Position = Vector3.Zero;
            Rotation = Quaternion.Identity;
            Scale = Vector3.One;
        }

        /// <summary>
        /// Returns a new instance on every access, so mutating the result never changes later
        /// Identity values.
        /// </summary>
        public static Transform Identity => new Transform();

        public Transform(Vector3 position) : this()
        {
            Position = position;
        }

        public Transform(Vector3 position, Quaternion rotation) : this(position)
        {
            Rotation = rotation;
        }

        public Transform(Vector3 position, Quaternion rotation, Vector3 scale) : this(position, rotation)
        {
            Scale = scale;
        }

        /// <summary>
        /// All three members are structs, so after the copy, changes to either transform do not
        /// reach the other.
        /// </summary>
        public Transform(Transform transform)
        {
            Position = transform.Position;
            Rotation = transform.Rotation;
            Scale = transform.Scale;
        }

        /// <summary>
        /// Builds a planar transform: the angle is in radians about the Z axis, and the Z scale is
        /// fixed at 1.
        /// </summary>
        public Transform(Vector2 position, float rotation, Vector2 scale) : this(new Vector3(position, 0f), Quaternion.CreateFromAxisAngle(Vector3.UnitZ, rotation), new Vector3(scale, 1f))
        {
        }

        /// <summary>
        /// For example, XAxis (2,0,0), YAxis (0,3,0) and ZAxis (0,0,1) give scale (2,3,1) and the
        /// identity rotation. The rotation is meaningful only when the normalized axes are mutually
        /// perpendicular and right-handed.
        /// </summary>
        public static Transform FromPlane3D(Plane3d plane)
        {
            if (plane == null)
                throw new ArgumentNullException(nameof(plane));

            // Extract scales from the axis lengths (default to 1 if zero-length)
            float sx = plane.XAxis.Length();
            float sy = plane.YAxis.Length();
            float sz = plane.ZAxis.Length();
            // A near-zero axis gets scale 1, so the division below leaves that axis near zero
            // instead of dividing by zero.
            if (sx < EPS) sx = 1f;
            if (sy < EPS) sy = 1f;
            if (sz < EPS) sz = 1f;

            // Normalize axes for the rotation matrix
            Vector3 xAxis = plane.XAxis / sx;
            Vector3 yAxis = plane.YAxis / sy;
            Vector3 zAxis = plane.ZAxis / sz;

            // Build 4x4 rotation matrix from the normalized axes
            Matrix4x4 rotationMatrix = new Matrix4x4(
                xAxis.X, xAxis.Y, xAxis.Z, 0,
                yAxis.X, yAxis.Y, yAxis.Z, 0,
                zAxis.X, zAxis.Y, zAxis.Z, 0,
                0, 0, 0, 1
            );

            // Each normalized axis fills one row, matching the System.Numerics row-vector layout
            // in which UnitX maps onto the first row.
            Quaternion rotation = Quaternion.CreateFromRotationMatrix(rotationMatrix);

            return new Transform(
                position: plane.Origin,
                rotation: rotation,
                scale: new Vector3(sx, sy, sz)
            );
        }

        public Matrix4x4 Matrix
        {
            get
            {
                return
                    Matrix4x4.CreateScale(Scale) *
                    Matrix4x4.CreateFromQuaternion(Rotation) *
                    Matrix4x4.CreateTranslation(Position);
            }
        }

        /// <summary>
        /// Leaves out rotation, so points are only scaled and then moved. The leading Identity has
        /// no effect on the product.
        /// </summary>
        public Matrix4x4 TranslationMatrix
        {
            get
            {
                return
                    Matrix4x4.Identity *
                    Matrix4x4.CreateScale(Scale) *
                    Matrix4x4.CreateTranslation(Position);
            }
        }


        public void Translate(Vector3 translation)
        {
            Position += translation;
        }

        /// <summary>
        /// Rotation * rotation applies the new rotation first and the existing one after, so the
        /// added turn acts about the transform's local axes.
        /// </summary>
        public void Rotate(Quaternion rotation)
        {
            Rotation *= rotation;
        }

        public void Rotate(Vector3 axis, float angle)
        {
            Rotation *= Quaternion.CreateFromAxisAngle(axis, angle);
        }

        /// <summary>
        /// Scales each component separately; for example, scale (2,1,1) combined with (1,3,1) gives
        /// (2,3,1).
        /// </summary>
        public void ScaleBy(Vector3 scale)
        {
            Scale *= scale;
        }

        /// <summary>
        /// With Position (1,0,0), scale 2 and the identity rotation, the point (1,1,0) becomes
        /// (2,2,0) and then (3,2,0).
        /// </summary>
        public Vector3 TransformPoint(Vector3 point)
        {
            return Vector3.Transform(point, Matrix);
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            // Vectors ignore translation and are affected only by rotation and scale
            Matrix4x4 m = Matrix4x4.CreateScale(Scale) * Matrix4x4.CreateFromQuaternion(Rotation);
            return Vector3.TransformNormal(vector, m);
        }

        public Vector3 TransformDirection(Vector3 vector)
        {
            // Same as TransformVector, but normalized
            Vector3 transformed = TransformVector(vector);
            float maglen = transformed.Length();
            if (maglen < EPS)
                return transformed; // can't normalize a zero vector

            return transformed / maglen;
        }

        /// <summary>
        /// Only X and Y of the result are kept, so any Z offset that rotation or translation gives
        /// the point is dropped.
        /// </summary>
        public Vector2 TransformPoint(Vector2 point)
        {
            var point3d = TransformPoint(new Vector3(point, 0f));
            return new Vector2(point3d.X, point3d.Y);
        }

        /// <summary>
        /// With Position (1,0,0), the identity rotation and scale 2, this gives scale 0.5 and
        /// position (-0.5,0,0), which maps (3,0,0) back to (1,0,0). A zero scale component becomes
        /// infinity.
        /// </summary>
        public Transform Inverse()
        {
            Quaternion invRot = Quaternion.Inverse(Rotation);
            Vector3 invScale = new Vector3(1f / Scale.X, 1f / Scale.Y, 1f / Scale.Z);
            Vector3 invPos = Vector3.Transform(-Position, invRot) * invScale;

            return new Transform(invPos, invRot, invScale);
        }

        /// <summary>
        /// Example: if a has Position (0,0,5), b has Position (1,0,0), and both have the identity
        /// rotation and unit scale, the result has Position (1,0,5). A null operand throws.
        /// </summary>
        public static Transform operator *(Transform a, Transform b)
        {
            // Combine a * b: first apply 'b', then apply 'a'
            Vector3 combinedPosition = a.TransformPoint(b.Position);
            Quaternion combinedRotation = a.Rotation * b.Rotation;
            Vector3 combinedScale = a.Scale * b.Scale;

            return new Transform(combinedPosition, combinedRotation, combinedScale);
        }

        public Transform Copy()
        {
            return new Transform(Position, Rotation, Scale);
        }

        public override string ToString()
        {
            return $"Transform(Position: {Position}, Rotation: {Rotation}, Scale: {Scale})";
        }

        /// <summary>
        /// These ignore Scale, so each has unit length whenever Rotation is a unit quaternion.
        /// Forward is the rotated +Z axis.
        /// </summary>
        public Vector3 Right => Vector3.Transform(Vector3.UnitX, Rotation);
        public Vector3 Up => Vector3.Transform(Vector3.UnitY, Rotation);
        public Vector3 Forward => Vector3.Transform(Vector3.UnitZ, Rotation);
    }
}
