// Stand-in for Revit's API (Autodesk.Revit.Attributes), written from the add-in's callers: the
// transaction mode Revit reads off a command or application class.
using System;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }
}
