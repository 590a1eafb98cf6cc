/*
 * Gathers product identifiers as compile-time string constants, covering precast concrete, piles
 * and pile caps, steel and composite beams, and steel columns.
 */
namespace brabedex
{
    public static class Products
    {
        /// <summary>
        /// Because these are const, their values are copied into each calling assembly at build
        /// time, so changing one requires rebuilding the callers.
        /// </summary>
        public const string PRECAST_RC_COLUMN = "precastRCColumn";
        public const string PRECAST_RC_BEAM = "precastRCBeam";
        public const string PRECAST_RC_WALL = "precastRCWall";
        public const string BORED_PILE = "boredPile";
        public const string RC_PILECAP = "rcPilecap";
        public const string STEEL_UB_BEAM = "steelUBBeam";
        public const string STEEL_WB_BEAM = "steelWBBeam";
        public const string STEEL_HE_BEAM = "steelHEBeam";
        public const string STEEL_HL_BEAM = "steelHLBeam";
        public const string STEEL_IPE_BEAM = "steelIPEBeam";
        public const string COMPOSITE_UB_BEAM = "compositeUBBeam";
        public const string STEEL_UC_COLUMN = "steelUCColumn";
        public const string STEEL_HD_COLUMN = "steelHDColumn";
        public const string STEEL_WC_COLUMN = "steelWCColumn";
        public const string STEEL_HP_COLUMN = "steelHPColumn";
    }
}
