/*
 * Maps product-type strings to family file names. Several steel beam types share one file, as do
 * several steel column types, so the map cannot be reversed. The keys use the default
 * case-sensitive comparer, and the dictionary is public, static and mutable.
 */
using System.Collections.Generic;

namespace brabedex
{
    public static class ProductToRevitFamilyMap
    {
        public static Dictionary<string, string> ProductRevitMap = new Dictionary<string, string>
        {
            {"precastRCColumn", "PodiumRCColumn.rfa"},
            {"precastRCBeam", "PodiumRCBeam.rfa"},
            {"boredPile", "PodiumBoredPile.rfa" },
            {"rcPilecap", "PodiumRCPileCap.rfa" },
            {"steelUBBeam", "Podium_SteelBeam.rfa" },
            {"steelWBBeam", "Podium_SteelBeam.rfa" },
            {"steelHEBeam", "Podium_SteelBeam.rfa" },
            {"steelHLBeam", "Podium_SteelBeam.rfa" },
            {"steelIPEBeam", "Podium_SteelBeam.rfa" },
            {"steelUCColumn", "Podium_SteelColumn.rfa" },
            {"steelHDColumn", "Podium_SteelColumn.rfa" },
            {"steelWCColumn", "Podium_SteelColumn.rfa" },
            {"steelHPColumn", "Podium_SteelColumn.rfa" }

        };
    }
}
