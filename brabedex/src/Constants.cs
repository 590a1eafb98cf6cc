/*
 * Holds shared string keys, text values and one numeric tolerance as public constants. These
 * include relationship names, product-type facet values, dot-separated facet paths, Revit category
 * names and the full texts of Revit error messages. Every member is a compile-time constant except
 * REVIT_VERSION, which is a settable static property.
 */
namespace brabedex
{
    public static class Constants
    {
        /// <summary>
        /// This is the only mutable member. Each of the three commands shown sets it from the
        /// running application's version number at the start of Execute. LoadByModelIdCommand sets
        /// it only after a model ID has been entered.
        /// </summary>
        public static string REVIT_VERSION { get; set; }

        //relationship terms
        public const string IS_DECOMPOSED_BY = "isDecomposedBy";
        public const string CONTAINS = "contains";
        public const string PROJECT = "project";
        public const string CRITERIA = "criteria";
        public const string IS_INFORMED_BY = "isInformedBy";
        public const string GENERATES = "generates";
        public const string IS_DESIGNED_BY = "isDesignedBy";
        public const string STOREY = "storey";

        //prototype property
        public const string PROTOTYPE_OBJECT_REFID = "prototypeObjectRefId";

        //revit category
        public const string SPACE_CATEGORY = "Spaces";
        public const string ROOM_CATEGORY = "Rooms";

        //room naming scheme
        public const string ROOM_NAME_SCHEME = "By Room Name";

        //revit exceptions
        public const string PARAM_READONLY_EXCEPTION = "The parameter is read-only.";
        public const string NAME_UNIQUE_EXCEPTION = "Name must be unique.";
        public const string WALL_CURVE_EXCEPTION = "The curve argument is not valid for wall creation.";

        //tolerance
        public const double TOLERANCE = 1E-10;

        #region Prototype facets
        // Prototype facet: MaterialFacet.Product.ProductType
        public const string CUBSOBJECT = "cubsObject";
        public const string RVT_ELEMENT_ID = "rvtElementId";
        public const string COLUMN = "column";
        public const string BEAM = "beam";
        public const string JOIST = "joist";
        public const string PILE = "pile";
        public const string PILECAP = "pileCap";
        public const string WALL = "wall";
        public const string SLAB = "slab";
        public const string SYSTEM = "system";
        public const string DISTRIBUTION_ELEMENT = "distributionElement";
        public const string ZONE = "zone";
        public const string DRIVEWAY = "driveway";
        public const string GENERIC_POLYGON = "genericPolygon";
        public const string PATHWAY_CRITERIA = "pathwayCriteria";
        public const string PARKING_LOT = "parkingLot";
        public const string GENERIC_SURFACE = "genericSurface";
        public const string BUILD_ZONE = "buildZone";
        public const string NO_BUILD_ZONE = "noBuildZone";
        public const string LANDSCAPING_AREA = "landscapingArea";

        /// <summary>
        /// This is a dot-separated path that nests productType under material.value inside
        /// dynamicFacets. Going by the region heading, the product-type strings above are the
        /// values expected at that path.
        /// </summary>
        public const string PRODUCT_TYPE_FACET_PATH = "dynamicFacets.material.value.productType";
        #endregion

        /// <summary>
        /// The MEP paths come in pairs: a primary path and an ALT path that nests the same key one
        /// level deeper, under properties. The system key also has a third, plumbing-specific
        /// spelling.
        /// </summary>
        public const string MEP_PRODUCT_TYPE_FACET_PATH = "dynamicFacets.productType";
        public const string MEP_PRODUCT_TYPE_FACET_PATH_ALT = "dynamicFacets.properties.productType";
        public const string MEP_SYSTEM_FACET_PATH = "dynamicFacets.system";
        public const string MEP_SYSTEM_FACET_PATH_ALT = "dynamicFacets.properties.system";
        public const string MEP_SYSTEM_FACET_PATH_ALT_PLUMBING = "dynamicFacets.plumbingSystem";


    }
}
