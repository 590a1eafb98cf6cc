/*
 * Holds a building-model payload (elements plus the relationships that link them) and answers
 * graph questions over it. TryFindParentId is the basic step: a relationship's SourceId is the
 * parent and its TargetId the child. The placement methods climb that parent chain, turn each
 * link's "placement.value" facet into a Transform and multiply them root-first. SortModelByParent
 * rewrites Elements and Relationships in place into breadth-first order from a chosen root, so
 * lookups and placement walks that run afterwards see only what that walk reached.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using CubsObject = brabedex.Models.CubsModel.CubsObject;
using brabedex.Models.CubsModel.CubsObject.Geometry;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using brabedex.Models.CubsModel.CubsObject.Geometry.Primitives;
using NLog;
using System.Numerics;


namespace brabedex.Dtos
{
    public class CubsModel
    {
        [JsonProperty("schemaVersion")]
        public string SchemaVersion { get; set; }

        [JsonProperty("modelId")]
        public Guid ModelId { get; set; }

        [JsonProperty("relationships")]
        public List<Relationship> Relationships { get; set; }

        [JsonProperty("siteModelId")]
        public Guid SiteModelId { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("errors")]
        public List<object> Errors { get; set; }

        [JsonProperty("elements")]
        public List<CubsObject.CubsObject> Elements { get; set; }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the first element, in list order, whose Type is "building"; the out value is
        /// null when none matches.
        /// </summary>
        public bool IsBuildingModel(out CubsObject.CubsObject buildingObject)
        {
            buildingObject = Elements.Find(cubsObj => cubsObj.Type.Equals("building"));

            return buildingObject != null;
        }

        /// <summary>
        /// When several relationships of the given type point at targetId, the first in list order
        /// wins. On success parentId is that relationship's SourceId; on failure both outs are
        /// null.
        /// </summary>
        public bool TryFindParentId(Guid targetId, string relationshipType, [NotNullWhen(true)] out Guid? parentId, [NotNullWhen(true)] out Relationship relationship)
        {
            relationship = Relationships.FirstOrDefault(rs =>
                rs.Type.Equals(relationshipType) &&
                rs.TargetId.Equals(targetId));
            if (relationship is null)
            {
                parentId = null;

                return false;
            }

            parentId = relationship.SourceId;

            return true;
        }

        /// <summary>
        /// Climbs "isDecomposedBy" links one parent at a time until it reaches an element of type
        /// "storey". The returned relationship is the link from the storey down to its direct child
        /// on the path, which is targetId itself only when the storey is the immediate parent.
        /// </summary>
        public bool TryFindParentStorey(Guid targetId, [NotNullWhen(true)] out Guid? parentStoreyId, [NotNullWhen(true)] out Relationship relationship)
        {
            CubsObject.CubsObject parentObject;
            while (TryFindParentId(targetId, "isDecomposedBy", out Guid? parentId, out Relationship decomposition))
            {
                parentObject = Elements.FirstOrDefault(e => e.Id == parentId);
                // The parent id is not among Elements, so the climb cannot look at its type and
                // stops with a false result.
                if (parentObject is null)
                    break;
                if (parentObject.Type == "storey")
                {
                    parentStoreyId = parentObject.Id;
                    relationship = decomposition;

                    return true;
                }
                targetId = parentObject.Id;
            }

            parentStoreyId = null;
            relationship = null;

            return false;
        }

        /// <summary>
        /// The loop ends at the first element that is not the target of any "isDecomposedBy" link.
        /// With no parents the result is the identity, so its Position is the identity's position.
        /// </summary>
        public Vector3 FindGlobalPlacement(Guid elementId)
        {
            // Each ancestor's placement is put in front of the result, so for
            // element→storey→building it is building * storey * element, the order
            // FindRelativeTransform builds.
            Transform result = Transform.Identity;
            while (TryFindParentId(elementId, "isDecomposedBy", out _, out Relationship rel))
            {
                if (rel is null)
                    break;

                JObject facets = rel.DynamicFacets;
                // A link without placement.value facets counts as the world XY plane.
                Plane3d plane = facets?["placement"]?["value"]?.ToObject<Plane3d>() ?? Plane3d.WorldXY;

                Transform localTransform = Transform.FromPlane3D(plane);

                result = localTransform * result;

                elementId = rel.SourceId;
            }

            // Only the translation part of the combined transform is returned. It is the same
            // product FindRelativeTransform returns for the same element.
            return result.Position;
        }

        /// <summary>
        /// Gathers one Transform per "isDecomposedBy" link while climbing. For element E under
        /// storey S under building B the list is [T(S→E), T(B→S)]; after the reversal the product
        /// is T(B→S) * T(S→E).
        /// </summary>
        public Transform FindRelativeTransform(Guid elementId)
        {
            var transformsGoingUp = new List<Transform>();

            while (TryFindParentId(elementId, "isDecomposedBy", out _, out Relationship rel))
            {
                if (rel is null)
                    break;

                JObject facets = rel.DynamicFacets;
                // A link without placement.value facets counts as the world XY plane.
                Plane3d plane = facets?["placement"]?["value"]?.ToObject<Plane3d>() ?? Plane3d.WorldXY;

                Transform localTransform = Transform.FromPlane3D(plane);
                transformsGoingUp.Add(localTransform);

                elementId = rel.SourceId;
            }

            Transform result = Transform.Identity;
            // The list was filled from the element upward, and matrix products do not commute, so
            // the reversal puts the root's transform first.
            transformsGoingUp.Reverse();

            foreach (var transform in transformsGoingUp)
                result *= transform;

            return result;
        }

        /// <summary>
        /// Finds the transform for an element at Site-context: error-proof even if "placement" facets are missing.
        /// </summary>
        /// <param name="elementId"></param>
        /// <returns>Transform of element relative to CUBS Site</returns>
        public Transform FindRelativeTransformForSite(Guid elementId)
        {
            // Each id may be visited only once, so a loop such as A→B→A ends when A comes round
            // again; the transforms already gathered for A and B are still combined.
            var visited = new HashSet<Guid>();                   // guard against cycles / malformed graphs

            var transformsGoingUp = new List<Transform>();

            while (true)
            {
                if (!visited.Add(elementId))
                    break;

                // Find ALL parent-like relationships for the current element
                var suitableRelationships = Relationships
                    .Where(r => r.TargetId == elementId && (r.Type == "contains" || r.Type == "isDecomposedBy"))
                    .ToList();

                if (suitableRelationships.Count == 0)
                    break; // reached the root

                // Prefer a relationship whose facets actually contain a placement Plane3d
                var selectedRelationship =
                    suitableRelationships.FirstOrDefault(r => r.Type == "isDecomposedBy" && HasPlacement(r.DynamicFacets))
                    ?? suitableRelationships.FirstOrDefault(r => r.Type == "contains" && HasPlacement(r.DynamicFacets))
                    // If none have placement, prefer isDecomposedBy, then contains (agnostic to facets)
                    ?? suitableRelationships.FirstOrDefault(r => r.Type == "isDecomposedBy")
                    ?? suitableRelationships.FirstOrDefault(r => r.Type == "contains")
                    // Fallback: whatever is first
                    ?? suitableRelationships[0];

                // Build transform using whatever placement we have (fallback to identity)
                var plane = Plane3d.WorldXY;
                // HasPlacement only checks that a value exists; if that value still fails to parse
                // as a Plane3d, this link falls back to the world XY plane.
                if (TryGetPlacementPlane(selectedRelationship.DynamicFacets, out var p))
                    plane = p;

                var localTransform = Transform.FromPlane3D(plane);
                transformsGoingUp.Add(localTransform);

                // Move up the chain
                elementId = selectedRelationship.SourceId;
            }

            // Combine from the root down to the target
            var result = Transform.Identity;
            // Same root-first ordering as in FindRelativeTransform; an element with no qualifying
            // parent gets the identity.
            transformsGoingUp.Reverse();
            foreach (var t in transformsGoingUp)
                result *= t;

            return result;
        }

        // ---- helpers ----

        private static bool HasPlacement(JObject facets)
        {
            if (facets is null) return false;
            if (!facets.TryGetValue("placement", out var pToken) || pToken is null) return false;

            var valToken = pToken["value"];
            return valToken is not null && valToken.Type != JTokenType.Null;
        }


        private static bool TryGetPlacementPlane(JObject facets, out Plane3d plane)
        {
            // The out value is set before any early return, so callers get WorldXY whenever the
            // result is false.
            plane = Plane3d.WorldXY;

            if (facets is null) return false;
            if (!facets.TryGetValue("placement", out var pToken) || pToken is null) return false;

            var valToken = pToken["value"];
            if (valToken is null || valToken.Type == JTokenType.Null) return false;

            // Some payloads might accidentally give a Point3 here; defend by try/catch
            try
            {
                var maybePlane = valToken.ToObject<Plane3d>();
                if (maybePlane is null) return false;
                plane = maybePlane;
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Linear search; returns null when no element has this id.
        /// </summary>
        public CubsObject.CubsObject GetCubsObjectById(Guid id)
        {
            return Elements.FirstOrDefault(x => x.Id == id);
        }

        public List<Relationship> GetRelationshipsByTypes(List<string> relationshipTypes)
        {
            // Keeps the relationships' list order. An empty type list gives an empty result.
            return Relationships.Where(rel => relationshipTypes.Contains(rel.Type)).ToList();
        }

        public List<CubsObject.CubsObject> GetCubsObjectsByType(string type)
        {
            return Elements.Where(cubsObj => cubsObj.Type == type).ToList();
        }

        /// <summary>
        /// Returns the links where sourceId is the parent, that is, the element's direct children
        /// through any of the given types.
        /// </summary>
        public List<Relationship> GetRelationshipsBySourceIdAndTypes(Guid sourceId, List<string> relationshipTypes)
        {
            return Relationships.Where(rel => rel.SourceId == sourceId && relationshipTypes.Contains(rel.Type)).ToList();
        }

        /// <summary>
        /// An element counts as unparented when it is not the target of any "isDecomposedBy",
        /// "contains", "isInformedBy" or "isDesignedBy" link. "generates" is not in this list. Each
        /// element is checked against every such relationship.
        /// </summary>
        private List<CubsObject.CubsObject> GetUnparentedElements()
        {
            // Return holons that are not part of any hierarchy, including their decomposition, containment, generation, and/or informs hierarchies

            var result = new List<CubsObject.CubsObject>();
            var hierarchicalRelationships = GetRelationshipsByTypes(new List<string> { "isDecomposedBy", "contains", "isInformedBy", "isDesignedBy" });
            foreach (var element in Elements)
            {
                bool isUnparented = true;
                foreach (var relationship in hierarchicalRelationships)
                {
                    if (relationship.TargetId == element.Id)
                    {
                        isUnparented = false;
                        break;
                    }
                }
                if (isUnparented == true)
                {
                    result.Add(element);
                }
            }

            return result;

        }


        /// <summary>
        /// Breadth-first walk from a root: the first "project" element if any, else the first
        /// "buildingSpaceCriteria" element, else every unparented element. Example: with project P
        /// containing building B, and B decomposed into storey S, the result is elements [P, B, S]
        /// and relationships [P→B, B→S]. Elements and relationships the walk never reaches, and
        /// links of other types, are dropped from the model.
        /// </summary>
        public void SortModelByParent()
        {
            var orderedElements = new List<CubsObject.CubsObject>();
            // A List used as a FIFO queue: items are appended at the end and taken from index 0.
            var queue = new List<CubsObject.CubsObject>();
            var orderedRelationships = new List<Relationship>();

            var projectList = GetCubsObjectsByType("project");
            if (projectList.Count > 0)
            {
                // we have a project
                var projectObject = projectList[0];
                queue.Add(projectObject);
                orderedElements.Add(projectObject);
            }
            else
            {
                var buildingSpaceCriteriaList = GetCubsObjectsByType("buildingSpaceCriteria");
                if (buildingSpaceCriteriaList.Count > 0)
                {
                    // we have a building space criteria for a CUBS Canvas non site model - this should be the root of the Site model
                    var siteObject = buildingSpaceCriteriaList[0];
                    queue.Add(siteObject);
                    orderedElements.Add(siteObject);
                }
                else
                {
                    var unparentedElements = GetUnparentedElements();
                    orderedElements = unparentedElements;
                    queue = new List<CubsObject.CubsObject>(unparentedElements);

                }
            }

            // Records relationship ids already emitted. Each link is handled once, so cycles end,
            // and a child with two parents is queued twice but its links are emitted only once.
            var addedRelsDict = new Dictionary<Guid, int>();
            while (queue.Count > 0)
            {
                var parentElement = queue[0];
                queue.RemoveAt(0);
                var childRelationshipList = GetRelationshipsBySourceIdAndTypes(parentElement.Id, new List<string> { "isDecomposedBy", "contains", "generates", "isInformedBy", "isDesignedBy" });
                foreach (var childRelationship in childRelationshipList)
                {
                    if (!addedRelsDict.ContainsKey(childRelationship.Id))
                    {
                        addedRelsDict.Add(childRelationship.Id, 1);
                    }
                    else
                    {
                        continue;
                    }
                    orderedRelationships.Add(childRelationship);
                    var childElement = GetCubsObjectById(childRelationship.TargetId);
                    if (childElement != null)
                    {
                        queue.Add(childElement);
                        // A child reached through several links is queued each time but is listed
                        // only once. This check is a linear scan over the output so far.
                        if (!orderedElements.Any(e => e.Id.Equals(childElement.Id)))
                            orderedElements.Add(childElement);
                    }
                    // childElement may be null for a hierarchy that terminates in a different model
                }
            }
            // Both lists are replaced wholesale, so any later call works on the filtered,
            // reordered model.
            this.Elements = orderedElements;
            this.Relationships = orderedRelationships;
        }
    }
}
