/*
 * Hides the Room Separation Lines category in every non-template 3D view of a document or in one
 * given view. Null arguments and a missing category cause an early return. Each view is hidden
 * through a helper that checks first and turns any failure into a warning, so one failing view
 * does not stop the loop. Hiding a category changes the document, so callers need an open Revit
 * transaction.
 */
using Autodesk.Revit.DB;
using System;
using System.Linq;
using NLog;

namespace brabedex.Utils;

public static class RevitViewVisibilityUtils
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public static void HideRoomSeparationLinesIn3DViews(Document document)
    {
        // Returns silently on null, whereas a missing category below also logs a warning.
        if (document == null) return;

        Category roomSeparationCategory = Category.GetCategory(document, BuiltInCategory.OST_RoomSeparationLines);
        if (roomSeparationCategory == null)
        {
            Logger.Warn("[ViewVisibility] Room Separation Lines category was not found. Skipping 3D hide.");
            return;
        }

        // View templates are excluded, so only real 3D views are changed.
        var view3DList = new FilteredElementCollector(document)
            .OfClass(typeof(View3D))
            .Cast<View3D>()
            .Where(v => !v.IsTemplate)
            .ToList();

        foreach (View3D view in view3DList)
        {
            HideCategoryIfPossible(view, roomSeparationCategory.Id);
        }
    }

    public static void HideRoomSeparationLinesInView(Document document, View view)
    {
        if (document == null || view == null) return;
        Category roomSeparationCategory = Category.GetCategory(document, BuiltInCategory.OST_RoomSeparationLines);
        if (roomSeparationCategory == null) return;

        HideCategoryIfPossible(view, roomSeparationCategory.Id);
    }

    private static void HideCategoryIfPossible(View view, ElementId categoryId)
    {
        // An invalid category id is ignored instead of being passed to the API.
        if (view == null || categoryId == ElementId.InvalidElementId) return;

        try
        {
            if (view.CanCategoryBeHidden(categoryId))
            {
                view.SetCategoryHidden(categoryId, true);
                Logger.Info($"[ViewVisibility] Hidden Room Separation Lines in 3D view '{view.Name}'.");
            }
        }
        catch (Exception ex)
        {
            // The exception is logged with the view name and swallowed, so the caller keeps going.
            Logger.Warn(ex, $"[ViewVisibility] Failed hiding Room Separation Lines in view '{view.Name}'.");
        }
    }
}
