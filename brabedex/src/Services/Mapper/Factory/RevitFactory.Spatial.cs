/*
 * Turns spatial CUBS objects (rooms and MEP spaces) into Revit elements on the level of their
 * parent storey, together with their floor plan presentation, and hands non-spatial objects to
 * CubsToRevitFamilyGenerator. CreateRevitSpatialElement is the main path: it resolves the storey
 * through TryFindParentStorey and LevelMap, finds or creates a floor plan, and builds outline,
 * center and height with CreateRevitSpatialGeometry. It then draws boundary lines, creates the
 * room or space, and shades it with a filled region. It also tags it and adds a 3D volume.
 * Filled-region types, tags and color schemes each fall back through several options, and most
 * Revit calls are wrapped so a failure is logged or ignored instead of stopping the element. Revit
 * only accepts these model changes inside an open transaction on RvtDocument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using  Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using brabedex.Models.CubsModel.CubsObject;
using brabedex.Models.CubsModel.CubsObject.Geometry;
using brabedex.Models.CubsModel.CubsObject.Geometry.Primitives;
using brabedex.Utils;
using RevitElement = Autodesk.Revit.DB.Element;
using View = Autodesk.Revit.DB.View;
using RevitTransform = Autodesk.Revit.DB.Transform;
using CubsTransform = brabedex.Models.CubsModel.CubsObject.Geometry.Primitives.Transform;
using CubsModelDto = brabedex.Dtos.CubsModel;
using Autodesk.Revit.DB.Architecture;
using Color = Autodesk.Revit.DB.Color;

namespace brabedex.Services.Mapper.Factory
{
    public partial class RevitFactory
    {
        /// <summary>
        /// Places a label in three stages: room tag, then space tag, then a plain text note. A tag
        /// that succeeds returns at once, and a thrown exception drops through to the next stage,
        /// so a room whose tag fails ends up with a text note. Blank text is replaced by a single
        /// space, so the text note stage always gets non-empty text.
        /// </summary>
        private void CreateSpatialTagOrFallbackText(ViewPlan planView, Element spatialElem, UV center, string text)
        {
            if (planView == null || spatialElem == null) return;
            if (string.IsNullOrWhiteSpace(text)) text = " ";

            // 1) Rooms → RoomTag
            if (spatialElem is Autodesk.Revit.DB.Architecture.Room room)
            {
                try
                {
                    // Ensure a Room Tag family symbol exists before creating the tag
                    FamilySymbol desiredType = GetAnyRoomTagSymbol();
                    
                    // Activate the symbol if it's not active
                    EnsureFamilySymbolActive(desiredType);

                    // The tag is hosted in planView at the given center point and points at the
                    // room through a LinkElementId built from the room's own id in this document.
                    Autodesk.Revit.DB.Architecture.RoomTag tag = RvtDocument.Create.NewRoomTag(new LinkElementId(room.Id), center, planView.Id);
                    // The tag only switches to the chosen room tag symbol when Revit created it
                    // with a different type.
                    if (tag != null && desiredType != null && tag.GetTypeId() != desiredType.Id)
                        tag.ChangeTypeId(desiredType.Id);
                    // Unhiding the tag's category in this view makes a created tag visible. A
                    // failure here is ignored and does not undo the tag.
                    try { if (tag?.Category != null) planView.SetCategoryHidden(tag.Category.Id, false); } catch { }
                    return;
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "[RoomTag] Failed creating RoomTag; will try TextNote fallback");
                }
            }

            // 2) MEP Spaces → SpaceTag
            if (spatialElem is Autodesk.Revit.DB.Mechanical.Space space)
            {
                try
                {
                    // Unlike NewRoomTag, NewSpaceTag takes the space and the view objects
                    // directly. The default space tag type is kept.
                    SpaceTag tag = RvtDocument.Create.NewSpaceTag(space, center, planView);
                    try { if (tag?.Category != null) planView.SetCategoryHidden(tag.Category.Id, false); } catch { }
                    return;
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "[SpaceTag] Failed creating SpaceTag; will try TextNote fallback");
                }
            }

            // 3) Fallback: TextNote with minimal options (avoid symbol-based rotation params)
            try
            {
                // Without a usable text note type nothing is placed and nothing is logged.
                if (!TryGetTextNoteTypeId(out ElementId textTypeId) || textTypeId == ElementId.InvalidElementId) return;

                // The UV center maps to X and Y, and Z is the elevation of the view's generating
                // level, or 0 when the view has none.
                double z = planView.GenLevel != null ? planView.GenLevel.Elevation : 0.0;
                var pt = new XYZ(center.U, center.V, z);
                var options = new TextNoteOptions(textTypeId)
                {
                    HorizontalAlignment = HorizontalTextAlignment.Center
                };
                TextNote.Create(RvtDocument, planView.Id, pt, text, options);
                Logger.Info("[TagFallback] Used TextNote fallback");
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "[TagFallback] TextNote fallback failed");
            }
        }
        /// <summary>
        /// Prepares a plan view so room and tag output can be seen. The template is removed first
        /// because its settings would otherwise override the per-view category changes that follow.
        /// </summary>
        private void EnsurePlanViewAllowsRoomsAndTags(ViewPlan planView)
        {
            if (planView == null) return;

            // 1) Detach Templates nur auf dieser Plan-View (falls vorhanden):
            // Ohne diesen Schritt scheitern NewRoomTag/NewSpaceTag oft mit "Parameter falsch",
            // weil die View-Vorlage Kategorien/Sichtbarkeit erzwingt.
            try
            {
                if (planView.ViewTemplateId != ElementId.InvalidElementId)
                {
                    Logger.Info($"[PlanSetup] Detaching view template from '{planView.Name}'");
                    planView.ViewTemplateId = ElementId.InvalidElementId;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"[PlanSetup] Failed detaching template for '{planView.Name}'");
            }

            // 2) Kategorien, die für Tags/Ausgabe benötigt werden, dürfen NICHT per-view ausgeblendet sein.
            //    Hauptursache sind häufig Filter oder Hide-State der Kategorie (hidden bleibt hidden, selbst mit gültiger Tag-ElementType).
            TryUnhideBuiltInCategory(planView, BuiltInCategory.OST_Rooms);
            TryUnhideBuiltInCategory(planView, BuiltInCategory.OST_RoomTags);
            // Both spellings are tried because CategoryMap is looked up by exact name, and only
            // the names present in it are unhidden.
            TryUnhideCategoryByName(planView, "Color Fill", "Colour Fill", "Color Fill Legends", "Colour Fill Legends");

            // Turns the view's master switch for annotation categories back on, which per-category
            // unhiding does not do. A failure is ignored.
            try { planView.AreAnnotationCategoriesHidden = false; } catch { }
        }

        /// <summary>
        /// Unhides one built-in category in the view. A missing category or a null view is skipped,
        /// and any exception, such as a category that cannot be hidden in this view, is ignored.
        /// </summary>
        private void TryUnhideBuiltInCategory(View view, BuiltInCategory bic)
        {
            try
            {
                Category cat = Category.GetCategory(RvtDocument, bic);
                if (cat != null && view != null)
                {
                    view.SetCategoryHidden(cat.Id, false);
                }
            }
            catch { }
        }

        /// <summary>
        /// The try wraps the whole loop, so an exception on one name, for example a null view, also
        /// skips every name after it.
        /// </summary>
        private void TryUnhideCategoryByName(View view, params string[] names)
        {
            try
            {
                foreach (string n in names)
                {
                    if (string.IsNullOrWhiteSpace(n)) continue;
                    if (CategoryMap.TryGetValue(n, out Category cat) && cat != null)
                    {
                        view.SetCategoryHidden(cat.Id, false);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Only color fill schemes whose category is Rooms are considered. When there are none, a
        /// warning is logged and the view is left unchanged.
        /// </summary>
        private void ApplyRoomColorScheme(ViewPlan planView)
        {
            if (planView == null) return;
            try
            {
                Category roomCat = Category.GetCategory(RvtDocument, BuiltInCategory.OST_Rooms);
                if (roomCat == null) return;

                List<ColorFillScheme> schemes = new FilteredElementCollector(RvtDocument)
                    .OfClass(typeof(ColorFillScheme))
                    .Cast<ColorFillScheme>()
                    .Where(s => s.CategoryId == roomCat.Id)
                    .ToList();

                if (schemes.Count == 0)
                {
                    Logger.Warn($"[ColorScheme] No room color fill schemes found in project for '{planView.Name}'.");
                    return;
                }

                // Preferred names in order
                string[] preferred = { "Room Name", "Rooms", "Room Department", "Room Number", "Schema 1" };
                // Selection follows the order of this list: the scheme named (case-insensitive) by
                // the earliest listed name wins. With no match, the first room scheme found is
                // used.
                var selected = preferred.Select(p => schemes.FirstOrDefault(s => s.Name.Equals(p, StringComparison.OrdinalIgnoreCase)))
                                   .FirstOrDefault(s => s != null)
                               ?? schemes.FirstOrDefault();

                if (selected == null) return;

                planView.SetColorFillSchemeId(roomCat.Id, selected.Id);
                // After the scheme is set, the view's color scheme legend switch parameter is set
                // to 0 when it exists and is writable.
                Parameter p = planView.get_Parameter(BuiltInParameter.PLAN_APPLICABLE_COLOR_SCHEME_LEGEND_SWITCH);
                if (p != null && !p.IsReadOnly) p.Set(0);
                Logger.Info($"[ColorScheme] Applied '{selected.Name}' to plan '{planView.Name}'");
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"[ColorScheme] Failed applying scheme for '{planView?.Name}'");
            }
        }

        /// <summary>
        /// Returns the style value of the object's primary geometry. When that is missing, or
        /// reading it throws, it returns light grey (0.8 on each channel) at opacity 0.35, which
        /// ApplyFillOverrideInView turns into transparency 65.
        /// </summary>
        private StyleValue TryGetSpatialStyle(CubsObject o)
        {
            try
            {
                if (o?.Geometry?.Primary?.Style is Style s && s.Value != null)
                    return s.Value;
            }
            catch { }

            return new StyleValue
            {
                Color = new List<double> { 0.8, 0.8, 0.8 },
                Opacity = 0.35
            };
        }
        /// <summary>
        /// Picks a filled region type in three steps: the non-masking type named
        /// LANROLIA_NonMasking_Solid, then any non-masking type, and only when neither exists,
        /// GetOrCreateNonMaskingFilledRegionTypeId.
        /// </summary>
        private ElementId GetAnyFilledRegionTypeId()
        {
            FilledRegionType type = new FilteredElementCollector(RvtDocument)
                .OfClass(typeof(FilledRegionType))
                .Cast<FilledRegionType>()
                .FirstOrDefault(t =>
                    string.Equals(t.Name, "LANROLIA_NonMasking_Solid", StringComparison.OrdinalIgnoreCase) &&
                    !t.IsMasking);

            // Any non-masking type is accepted here, whatever its name or pattern.
            type ??= new FilteredElementCollector(RvtDocument)
                .OfClass(typeof(FilledRegionType))
                .Cast<FilledRegionType>()
                .FirstOrDefault(t => !t.IsMasking);

            // Reaching the next call means the project has no non-masking filled region type at
            // all, so a type with that name is either absent or masking.
            if (type != null) return type.Id;

            // Ohne nicht-maskierenden Typ wird einer angelegt bzw. umgestellt.
            return GetOrCreateNonMaskingFilledRegionTypeId();
        }

        /// <summary>
        /// Returns the type named LANROLIA_NonMasking_Solid, after trying to make it non-masking.
        /// If it does not exist, a copy of the first filled region type is made under that name
        /// with solid patterns. When duplicating fails or returns null, the base type's id is
        /// returned unchanged, and it may still be masking.
        /// </summary>
        private ElementId GetOrCreateNonMaskingFilledRegionTypeId()
        {
            var list = new FilteredElementCollector(RvtDocument)
                .OfClass(typeof(FilledRegionType))
                .Cast<FilledRegionType>()
                .ToList();

            FilledRegionType namedType = list.FirstOrDefault(t =>
                string.Equals(t.Name, "LANROLIA_NonMasking_Solid", StringComparison.OrdinalIgnoreCase));
            if (namedType != null)
            {
                if (namedType.IsMasking)
                {
                    try { namedType.IsMasking = false; } catch { }
                }
                return namedType.Id;
            }

            FilledRegionType baseType = list.FirstOrDefault();
            // With no filled region types in the project, InvalidElementId is returned, and
            // CreatePlanFilledRegion then creates no region.
            if (baseType == null) return ElementId.InvalidElementId;

            FilledRegionType dup;
            try
            {
                dup = baseType.Duplicate("LANROLIA_NonMasking_Solid") as FilledRegionType;
            }
            catch
            {
                return baseType.Id;
            }

            if (dup == null) return baseType.Id;

            // A failure to clear masking is ignored, and the duplicate is still returned.
            try { dup.IsMasking = false; } catch { }
            try
            {
                // Keine diagonale Schraffur: immer Solid fill explizit setzen.
                ElementId solidPatternId = GetBuiltInFillPatternId(FillPatternTarget.Drafting, FillPatternHostOrientation.ToView, "<Solid fill>");
                // Both patterns are only replaced when a drafting solid pattern oriented to the
                // view is found. Otherwise the patterns copied from the base type stay.
                if (solidPatternId != ElementId.InvalidElementId)
                {
                    dup.ForegroundPatternId = solidPatternId;
                    dup.BackgroundPatternId = solidPatternId;
                }
            }
            catch { }

            return dup.Id;
        }

        /// <summary>
        /// Returns the id of the first fill pattern element whose pattern has the given target and
        /// host orientation and whose name matches case-insensitively. If none matches, it returns
        /// InvalidElementId.
        /// </summary>
        private ElementId GetBuiltInFillPatternId(FillPatternTarget target, FillPatternHostOrientation orientation, string name)
        {
            return new FilteredElementCollector(RvtDocument)
                .OfClass(typeof(FillPatternElement))
                .Cast<FillPatternElement>()
                .FirstOrDefault(p =>
                {
                    FillPattern fp = p.GetFillPattern();
                    return fp != null &&
                           fp.Target == target &&
                           fp.HostOrientation == orientation &&
                           string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase);
                })?.Id ?? ElementId.InvalidElementId;
        }

        /// <summary>
        /// Overrides one element's look in one view with a solid surface fill in the style color
        /// and a transparency taken from the opacity. With thickOutline it also draws heavy lines.
        /// Any failure, such as a Color list with fewer than three entries, is logged, and no
        /// override is applied.
        /// </summary>
        private void ApplyFillOverrideInView(View view, ElementId elemId, StyleValue style, bool thickOutline, Color outline = null)
        {
            try
            {
                var ogs = new OverrideGraphicSettings();

                double opacity = style.Opacity;
                // Opacity at or below 0.0001 (including zero or negative values) counts as 0.35.
                // Transparency is then 100 times one minus the clamped opacity, truncated, so 0.25
                // gives 75, 0.5 gives 50 and 1.0 gives 0, which is opaque.
                if (opacity <= 0.0001) opacity = 0.35;
                int transparency = (int)(100 * (1.0 - Math.Clamp(opacity, 0.0, 1.0)));
                transparency = Math.Clamp(transparency, 0, 100);

                FillPatternElement solid = RevitExtensions.GetFillPattern(RvtDocument, "<Solid fill>");
                if (solid != null)
                {
                    ogs.SetSurfaceForegroundPatternId(solid.Id);
                    // Each channel runs from 0 to 1 and is scaled to a byte and clamped: 0.8 gives
                    // 204, and 1.2 gives 255. The color is only set when the solid fill pattern
                    // exists, but the transparency is applied either way.
                    ogs.SetSurfaceForegroundPatternColor(new Color(
                        (byte)Math.Clamp((int)(style.Color[0] * 255), 0, 255),
                        (byte)Math.Clamp((int)(style.Color[1] * 255), 0, 255),
                        (byte)Math.Clamp((int)(style.Color[2] * 255), 0, 255)));
                }

                ogs.SetSurfaceTransparency(transparency);

                // Projection and cut lines both get weight 6 and the given color, or black when no
                // color is passed.
                if (thickOutline)
                {
                    Color outlineColor = outline ?? new Color(0, 0, 0);
                    ogs.SetProjectionLineColor(outlineColor);
                    ogs.SetCutLineColor(outlineColor);
                    ogs.SetProjectionLineWeight(6);
                    ogs.SetCutLineWeight(6);
                }

                view.SetElementOverrides(elemId, ogs);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "ApplyFillOverrideInView failed");
            }
        }

        /// <summary>
        /// Creates a filled region in the plan from the outline curves, in the order they come, and
        /// applies the style as a view override. It returns null when no type is available, when
        /// there are fewer than three curves, or when Revit rejects the loop. CurveLoop.Append
        /// throws on curves that do not join end to start, and that is caught here.
        /// </summary>
        private Element CreatePlanFilledRegion(ViewPlan planView, CurveArray roomBoundaryCurves, StyleValue style)
        {
            try
            {
                ElementId typeId = GetAnyFilledRegionTypeId();
                if (typeId == ElementId.InvalidElementId) return null;

                var loop = new CurveLoop();
                foreach (Curve c in roomBoundaryCurves) loop.Append(c);
                if (loop.NumberOfCurves() < 3) return null;

                FilledRegion region = FilledRegion.Create(RvtDocument, typeId, planView.Id, new List<CurveLoop> { loop });
                if (region == null) return null;

                // thickOutline is false, so only the fill color and transparency are overridden
                // and the region's edge lines keep their default look.
                ApplyFillOverrideInView(planView, region.Id, style, thickOutline: false);
                return region;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "CreatePlanFilledRegion failed");
                return null;
            }
        }


        /// <summary>
        /// Sets the room color scheme found by RevitExtensions.GetColorScheme under the name "By
        /// Room Name". If there is none, the view is left unchanged. As in ApplyRoomColorScheme,
        /// the legend switch parameter is then set to 0 when writable.
        /// </summary>
        private void AddColorSchemeToPlan(ViewPlan planView)
        {
            try
            {
                Category roomCat = Category.GetCategory(RvtDocument, BuiltInCategory.OST_Rooms);
                if (roomCat == null) return;

                ColorFillScheme scheme = RevitExtensions.GetColorScheme(RvtDocument, roomCat, "By Room Name");
                if (scheme == null) return;

                planView.SetColorFillSchemeId(roomCat.Id, scheme.Id);

                Parameter p = planView.get_Parameter(BuiltInParameter.PLAN_APPLICABLE_COLOR_SCHEME_LEGEND_SWITCH);
                if (p != null && !p.IsReadOnly) p.Set(0);

                Logger.Info($"[ColorScheme] Applied '{scheme.Name}' to plan '{planView.Name}'");
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "AddColorSchemeToPlan failed");
            }
        }

        /// <summary>
        /// Erzeugt generische (nicht-spatial) Elemente per CubsToRevitFamilyGenerator.
        /// </summary>
        public List<Element> CreateElementsByFamily(CubsObject cubsObject)
        {
            // An object without a parent storey gives null, not an empty list, so callers must
            // check for null.
            bool storeyFound = CubsModel.TryFindParentStorey(cubsObject.Id, out var storeyId, out var relation);
            
            if (!storeyFound || !storeyId.HasValue)
                return null;

            // Placement (Cutplane) aus Relation lesen – Standard: WorldXY
            Plane3d converterHostPlacement = Plane3d.WorldXY;
            // The placement plane comes from the relation's "placement" facet value. When the
            // relation or facet is missing, the world XY plane is kept.
            if (relation?.DynamicFacets != null && relation.DynamicFacets["placement"]?["value"] != null)
            {
                converterHostPlacement = relation.DynamicFacets["placement"]["value"].ToObject<Plane3d>();
            }

            // World-Transform des Objekts auflösen
            CubsTransform worldTransform = FindWorldTransform(cubsObject.Id);

            // The material key is Type alone, or Type and the unitName facet joined by a hyphen
            // when that facet exists.
            string materialKey = cubsObject.DynamicFacets.ContainsKey("unitName")
                ? $"{cubsObject.Type}-{cubsObject.DynamicFacets["unitName"]}"
                : cubsObject.Type;

            Material material = GetMaterial(RvtDocument, materialKey);

            return CubsToRevitFamilyGenerator.CreateElements(
                cubsObject,
                worldTransform,
                converterHostPlacement,
                storeyId.Value,
                material);
        }

        /// <summary>
        /// Erzeugt ein Rooms/Spaces-Element samt Plan-Darstellung, Tag und DirectShape-Volumen.
        /// </summary>
        public Element CreateRevitSpatialElement(CubsObject cubsObject, Category category)
        {
            // A storey only counts when LevelMap holds a Level for it, so objects without a mapped
            // level give null before anything is created.
            if (category == null) return null;
            if (!TryFindParentStorey(cubsObject.Id, out Guid? storeyId) || !storeyId.HasValue || !LevelMap.ContainsKey(storeyId.Value))
                return null;

            Level level = LevelMap[storeyId.Value];

            // ViewPlan sicher auflösen/erzeugen
            ViewPlan planView = null;
            // The plan view is looked up in this order: PlanMap, then an existing floor plan of
            // the level, then a new floor plan named after the level.
            if (PlanMap.ContainsKey(storeyId.Value)) planView = PlanMap[storeyId.Value];
            planView ??= RevitExtensions.GetFloorPlanByLevel(RvtDocument, level);
            if (planView == null)
            {
                ViewFamilyType viewTypeFloorplan = RevitExtensions.GetViewFamilyType(RvtDocument, ViewFamily.FloorPlan);
                planView = ViewPlan.Create(RvtDocument, viewTypeFloorplan.Id, level.Id);
                planView.Name = level.Name;
            }
            AddColorSchemeToPlan(planView);

            // The sketch plane lies on the level and carries the boundary lines drawn below.
            SketchPlane sketchPlane = SketchPlane.Create(RvtDocument, level.Id);

            SpatialGeoData geoData = CreateRevitSpatialGeometry(cubsObject);
            if (geoData == null) return null;

            CurveArray outline = geoData.Outline;
            UV centerPoint = geoData.Center;
            StyleValue style = TryGetSpatialStyle(cubsObject);

            // Rooms/Spaces-Plan: Grenzlinien per SketchPlane einfügen (API)
            try { RvtDocument.Create.NewRoomBoundaryLines(sketchPlane, outline, planView); }
            catch (Exception ex) { Logger.Warn(ex, $"[Spatial] Boundary lines failed for {cubsObject.Name ?? cubsObject.Id.ToString()}"); }

            // The boundary lines are drawn before the room or space is placed, so the new element
            // at the center point finds them as its bounds. A category other than Rooms or MEP
            // Spaces gives null, but the lines drawn above are kept.
            if (category.BuiltInCategory == BuiltInCategory.OST_Rooms)
            {
                // The room is placed at the vertex average of the outline. Revit then sizes it
                // from the surrounding boundaries.
                Autodesk.Revit.DB.Architecture.Room room = RvtDocument.Create.NewRoom(level, centerPoint);
                if (room == null) return null;

                room.Name = cubsObject.Name ?? cubsObject.Type ?? "Room";

                // Room height from CUBS geometry (Extrusion depth)
                try
                {
                    // The height is the extrusion depth, already in internal units, set as the limit
                    // offset above the room's own level. It is set only when the parameter is
                    // writable.
                    Parameter roomHeightParam = room.get_Parameter(BuiltInParameter.ROOM_UPPER_OFFSET);
                    // The height is only written when the parameter exists and is writable.
                    // Exceptions are ignored, so the room keeps its default height.
                    if (roomHeightParam != null && !roomHeightParam.IsReadOnly)
                        roomHeightParam.Set(geoData.Height);
                }
                catch { }

                // Plan-Shading (WYSIWYG) NUR im Plan. 3D ist KEIN Trigger für Filled Regions!
                CreatePlanFilledRegion(planView, outline, style);

                CreatePlanOverlayDirectShape(planView, outline, style);

                CreateSpatialTagOrFallbackText(planView, room, centerPoint, room.Name);

                // Room-Volumen in 3D via DirectShape
                CreateSpatialVolumeDirectShape(cubsObject, geoData, null);

                Logger.Info($"[Spatial] ✅ Room created: {room.Name} | level={level.Name} | plan={planView.Name}");
                return room;
            }
            else if (category.BuiltInCategory == BuiltInCategory.OST_MEPSpaces)
            {
                // Spaces follow the room steps without a height, without the overlay DirectShape
                // and with the space tag path in CreateSpatialTagOrFallbackText.
                Space space = RvtDocument.Create.NewSpace(level, centerPoint);
                if (space == null) return null;

                space.Name = cubsObject.Name ?? cubsObject.Type ?? "Space";

                CreatePlanFilledRegion(planView, outline, style);

                CreateSpatialTagOrFallbackText(planView, space, centerPoint, space.Name);

                CreateSpatialVolumeDirectShape(cubsObject, geoData, null);

                return space;
            }

            return null;
        }

        /// <summary>
        /// Vertikale Beziehung aus CUBS-Dictionary "isDecomposedBy" auflösen und nur auf Storeys zurückgreifen,
        /// für die wir eine Level-Instanz besitzen.
        /// </summary>
        public bool TryFindParentStorey(Guid cubsObjectId, out Guid? storeyId)
        {
            // Walks up "isDecomposedBy" parents until one of them has a Level in LevelMap. For
            // example, for a room inside an apartment inside a storey, the apartment is not in
            // LevelMap, so the search repeats from the apartment and returns the storey. It
            // returns false when the chain ends without a mapped parent.
            storeyId = null;

            if (CubsModel.TryFindParentId(cubsObjectId, "isDecomposedBy", out var parentId, out var relation))
            {
                if (parentId.HasValue && LevelMap.ContainsKey(parentId.Value))
                {
                    storeyId = parentId;
                    return true;
                }

                if (parentId.HasValue)
                    return TryFindParentStorey(parentId.Value, out storeyId);
            }

            return false;
        }

        /// <summary>
        /// Lies die Geometrie des Spatial-CUBS-Objekts und erzeugt CurveArray + Mittelpunkt.
        /// </summary>
        public SpatialGeoData CreateRevitSpatialGeometry(CubsObject cubsObject)
        {
            // Builds the outline, center and height for a spatial object. It returns null unless
            // the primary geometry is an Extrusion2d with non-zero depth and the cleaned outer
            // loop still gives at least three segments.
            UGeometry primaryGeom = cubsObject.Geometry.Primary;

            if (primaryGeom.Type != GeometryType.Extrusion2d)
                return null;

            if (!(primaryGeom.Value is Extrusion2d extrusion) || extrusion.Depth == 0)
                return null;

            CubsTransform matrix;
            // Storeys, buildings and apartment configurations get their transform through
            // FindWorldTransformForElement, and all other types get theirs by id through
            // FindWorldTransform.
            if (string.Equals(cubsObject.Type, "storey", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(cubsObject.Type, "building", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(cubsObject.Type, "apartmentConfiguration", StringComparison.OrdinalIgnoreCase))
            {
                matrix = FindWorldTransformForElement(cubsObject);
            }
            else
            {
                matrix = FindWorldTransform(cubsObject.Id);
            }

            CubsTransform transformCopy = new CubsTransform(
                matrix.Position,
                matrix.Rotation,
                matrix.Scale
            );

            // Only the outer loop of the profile is used, so any inner loops give no outline.
            // Every point is set to Z 0 before the transform.
            List<System.Numerics.Vector3> loop = extrusion.Profile.OuterLoop.Select(p => new System.Numerics.Vector3(p.X, p.Y, 0f)).ToList();

            // The cleanup runs in order: repeated neighbours are removed first, so collinear tests
            // do not see zero-length steps, and the loop is closed last.
            loop = RemoveDuplicateNeighbors(loop, Constants.TOLERANCE);
            loop = RemoveCollinearPoints(loop, Constants.TOLERANCE);
            loop = EnsureClosed(loop, Constants.TOLERANCE);

            if (loop == null || loop.Count < 3) return null;

            System.Numerics.Vector3 first = loop[0];
            System.Numerics.Vector3 last = loop[loop.Count - 1];
            // The exact check adds a final point equal to the first whenever the closing point
            // differs at all. This makes sure the segment loop below also builds the last edge
            // back to the start.
            if (!first.Equals(last)) loop.Add(first);

            List<XYZ> outlinePoints = loop.Select(p =>
            {
                System.Numerics.Vector3 world = transformCopy.TransformPoint(p);
                return CubsGeometryToRevit.ToRevit(world, primaryGeom.Unit);
            }).ToList();

            // The center is taken from the transformed points, so it is in Revit internal units on
            // the XY plane. The closing point repeats the first and is left out.
            UV centerPoint = new UV(outlinePoints.Skip(1).Average(p => p.X), outlinePoints.Skip(1).Average(p => p.Y));

            var outline = new CurveArray();
            // Each pair of neighbouring points gives one bound line. Pairs that become almost
            // equal after transform and unit conversion are skipped, because Line.CreateBound
            // rejects segments that are too short.
            for (var index = 0; index < loop.Count - 1; index++)
            {
                System.Numerics.Vector3 a = loop[index];
                System.Numerics.Vector3 b = loop[index + 1];

                System.Numerics.Vector3 worldA = transformCopy.TransformPoint(a);
                System.Numerics.Vector3 worldB = transformCopy.TransformPoint(b);

                XYZ RvtStart = CubsGeometryToRevit.ToRevit(worldA, primaryGeom.Unit);
                XYZ RvtEnd = CubsGeometryToRevit.ToRevit(worldB, primaryGeom.Unit);

                if (RvtStart.IsAlmostEqualTo(RvtEnd, Constants.TOLERANCE)) continue;
                outline.Append(Autodesk.Revit.DB.Line.CreateBound(RvtStart, RvtEnd));
            }
            if (outline.Size < 3) return null;

            // The height uses the absolute depth, so a depth of -3 gives the same height as 3. It
            // is converted from the geometry's unit to Revit internal units.
            double heightInternal = Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(
                Math.Abs(extrusion.Depth),
                CubsGeometryToRevit.ToRevitUnit(primaryGeom.Unit)
            );

            SpatialGeoData geo;
            try
            {
                // If the two-argument constructor throws, the overload that takes the precomputed
                // center is used instead.
                geo = new SpatialGeoData(outline, heightInternal);
            }
            catch
            {
                geo = new SpatialGeoData(outline, centerPoint, heightInternal);
            }

            return geo;
        }
    }
}
