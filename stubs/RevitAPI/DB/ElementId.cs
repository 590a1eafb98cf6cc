// Stand-in for Revit's API (Autodesk.Revit.DB), written from the add-in's callers: element ids with
// value equality, and the base of Revit's API objects.
using System;

namespace Autodesk.Revit.DB
{
    public class APIObject : IDisposable
    {
        public virtual void Dispose() { }
    }

    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public ElementId(long id) { Value = id; }

        public ElementId(BuiltInCategory category) : this((long)category) { }

        public ElementId(BuiltInParameter parameter) : this((long)parameter) { }

        public long Value { get; }

        public static ElementId InvalidElementId { get; } = new ElementId(-1L);

        public bool Equals(ElementId other) => other is not null && other.Value == Value;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => Value.GetHashCode();

        public int CompareTo(ElementId other) => other is null ? 1 : Value.CompareTo(other.Value);

        public override string ToString() => Value.ToString();

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    /// <summary>An element of this document or of a linked one; the stand-in has no links.</summary>
    public class LinkElementId : IDisposable
    {
        public LinkElementId(ElementId hostElementId)
        {
            HostElementId = hostElementId;
        }

        public ElementId HostElementId { get; }

        public void Dispose() { }
    }
}
