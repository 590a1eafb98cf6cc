// Stand-in for Revit's API (Autodesk.Revit.DB), written from the add-in's callers: views (plans,
// 3D views, their family types and view range), per-view graphic overrides and colours.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ViewFamily
    {
        Invalid,
        ThreeDimensional,
        StructuralPlan,
        FloorPlan,
        AreaPlan,
        CeilingPlan,
    }

    public enum ViewType
    {
        Undefined,
        FloorPlan,
        EngineeringPlan,
        AreaPlan,
        CeilingPlan,
        ThreeD,
    }

    public class ViewFamilyType : ElementType
    {
        internal ViewFamilyType(Document document, string name, ViewFamily viewFamily) : base(document)
        {
            Name = name;
            ViewFamily = viewFamily;
        }

        public ViewFamily ViewFamily { get; }

        public override string FamilyName => ViewFamily switch
        {
            ViewFamily.FloorPlan => "Floor Plan",
            ViewFamily.CeilingPlan => "Ceiling Plan",
            ViewFamily.ThreeDimensional => "3D View",
            _ => ViewFamily.ToString(),
        };
    }

    public class View : Element
    {
        internal View(Document document, string name, ViewType viewType, ElementId typeId, ElementId levelId) : base(document)
        {
            Name = name;
            ViewType = viewType;
            TypeId = typeId;
            LevelId = levelId;
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Views);
        }

        public ViewType ViewType { get; }

        public override string Name
        {
            get => base.Name;
            set => SetUniqueName(value, e => e is View v && v.ViewType == ViewType);
        }

        /// <summary>
        /// Always false here, with no way to set it, whereas Revit reports true for a view
        /// template.
        /// </summary>
        public bool IsTemplate { get; }
        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;
        public bool AreAnnotationCategoriesHidden { get; set; }
        public Level GenLevel => Document.GetElement(LevelId) as Level;

        public bool CanCategoryBeHidden(ElementId categoryId) => Document.Settings.Categories.Find(categoryId) != null;

        /// <summary>
        /// Only checks the category and leaves the view's visibility as it was, whereas Revit hides
        /// or shows the category in the view.
        /// </summary>
        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            if (!CanCategoryBeHidden(categoryId))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The category cannot be hidden in this view.");
        }

        /// <summary>
        /// Only checks its arguments and stores nothing, whereas Revit applies the overrides to the
        /// element in this view.
        /// </summary>
        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            if (Document.GetElement(elementId) == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not in the document.");
            if (overrideGraphicSettings == null)
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("overrideGraphicSettings");
        }

        /// <summary>
        /// Only checks that the scheme belongs to the category and leaves the view unchanged,
        /// whereas Revit assigns the scheme to the view.
        /// </summary>
        public void SetColorFillSchemeId(ElementId categoryId, ElementId schemeId)
        {
            if (Document.GetElement(schemeId) is not ColorFillScheme scheme || scheme.CategoryId != categoryId)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The scheme is not a colour fill scheme of that category.");
        }
    }

    public class ViewPlan : View
    {
        private ViewPlan(Document document, string name, ViewType viewType, ElementId typeId, Level level)
            : base(document, name, viewType, typeId, level.Id) { }

        /// <summary>
        /// Returns a fresh, empty range on each call, not the plan's current view range that Revit
        /// returns.
        /// </summary>
        public PlanViewRange GetViewRange() => new PlanViewRange();

        /// <summary>
        /// Only rejects null and does not apply the range to the plan, as Revit does.
        /// </summary>
        public void SetViewRange(PlanViewRange viewRange)
        {
            if (viewRange == null)
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("viewRange");
        }

        /// <summary>Makes a plan of the level, named after it (with " (n)" when that name is taken).</summary>
        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            if (document.GetElement(viewFamilyTypeId) is not ViewFamilyType type)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a view family type.");
            ViewType viewType = type.ViewFamily switch
            {
                ViewFamily.FloorPlan => ViewType.FloorPlan,
                ViewFamily.CeilingPlan => ViewType.CeilingPlan,
                ViewFamily.StructuralPlan => ViewType.EngineeringPlan,
                ViewFamily.AreaPlan => ViewType.AreaPlan,
                _ => throw new Autodesk.Revit.Exceptions.ArgumentException("The view family type is not a plan type."),
            };
            if (document.GetElement(levelId) is not Level level)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a level.");
            var taken = new HashSet<string>(new FilteredElementCollector(document).OfClass(typeof(ViewPlan))
                .Cast<ViewPlan>().Where(v => v.ViewType == viewType).Select(v => v.Name));
            string name = level.Name;
            for (int n = 1; taken.Contains(name); n++) name = $"{level.Name} ({n})";
            return document.AddElement(new ViewPlan(document, name, viewType, viewFamilyTypeId, level));
        }

        internal override void OnAdded()
        {
            base.OnAdded();
            AddBuiltIn(BuiltInParameter.PLAN_APPLICABLE_COLOR_SCHEME_LEGEND_SWITCH, StorageType.Integer, false, 1);
        }
    }

    public class View3D : View
    {
        private View3D(Document document, string name, ElementId typeId)
            : base(document, name, ViewType.ThreeD, typeId, ElementId.InvalidElementId) { }

        /// <summary>Makes an isometric view named after the next free "3D View n".</summary>
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            if (document.GetElement(viewFamilyTypeId) is not ViewFamilyType { ViewFamily: ViewFamily.ThreeDimensional })
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a 3D view family type.");
            var taken = new HashSet<string>(new FilteredElementCollector(document).OfClass(typeof(View)).Select(v => v.Name));
            int n = 1;
            while (taken.Contains("3D View " + n)) n++;
            return document.AddElement(new View3D(document, "3D View " + n, viewFamilyTypeId));
        }
    }

    public enum PlanViewPlane
    {
        TopClipPlane,
    }

    /// <summary>Nothing reads a view range back, so it keeps no offsets.</summary>
    public class PlanViewRange : IDisposable
    {
        public void SetOffset(PlanViewPlane plane, double offset) { }

        public void Dispose() { }
    }

    public class OverrideGraphicSettings : IDisposable
    {
        // Nothing reads overrides back, so the settings only check their arguments.
        public OverrideGraphicSettings SetProjectionLineColor(Color color) => this;
        public OverrideGraphicSettings SetCutLineColor(Color color) => this;
        public OverrideGraphicSettings SetProjectionLineWeight(int weight) => CheckWeight(weight);
        public OverrideGraphicSettings SetCutLineWeight(int weight) => CheckWeight(weight);
        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId id) => this;
        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color) => this;

        public OverrideGraphicSettings SetSurfaceTransparency(int transparency) =>
            transparency is >= 0 and <= 100 ? this : throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("The transparency must be between 0 and 100.");

        private OverrideGraphicSettings CheckWeight(int weight) =>
            weight is >= 1 and <= 16 ? this : throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("The line weight must be between 1 and 16.");

        public void Dispose() { }
    }

    public class Color : IDisposable
    {
        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }

        public override string ToString() => $"({Red}, {Green}, {Blue})";

        public void Dispose() { }
    }
}
