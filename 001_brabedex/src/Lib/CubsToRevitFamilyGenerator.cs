using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using brabedex.Models.CubsModel.CubsObject;
using brabedex.Models.CubsModel.CubsObject.Geometry.Primitives;
using Transform = brabedex.Models.CubsModel.CubsObject.Geometry.Primitives.Transform;

namespace brabedex.Lib
{
    /// <summary>
    /// Makes native family elements (columns, beams, walls, slabs, MEP curves) on the storey's
    /// level. Until its behaviour is written (issue 6) it makes none: CreateElements returns null,
    /// and RevitFactory falls back to a DirectShape as it does for any element not made here.
    /// </summary>
    public class CubsToRevitFamilyGenerator
    {
        private readonly Document _doc;
        private readonly Dictionary<Guid, Level> _levelMap;

        /// <param name="levelMap">Storey id to its level; filled later, while storeys are read.</param>
        public CubsToRevitFamilyGenerator(Document doc, Dictionary<Guid, Level> levelMap)
        {
            _doc = doc;
            _levelMap = levelMap;
        }

        /// <summary>
        /// Returns the native elements made for the object, or null when none is made.
        /// </summary>
        public List<Element> CreateElements(CubsObject cubsObject, Transform worldTransform, Plane3d hostPlacement, Guid storeyId, Material material)
        {
            return null;
        }
    }
}
