/*
 * Resolves steel section designations to fixed profile records, and classifies product-type
 * strings as supported beam or column products. A lookup runs from TryGetProfile through
 * BuildLookupCandidates. That method normalizes the designation with
 * SteelSectionDesignationResolver and, when GetProductPrefix maps the product type to a family
 * prefix, adds a prefixed variant. Each candidate is then tried against the table in order, and
 * the first hit wins. All state is three static collections, built once at type initialization,
 * and every comparison against them ignores case. The beam and column sets answer only membership
 * questions and play no part in profile lookup.
 */
using System;
using System.Collections.Generic;

namespace brabedex.Services.Mapper.Steel;

/// <summary>
/// All members are static, so nothing needs setting up before a call. The three tables are built by
/// field initializers when the type is first used. An exception thrown while building them, such as
/// from a null key, would surface as a TypeInitializationException on that first use. Several
/// entries under different keys carry identical numbers, for example HL1100X607 and UB1100X400X607,
/// or HD400X1299 and UC356X406X1299. Each is constructed with its own new, so editing one entry
/// leaves its twin unchanged.
/// </summary>
public static class SteelSectionCatalog
{
    /// <summary>
    /// Product-type names that IsSteelBeamProduct accepts as beams. Because of the
    /// OrdinalIgnoreCase comparer, "steelUBBeam" and "STEELUBBEAM" are both members. The field is
    /// readonly, but the set is not, so code elsewhere could add or remove names and
    /// IsSteelBeamProduct would see the change at once. GetProductPrefix keeps its own fixed
    /// switch, so a newly added name would get no prefix there. Every name listed here has a switch
    /// arm; compositeUBBeam and steelUBBeam both map to UB.
    /// </summary>
    public static readonly HashSet<string> SupportedBeamProducts = new(StringComparer.OrdinalIgnoreCase)
    {
        "steelUBBeam",
        "steelWBBeam",
        "steelHEBeam",
        "steelHLBeam",
        "steelIPEBeam",
        "compositeUBBeam",
    };

    /// <summary>
    /// Column product names for IsSteelColumnProduct, compared without regard to case. No name
    /// appears in both this set and the beam set, so a product type is at most one of beam or
    /// column. A name in neither set counts as neither. Each of the four names maps to its own
    /// prefix in GetProductPrefix. Of those prefixes, only UC, HD and HP begin any key in Profiles.
    /// WC occurs in keys only after the leading digits, as in "500WC440".
    /// </summary>
    public static readonly HashSet<string> SupportedColumnProducts = new(StringComparer.OrdinalIgnoreCase)
    {
        "steelUCColumn",
        "steelHDColumn",
        "steelWCColumn",
        "steelHPColumn",
    };

    /// <summary>
    /// Maps a compact designation key to its profile; TryGetProfile is the only reader. Keys come
    /// in two styles. Digit-first keys such as "610UB125", "1200WB455", "310UC158" and "500WC440"
    /// pass the key itself as the label. Family-first keys under the HE, HL, IPE, UB, HD, HP and UC
    /// comments are the spaced label with spaces removed and "x" written "X", so "HE 1000 x 584" is
    /// keyed "HE1000X584". Some HD keys keep a comma, as in "HD320X97,6". Matching ignores case but
    /// is otherwise exact. The initializer uses indexer assignment, so a repeated key silently
    /// replaces the earlier entry instead of throwing.
    /// </summary>
    private static readonly Dictionary<string, SteelSectionProfile> Profiles = new(StringComparer.OrdinalIgnoreCase)
    {
        ["610UB125"] = new SteelSectionProfile("610UB125", 612, 229, 19.6, 11.9),
        ["610UB113"] = new SteelSectionProfile("610UB113", 607, 228, 17.3, 11.2),
        ["610UB101"] = new SteelSectionProfile("610UB101", 602, 228, 14.8, 10.6),
        ["530UB92.4"] = new SteelSectionProfile("530UB92.4", 533, 209, 15.6, 10.2),
        ["530UB82"] = new SteelSectionProfile("530UB82", 528, 209, 13.2, 9.6),
        ["460UB82.1"] = new SteelSectionProfile("460UB82.1", 460, 191, 16.0, 9.9),
        ["460UB74.6"] = new SteelSectionProfile("460UB74.6", 457, 190, 14.5, 9.1),
        ["460UB67.1"] = new SteelSectionProfile("460UB67.1", 454, 190, 12.7, 8.5),
        ["410UB59.7"] = new SteelSectionProfile("410UB59.7", 406, 178, 12.8, 7.8),
        ["410UB53.7"] = new SteelSectionProfile("410UB53.7", 403, 178, 10.9, 7.6),
        ["360UB56.7"] = new SteelSectionProfile("360UB56.7", 359, 172, 13.0, 8.0),
        ["360UB50.7"] = new SteelSectionProfile("360UB50.7", 356, 171, 11.5, 7.3),
        ["360UB44.7"] = new SteelSectionProfile("360UB44.7", 352, 171, 9.7, 6.9),
        ["310UB46.2"] = new SteelSectionProfile("310UB46.2", 307, 166, 11.8, 6.7),
        ["310UB40.4"] = new SteelSectionProfile("310UB40.4", 304, 165, 10.2, 6.1),
        ["310UB32"] = new SteelSectionProfile("310UB32", 298, 149, 8.0, 5.5),
        ["250UB37.3"] = new SteelSectionProfile("250UB37.3", 256, 146, 10.9, 6.4),
        ["250UB31.4"] = new SteelSectionProfile("250UB31.4", 252, 146, 8.6, 6.1),
        ["250UB25.7"] = new SteelSectionProfile("250UB25.7", 248, 124, 8.0, 5.0),
        ["200UB29.8"] = new SteelSectionProfile("200UB29.8", 207, 134, 9.6, 6.3),
        ["200UB25.4"] = new SteelSectionProfile("200UB25.4", 203, 133, 7.8, 5.8),
        ["200UB22.3"] = new SteelSectionProfile("200UB22.3", 202, 133, 7.0, 5.0),
        ["200UB18.2"] = new SteelSectionProfile("200UB18.2", 198, 99, 7.0, 4.5),
        ["180UB22.2"] = new SteelSectionProfile("180UB22.2", 179, 90, 10.0, 6.0),
        ["180UB18.1"] = new SteelSectionProfile("180UB18.1", 175, 90, 8.0, 5.0),
        ["180UB16.1"] = new SteelSectionProfile("180UB16.1", 173, 90, 7.0, 4.5),
        ["150UB18"] = new SteelSectionProfile("150UB18", 155, 75, 9.5, 6.0),
        ["150UB14"] = new SteelSectionProfile("150UB14", 150, 75, 7.0, 5.0),

        ["1200WB455"] = new SteelSectionProfile("1200WB455", 1200, 500, 40.0, 16.0),
        ["1200WB423"] = new SteelSectionProfile("1200WB423", 1192, 500, 36.0, 16.0),
        ["1200WB392"] = new SteelSectionProfile("1200WB392", 1184, 500, 32.0, 16.0),
        ["1200WB342"] = new SteelSectionProfile("1200WB342", 1184, 400, 32.0, 16.0),
        ["1200WB317"] = new SteelSectionProfile("1200WB317", 1176, 400, 28.0, 16.0),
        ["1200WB278"] = new SteelSectionProfile("1200WB278", 1170, 350, 25.0, 16.0),
        ["1200WB249"] = new SteelSectionProfile("1200WB249", 1170, 275, 25.0, 16.0),
        ["1000WB322"] = new SteelSectionProfile("1000WB322", 1024, 400, 32.0, 16.0),
        ["1000WB296"] = new SteelSectionProfile("1000WB296", 1016, 400, 28.0, 16.0),
        ["1000WB258"] = new SteelSectionProfile("1000WB258", 1010, 350, 25.0, 16.0),
        ["1000WB215"] = new SteelSectionProfile("1000WB215", 1000, 300, 20.0, 16.0),
        ["900WB282"] = new SteelSectionProfile("900WB282", 924, 400, 32.0, 12.0),
        ["900WB257"] = new SteelSectionProfile("900WB257", 916, 400, 28.0, 12.0),
        ["900WB218"] = new SteelSectionProfile("900WB218", 910, 350, 25.0, 12.0),
        ["900WB175"] = new SteelSectionProfile("900WB175", 900, 300, 20.0, 12.0),
        ["800WB192"] = new SteelSectionProfile("800WB192", 816, 300, 28.0, 10.0),
        ["800WB168"] = new SteelSectionProfile("800WB168", 810, 275, 25.0, 10.0),
        ["800WB146"] = new SteelSectionProfile("800WB146", 800, 275, 20.0, 10.0),
        ["800WB122"] = new SteelSectionProfile("800WB122", 792, 250, 16.0, 10.0),
        ["700WB173"] = new SteelSectionProfile("700WB173", 716, 275, 28.0, 10.0),
        ["700WB150"] = new SteelSectionProfile("700WB150", 710, 250, 25.0, 10.0),
        ["700WB130"] = new SteelSectionProfile("700WB130", 700, 250, 20.0, 10.0),
        ["700WB115"] = new SteelSectionProfile("700WB115", 692, 250, 16.0, 10.0),

        ["310UC158"] = new SteelSectionProfile("310UC158", 327, 311, 25.0, 15.7),
        ["310UC137"] = new SteelSectionProfile("310UC137", 321, 309, 21.7, 13.8),
        ["310UC118"] = new SteelSectionProfile("310UC118", 315, 307, 18.7, 11.9),
        ["310UC96.8"] = new SteelSectionProfile("310UC96.8", 308, 305, 15.4, 9.9),
        ["250UC89.5"] = new SteelSectionProfile("250UC89.5", 260, 256, 17.3, 10.5),
        ["250UC72.9"] = new SteelSectionProfile("250UC72.9", 254, 254, 14.2, 8.6),
        ["200UC59.5"] = new SteelSectionProfile("200UC59.5", 210, 205, 14.2, 9.3),
        ["200UC52.2"] = new SteelSectionProfile("200UC52.2", 206, 204, 12.5, 8.0),
        ["200UC46.2"] = new SteelSectionProfile("200UC46.2", 203, 203, 11.0, 7.3),
        ["150UC37.2"] = new SteelSectionProfile("150UC37.2", 162, 154, 11.5, 8.1),
        ["150UC30"] = new SteelSectionProfile("150UC30", 158, 153, 9.4, 6.6),
        ["150UC23.4"] = new SteelSectionProfile("150UC23.4", 152, 152, 6.8, 6.1),
        ["100UC14.8"] = new SteelSectionProfile("100UC14.8", 97, 99, 7.0, 5.0),
        ["500WC440"] = new SteelSectionProfile("500WC440", 480, 500, 40.0, 40.0),
        ["500WC414"] = new SteelSectionProfile("500WC414", 480, 500, 40.0, 32.0),
        ["500WC383"] = new SteelSectionProfile("500WC383", 472, 500, 36.0, 32.0),
        ["500WC340"] = new SteelSectionProfile("500WC340", 514, 500, 32.0, 25.0),
        ["500WC290"] = new SteelSectionProfile("500WC290", 506, 500, 28.0, 20.0),
        ["500WC267"] = new SteelSectionProfile("500WC267", 500, 500, 25.0, 20.0),
        ["500WC228"] = new SteelSectionProfile("500WC228", 490, 500, 20.0, 20.0),
        ["400WC361"] = new SteelSectionProfile("400WC361", 430, 400, 40.0, 40.0),
        ["400WC328"] = new SteelSectionProfile("400WC328", 430, 400, 40.0, 28.0),
        ["400WC303"] = new SteelSectionProfile("400WC303", 422, 400, 36.0, 28.0),
        ["400WC270"] = new SteelSectionProfile("400WC270", 414, 400, 32.0, 25.0),
        ["400WC212"] = new SteelSectionProfile("400WC212", 400, 400, 25.0, 20.0),
        ["400WC181"] = new SteelSectionProfile("400WC181", 390, 400, 20.0, 20.0),
        ["400WC144"] = new SteelSectionProfile("400WC144", 382, 400, 16.0, 16.0),
        ["350WC280"] = new SteelSectionProfile("350WC280", 355, 350, 40.0, 28.0),
        ["350WC258"] = new SteelSectionProfile("350WC258", 347, 350, 36.0, 28.0),
        ["350WC230"] = new SteelSectionProfile("350WC230", 339, 350, 32.0, 25.0),
        ["350WC197"] = new SteelSectionProfile("350WC197", 331, 350, 28.0, 20.0),

        // HE
        ["HE1000X584"] = new SteelSectionProfile("HE 1000 x 584", 1056, 314, 64.0, 36.0),
        ["HE1000X494"] = new SteelSectionProfile("HE 1000 x 494", 1036, 309, 54.0, 31.0),
        ["HE1000X438"] = new SteelSectionProfile("HE 1000 x 438", 1026, 305, 49.0, 26.9),
        ["HE1000X415"] = new SteelSectionProfile("HE 1000 x 415", 1020, 304, 46.0, 26.0),
        ["HE1000X393"] = new SteelSectionProfile("HE 1000 x 393", 1016, 303, 43.9, 24.4),
        ["HE1000M"] = new SteelSectionProfile("HE 1000 M", 1008, 302, 40.0, 21.0),
        ["HE1000B"] = new SteelSectionProfile("HE 1000 B", 1000, 300, 36.0, 19.0),
        ["HE1000A"] = new SteelSectionProfile("HE 1000 A", 990, 300, 31.0, 16.5),
        ["HE1000X249"] = new SteelSectionProfile("HE 1000 x 249", 980, 300, 26.0, 16.5),
        ["HE1000AA"] = new SteelSectionProfile("HE 1000 AA", 970, 300, 21.0, 16.0),
        ["HE900X466"] = new SteelSectionProfile("HE 900 x 466", 938, 312, 54.0, 30.0),
        ["HE900X391"] = new SteelSectionProfile("HE 900 x 391", 922, 307, 46.0, 25.0),
        ["HE900M"] = new SteelSectionProfile("HE 900 M", 910, 302, 40.0, 21.0),
        ["HE900B"] = new SteelSectionProfile("HE 900 B", 900, 300, 35.0, 18.5),
        ["HE900A"] = new SteelSectionProfile("HE 900 A", 890, 300, 30.0, 16.0),
        ["HE900AA"] = new SteelSectionProfile("HE 900 AA", 870, 300, 20.0, 15.0),
        ["HE800X444"] = new SteelSectionProfile("HE 800 x 444", 842, 313, 54.0, 30.0),
        ["HE800X373"] = new SteelSectionProfile("HE 800 x 373", 826, 308, 46.0, 25.0),
        ["HE800M"] = new SteelSectionProfile("HE 800 M", 814, 303, 40.0, 21.0),
        ["HE800B"] = new SteelSectionProfile("HE 800 B", 800, 300, 33.0, 17.5),
        ["HE800A"] = new SteelSectionProfile("HE 800 A", 790, 300, 28.0, 15.0),
        ["HE800AA"] = new SteelSectionProfile("HE 800 AA", 770, 300, 18.0, 14.0),
        ["HE700X418"] = new SteelSectionProfile("HE 700 x 418", 744, 313, 54.0, 29.5),
        ["HE700X352"] = new SteelSectionProfile("HE 700 x 352", 728, 308, 46.0, 25.0),
        ["HE700M"] = new SteelSectionProfile("HE 700 M", 716, 304, 40.0, 21.0),
        ["HE700B"] = new SteelSectionProfile("HE 700 B", 700, 300, 32.0, 17.0),
        ["HE700A"] = new SteelSectionProfile("HE 700 A", 690, 300, 27.0, 14.5),
        ["HE700AA"] = new SteelSectionProfile("HE 700 AA", 670, 300, 17.0, 13.0),
        ["HE650X407"] = new SteelSectionProfile("HE 650 x 407", 696, 314, 54.0, 29.5),
        ["HE650X343"] = new SteelSectionProfile("HE 650 x 343", 680, 309, 46.0, 25.0),
        ["HE650M"] = new SteelSectionProfile("HE 650 M", 668, 305, 40.0, 21.0),
        ["HE650B"] = new SteelSectionProfile("HE 650 B", 650, 300, 31.0, 16.0),
        ["HE650A"] = new SteelSectionProfile("HE 650 A", 640, 300, 26.0, 13.5),
        ["HE650AA"] = new SteelSectionProfile("HE 650 AA", 620, 300, 16.0, 12.5),
        ["HE600X399"] = new SteelSectionProfile("HE 600 x 399", 648, 315, 54.0, 30.0),
        ["HE600X337"] = new SteelSectionProfile("HE 600 x 337", 632, 310, 46.0, 25.5),
        ["HE600M"] = new SteelSectionProfile("HE 600 M", 620, 305, 40.0, 21.0),
        ["HE600B"] = new SteelSectionProfile("HE 600 B", 600, 300, 30.0, 15.5),
        ["HE600A"] = new SteelSectionProfile("HE 600 A", 590, 300, 25.0, 13.0),
        ["HE600AA"] = new SteelSectionProfile("HE 600 AA", 571, 300, 15.5, 12.0),
        ["HE550M"] = new SteelSectionProfile("HE 550 M", 572, 306, 40.0, 21.0),
        ["HE550B"] = new SteelSectionProfile("HE 550 B", 550, 300, 29.0, 15.0),
        ["HE550A"] = new SteelSectionProfile("HE 550 A", 540, 300, 24.0, 12.5),
        ["HE550AA"] = new SteelSectionProfile("HE 550 AA", 522, 300, 15.0, 11.5),
        ["HE500M"] = new SteelSectionProfile("HE 500 M", 524, 306, 40.0, 21.0),
        ["HE500B"] = new SteelSectionProfile("HE 500 B", 500, 300, 28.0, 14.5),
        ["HE500A"] = new SteelSectionProfile("HE 500 A", 490, 300, 23.0, 12.0),
        ["HE500AA"] = new SteelSectionProfile("HE 500 AA", 472, 300, 14.0, 10.5),
        ["HE450M"] = new SteelSectionProfile("HE 450 M", 478, 307, 40.0, 21.0),
        ["HE450B"] = new SteelSectionProfile("HE 450 B", 450, 300, 26.0, 14.0),
        ["HE450A"] = new SteelSectionProfile("HE 450 A", 440, 300, 21.0, 11.5),
        ["HE450AA"] = new SteelSectionProfile("HE 450 AA", 425, 300, 13.5, 10.0),
        ["HE400M"] = new SteelSectionProfile("HE 400 M", 432, 307, 40.0, 21.0),
        ["HE400B"] = new SteelSectionProfile("HE 400 B", 400, 300, 24.0, 13.5),
        ["HE400A"] = new SteelSectionProfile("HE 400 A", 390, 300, 19.0, 11.0),
        ["HE400AA"] = new SteelSectionProfile("HE 400 AA", 378, 300, 13.0, 9.5),
        ["HE360M"] = new SteelSectionProfile("HE 360 M", 395, 308, 40.0, 21.0),
        ["HE360B"] = new SteelSectionProfile("HE 360 B", 360, 300, 22.5, 12.5),
        ["HE360A"] = new SteelSectionProfile("HE 360 A", 350, 300, 17.5, 10.0),
        ["HE360AA"] = new SteelSectionProfile("HE 360 AA", 339, 300, 12.0, 9.0),
        ["HE340M"] = new SteelSectionProfile("HE 340 M", 377, 309, 40.0, 21.0),
        ["HE340B"] = new SteelSectionProfile("HE 340 B", 340, 300, 21.5, 12.0),
        ["HE340A"] = new SteelSectionProfile("HE 340 A", 330, 300, 16.5, 9.5),
        ["HE340AA"] = new SteelSectionProfile("HE 340 AA", 320, 300, 11.5, 8.5),
        ["HE320M"] = new SteelSectionProfile("HE 320 M", 359, 309, 40.0, 21.0),
        ["HE320C"] = new SteelSectionProfile("HE 320 C", 340, 305, 30.5, 16.0),
        ["HE320B"] = new SteelSectionProfile("HE 320 B", 320, 300, 20.5, 11.5),
        ["HE320A"] = new SteelSectionProfile("HE 320 A", 310, 300, 15.5, 9.0),
        ["HE320AA"] = new SteelSectionProfile("HE 320 AA", 301, 300, 11.0, 8.0),
        ["HE300M"] = new SteelSectionProfile("HE 300 M", 340, 310, 39.0, 21.0),
        ["HE300C"] = new SteelSectionProfile("HE 300 C", 320, 305, 29.0, 16.0),
        ["HE300B"] = new SteelSectionProfile("HE 300 B", 300, 300, 19.0, 11.0),
        ["HE300A"] = new SteelSectionProfile("HE 300 A", 290, 300, 14.0, 8.5),
        ["HE300AA"] = new SteelSectionProfile("HE 300 AA", 283, 300, 10.5, 7.5),
        ["HE280M"] = new SteelSectionProfile("HE 280 M", 310, 288, 33.0, 18.5),
        ["HE280C"] = new SteelSectionProfile("HE 280 C", 295, 284, 25.5, 14.5),
        ["HE280B"] = new SteelSectionProfile("HE 280 B", 280, 280, 18.0, 10.5),
        ["HE280A"] = new SteelSectionProfile("HE 280 A", 270, 280, 13.0, 8.0),
        ["HE280AA"] = new SteelSectionProfile("HE 280 AA", 264, 280, 10.0, 7.0),
        ["HE260M"] = new SteelSectionProfile("HE 260 M", 290, 268, 32.5, 18.0),
        ["HE260C"] = new SteelSectionProfile("HE 260 C", 275, 264, 25.0, 14.0),
        ["HE260B"] = new SteelSectionProfile("HE 260 B", 260, 260, 17.5, 10.0),
        ["HE260A"] = new SteelSectionProfile("HE 260 A", 250, 260, 12.5, 7.5),
        ["HE260AA"] = new SteelSectionProfile("HE 260 AA", 244, 260, 9.5, 6.5),
        ["HE240M"] = new SteelSectionProfile("HE 240 M", 270, 248, 32.0, 18.0),
        ["HE240C"] = new SteelSectionProfile("HE 240 C", 255, 244, 24.5, 14.0),
        ["HE240B"] = new SteelSectionProfile("HE 240 B", 240, 240, 17.0, 10.0),
        ["HE240A"] = new SteelSectionProfile("HE 240 A", 230, 240, 12.0, 7.5),
        ["HE240AA"] = new SteelSectionProfile("HE 240 AA", 224, 240, 9.0, 6.5),
        ["HE220M"] = new SteelSectionProfile("HE 220 M", 240, 226, 26.0, 15.5),
        ["HE220C"] = new SteelSectionProfile("HE 220 C", 230, 223, 21.0, 12.5),
        ["HE220B"] = new SteelSectionProfile("HE 220 B", 220, 220, 16.0, 9.5),
        ["HE220A"] = new SteelSectionProfile("HE 220 A", 210, 220, 11.0, 7.0),
        ["HE220AA"] = new SteelSectionProfile("HE 220 AA", 205, 220, 8.5, 6.0),
        ["HE200M"] = new SteelSectionProfile("HE 200 M", 220, 206, 25.0, 15.0),
        ["HE200C"] = new SteelSectionProfile("HE 200 C", 210, 203, 20.0, 12.0),
        ["HE200B"] = new SteelSectionProfile("HE 200 B", 200, 200, 15.0, 9.0),
        ["HE200A"] = new SteelSectionProfile("HE 200 A", 190, 200, 10.0, 6.5),
        ["HE200AA"] = new SteelSectionProfile("HE 200 AA", 186, 200, 8.0, 5.5),
        ["HE180M"] = new SteelSectionProfile("HE 180 M", 200, 186, 24.0, 14.5),
        ["HE180C"] = new SteelSectionProfile("HE 180 C", 190, 183, 19.0, 11.5),
        ["HE180B"] = new SteelSectionProfile("HE 180 B", 180, 180, 14.0, 8.5),
        ["HE180A"] = new SteelSectionProfile("HE 180 A", 171, 180, 9.5, 6.0),
        ["HE180AA"] = new SteelSectionProfile("HE 180 AA", 167, 180, 7.5, 5.0),
        ["HE160M"] = new SteelSectionProfile("HE 160 M", 180, 166, 23.0, 14.0),
        ["HE160C"] = new SteelSectionProfile("HE 160 C", 170, 163, 18.0, 11.0),
        ["HE160B"] = new SteelSectionProfile("HE 160 B", 160, 160, 13.0, 8.0),
        ["HE160A"] = new SteelSectionProfile("HE 160 A", 152, 160, 9.0, 6.0),
        ["HE160AA"] = new SteelSectionProfile("HE 160 AA", 148, 160, 7.0, 4.5),
        ["HE140M"] = new SteelSectionProfile("HE 140 M", 160, 146, 22.0, 13.0),
        ["HE140C"] = new SteelSectionProfile("HE 140 C", 150, 143, 17.0, 10.0),
        ["HE140B"] = new SteelSectionProfile("HE 140 B", 140, 140, 12.0, 7.0),
        ["HE140A"] = new SteelSectionProfile("HE 140 A", 133, 140, 8.5, 5.5),
        ["HE140AA"] = new SteelSectionProfile("HE 140 AA", 128, 140, 6.0, 4.3),
        ["HE120M"] = new SteelSectionProfile("HE 120 M", 140, 126, 21.0, 12.5),
        ["HE120C"] = new SteelSectionProfile("HE 120 C", 130, 123, 16.0, 9.5),
        ["HE120B"] = new SteelSectionProfile("HE 120 B", 120, 120, 11.0, 6.5),
        ["HE120A"] = new SteelSectionProfile("HE 120 A", 114, 120, 8.0, 5.0),
        ["HE120AA"] = new SteelSectionProfile("HE 120 AA", 109, 120, 5.5, 4.2),
        ["HE100M"] = new SteelSectionProfile("HE 100 M", 120, 106, 20.0, 12.0),
        ["HE100C"] = new SteelSectionProfile("HE 100 C", 110, 103, 15.0, 9.0),
        ["HE100B"] = new SteelSectionProfile("HE 100 B", 100, 100, 10.0, 6.0),
        ["HE100A"] = new SteelSectionProfile("HE 100 A", 96, 100, 8.0, 5.0),
        ["HE100AA"] = new SteelSectionProfile("HE 100 AA", 91, 100, 5.5, 4.2),

        // HL
        ["HL1100X607"] = new SteelSectionProfile("HL 1100 x 607", 1138, 410, 55.0, 31.0),
        ["HL1100X548"] = new SteelSectionProfile("HL 1100 x 548", 1128, 407, 50.0, 28.0),
        ["HL1100R"] = new SteelSectionProfile("HL 1100 R", 1118, 405, 45.0, 26.0),
        ["HL1100M"] = new SteelSectionProfile("HL 1100 M", 1108, 402, 40.0, 22.0),
        ["HL1100B"] = new SteelSectionProfile("HL 1100 B", 1100, 400, 36.0, 20.0),
        ["HL1100A"] = new SteelSectionProfile("HL 1100 A", 1090, 400, 31.0, 18.0),
        ["HL1000X976"] = new SteelSectionProfile("HL 1000 x 976", 1108, 428, 89.9, 50.0),
        ["HL1000X883"] = new SteelSectionProfile("HL 1000 x 883", 1092, 424, 82.0, 45.5),
        ["HL1000X748"] = new SteelSectionProfile("HL 1000 x 748", 1068, 417, 70.0, 39.0),
        ["HL1000X642"] = new SteelSectionProfile("HL 1000 x 642", 1048, 412, 60.0, 34.0),
        ["HL1000X591"] = new SteelSectionProfile("HL 1000 x 591", 1040, 409, 55.9, 31.0),
        ["HL1000X554"] = new SteelSectionProfile("HL 1000 x 554", 1032, 408, 52.0, 29.5),
        ["HL1000X539"] = new SteelSectionProfile("HL 1000 x 539", 1030, 407, 51.1, 28.4),
        ["HL1000X483"] = new SteelSectionProfile("HL 1000 x 483", 1020, 404, 46.0, 25.4),
        ["HL1000X443"] = new SteelSectionProfile("HL 1000 x 443", 1012, 402, 41.9, 23.6),
        ["HL1000M"] = new SteelSectionProfile("HL 1000 M", 1008, 402, 40.0, 21.1),
        ["HL1000B"] = new SteelSectionProfile("HL 1000 B", 1000, 400, 36.1, 19.0),
        ["HL1000A"] = new SteelSectionProfile("HL 1000 A", 990, 400, 31.0, 16.5),
        ["HL1000AA"] = new SteelSectionProfile("HL 1000 AA", 982, 400, 27.1, 16.5),
        ["HL920X1377"] = new SteelSectionProfile("HL 920 x 1377", 1093, 473, 115.1, 76.7),
        ["HL920X1269"] = new SteelSectionProfile("HL 920 x 1269", 1093, 461, 115.1, 64.0),
        ["HL920X1194"] = new SteelSectionProfile("HL 920 x 1194", 1081, 457, 109.0, 60.5),
        ["HL920X1077"] = new SteelSectionProfile("HL 920 x 1077", 1061, 451, 99.1, 55),
        ["HL920X970"] = new SteelSectionProfile("HL 920 x 970", 1043, 446, 89.9, 50),
        ["HL920X787"] = new SteelSectionProfile("HL 920 x 787", 1011, 437, 73.9, 40.9),
        ["HL920X725"] = new SteelSectionProfile("HL 920 x 725", 999, 434, 68.1, 38.1),
        ["HL920X656"] = new SteelSectionProfile("HL 920 x 656", 987, 431, 62.0, 34.5),
        ["HL920X588"] = new SteelSectionProfile("HL 920 x 588", 975, 427, 55.9, 31),
        ["HL920X537"] = new SteelSectionProfile("HL 920 x 537", 965, 425, 51.1, 28.4),
        ["HL920X491"] = new SteelSectionProfile("HL 920 x 491", 957, 422, 47.0, 25.9),
        ["HL920X449"] = new SteelSectionProfile("HL 920 x 449", 948, 423, 42.7, 24.0),
        ["HL920X420"] = new SteelSectionProfile("HL 920 x 420", 943, 422, 39.9, 22.5),
        ["HL920X390"] = new SteelSectionProfile("HL 920 x 390", 936, 420, 36.6, 21.3),
        ["HL920X368"] = new SteelSectionProfile("HL 920 x 368", 931, 419, 34.3, 20.3),
        ["HL920X344"] = new SteelSectionProfile("HL 920 x 344", 927, 418, 32.0, 19.3),

        // IPE
        ["IPE750X220"] = new SteelSectionProfile("IPE 750 x 220", 779, 266, 30.0, 16.50),
        ["IPE750X196"] = new SteelSectionProfile("IPE 750 x 196", 770, 268, 25.4, 15.60),
        ["IPE750X173"] = new SteelSectionProfile("IPE 750 x 173", 762, 267, 21.6, 14.40),
        ["IPE750X147"] = new SteelSectionProfile("IPE 750 x 147", 753, 265, 17, 13.20),
        ["IPE750X134"] = new SteelSectionProfile("IPE 750 x 134", 750, 264, 15.5, 12.00),
        ["IPEV600"] = new SteelSectionProfile("IPE V 600", 618, 228, 28, 18),
        ["IPEO600"] = new SteelSectionProfile("IPE O 600", 610, 224, 24, 15),
        ["IPE600"] = new SteelSectionProfile("IPE 600", 600, 220, 19, 12),
        ["IPEA600"] = new SteelSectionProfile("IPE A 600", 597, 220, 17.5, 9.8),
        ["IPEV550"] = new SteelSectionProfile("IPE V 550", 566, 216, 25.2, 17.1),
        ["IPEO550"] = new SteelSectionProfile("IPE O 550", 556, 212, 20.2, 12.7),
        ["IPE550"] = new SteelSectionProfile("IPE 550", 550, 210, 17.2, 11.1),
        ["IPEA550"] = new SteelSectionProfile("IPE A 550", 547, 210, 15.7, 9.0),
        ["IPEV500"] = new SteelSectionProfile("IPE V 500", 514, 204, 23, 14.2),
        ["IPEO500"] = new SteelSectionProfile("IPE O 500", 506, 202, 19, 12),
        ["IPE500"] = new SteelSectionProfile("IPE 500", 500, 200, 16, 10.2),
        ["IPEA500"] = new SteelSectionProfile("IPE A 500", 497, 200, 14.5, 8.4),
        ["IPEV450"] = new SteelSectionProfile("IPE V 450", 460, 194, 19.6, 12.4),
        ["IPEO450"] = new SteelSectionProfile("IPE O 450", 456, 192, 17.6, 11.0),
        ["IPE450"] = new SteelSectionProfile("IPE 450", 450, 190, 14.6, 9.4),
        ["IPEA450"] = new SteelSectionProfile("IPE A 450", 447, 190, 13.1, 7.6),
        ["IPEV400"] = new SteelSectionProfile("IPE V 400", 408, 182, 17.5, 10.6),
        ["IPEO400"] = new SteelSectionProfile("IPE O 400", 404, 182, 15.5, 9.7),
        ["IPE400"] = new SteelSectionProfile("IPE 400", 400, 180, 13.5, 8.6),
        ["IPEA400"] = new SteelSectionProfile("IPE A 400", 397, 180, 12, 7),
        ["IPEO360"] = new SteelSectionProfile("IPE O 360", 364, 172, 14.7, 9.2),
        ["IPE360"] = new SteelSectionProfile("IPE 360", 360, 170, 12.7, 8.0),
        ["IPEA360"] = new SteelSectionProfile("IPE A 360", 357.6, 170, 11.5, 6.6),
        ["IPEO330"] = new SteelSectionProfile("IPE O 330", 334, 162, 13.5, 8.5),
        ["IPE330"] = new SteelSectionProfile("IPE 330", 330, 160, 11.5, 7.5),
        ["IPEA330"] = new SteelSectionProfile("IPE A 330", 327, 160, 10, 6.5),
        ["IPEO300"] = new SteelSectionProfile("IPE O 300", 304, 152, 12.7, 8),
        ["IPE300"] = new SteelSectionProfile("IPE 300", 300, 150, 10.7, 7.1),
        ["IPEA300"] = new SteelSectionProfile("IPE A 300", 297, 150, 9.2, 6.1),
        ["IPEO270"] = new SteelSectionProfile("IPE O 270", 274, 136, 12.2, 7.5),
        ["IPE270"] = new SteelSectionProfile("IPE 270", 270, 135, 10.2, 6.6),
        ["IPEA270"] = new SteelSectionProfile("IPE A 270", 267, 135, 8.7, 5.5),
        ["IPEO240"] = new SteelSectionProfile("IPE O 240", 242, 122, 10.8, 7),
        ["IPE240"] = new SteelSectionProfile("IPE 240", 240, 120, 9.8, 6.2),
        ["IPEA240"] = new SteelSectionProfile("IPE A 240", 237, 120, 8.3, 5.2),
        ["IPEAA240"] = new SteelSectionProfile("IPE AA 240", 236.4, 120, 8.0, 4.8),
        ["IPEO220"] = new SteelSectionProfile("IPE O 220", 222, 112, 10.2, 6.6),
        ["IPE220"] = new SteelSectionProfile("IPE 220", 220, 110, 9.2, 5.9),
        ["IPEA220"] = new SteelSectionProfile("IPE A 220", 217, 110, 7.7, 5.0),
        ["IPEAA220"] = new SteelSectionProfile("IPE AA 220", 216.4, 110, 7.4, 4.7),
        ["IPEO200"] = new SteelSectionProfile("IPE O 200", 202, 102, 9.5, 6.2),
        ["IPE200"] = new SteelSectionProfile("IPE 200", 200, 100, 8.5, 5.6),
        ["IPEA200"] = new SteelSectionProfile("IPE A 200", 197, 100, 7.0, 4.5),
        ["IPEAA200"] = new SteelSectionProfile("IPE AA 200", 196.4, 100, 6.7, 4.50),
        ["IPEO180"] = new SteelSectionProfile("IPE O 180", 182, 92, 9.0, 6.0),
        ["IPE180"] = new SteelSectionProfile("IPE 180", 180, 91, 8.0, 5.3),
        ["IPEA180"] = new SteelSectionProfile("IPE A 180", 177, 91, 6.5, 4.3),
        ["IPEAA180"] = new SteelSectionProfile("IPE AA 180", 176.4, 91, 6.2, 4.3),
        ["IPE160"] = new SteelSectionProfile("IPE 160", 160, 82, 7.4, 5.0),
        ["IPEA160"] = new SteelSectionProfile("IPE A 160", 157, 82, 5.9, 4.0),
        ["IPEAA160"] = new SteelSectionProfile("IPE AA 160", 156.4, 82, 5.6, 4.0),
        ["IPE140"] = new SteelSectionProfile("IPE 140", 140, 73, 6.9, 4.7),
        ["IPEA140"] = new SteelSectionProfile("IPE A 140", 137.4, 73, 5.6, 3.8),
        ["IPEAA140"] = new SteelSectionProfile("IPE AA 140", 136.6, 73, 5.2, 3.8),
        ["IPE120"] = new SteelSectionProfile("IPE 120", 120, 64, 6.3, 4.4),
        ["IPEA120"] = new SteelSectionProfile("IPE A 120", 117.6, 64, 5.1, 3.8),
        ["IPEAA120"] = new SteelSectionProfile("IPE AA 120", 117, 64, 4.8, 3.8),
        ["IPE100"] = new SteelSectionProfile("IPE 100", 100, 55, 5.7, 4.1),
        ["IPEA100"] = new SteelSectionProfile("IPE A 100", 98, 55, 4.7, 3.6),
        ["IPEAA100"] = new SteelSectionProfile("IPE AA 100", 97.6, 55, 4.5, 3.6),
        ["IPE80"] = new SteelSectionProfile("IPE 80", 80, 46, 5.2, 3.8),
        ["IPEA80"] = new SteelSectionProfile("IPE A 80", 78, 46, 4.2, 3.3),
        ["IPEAA80"] = new SteelSectionProfile("IPE AA 80", 78, 46, 4.2, 3.2),

        // UB
        ["UB1100X400X607"] = new SteelSectionProfile("UB 1100 x 400 x 607", 1138, 410, 55, 31),
        ["UB1100X400X548"] = new SteelSectionProfile("UB 1100 x 400 x 548", 1128, 407, 50, 28),
        ["UB1100X400X499"] = new SteelSectionProfile("UB 1100 x 400 x 499", 1118, 405, 45, 26),
        ["UB1100X400X433"] = new SteelSectionProfile("UB 1100 x 400 x 433", 1108, 402, 40, 22),
        ["UB1100X400X390"] = new SteelSectionProfile("UB 1100 x 400 x 390", 1100, 400, 36, 20),
        ["UB1100X400X343"] = new SteelSectionProfile("UB 1100 x 400 x 343", 1090, 400, 31, 18),
        ["UB1016X305X584"] = new SteelSectionProfile("UB 1016 x 305 x 584", 1056, 314, 64, 36),
        ["UB1016X305X494"] = new SteelSectionProfile("UB 1016 x 305 x 494", 1036, 309, 54, 31),
        ["UB1016X305X438"] = new SteelSectionProfile("UB 1016 x 305 x 438", 1026, 305, 49, 26.9),
        ["UB1016X305X415"] = new SteelSectionProfile("UB 1016 x 305 x 415", 1020, 304, 46, 26),
        ["UB1016X305X393"] = new SteelSectionProfile("UB 1016 x 305 x 393", 1016, 303, 43.9, 24.4),
        ["UB1016X305X350"] = new SteelSectionProfile("UB 1016 x 305 x 350", 1008, 302, 40, 21.1),
        ["UB1016X305X314"] = new SteelSectionProfile("UB 1016 x 305 x 314", 1000, 300, 35.9, 19.1),
        ["UB1016X305X272"] = new SteelSectionProfile("UB 1016 x 305 x 272", 990, 300, 31, 16.5),
        ["UB1016X305X249"] = new SteelSectionProfile("UB 1016 x 305 x 249", 980, 300, 26, 16.5),
        ["UB1016X305X222"] = new SteelSectionProfile("UB 1016 x 305 x 222", 970, 300, 21.1, 16),
        ["UB1000X400X976"] = new SteelSectionProfile("UB 1000 x 400 x 976", 1108, 428, 89.9, 50.0),
        ["UB1000X400X883"] = new SteelSectionProfile("UB 1000 x 400 x 883", 1092, 424, 82.0, 45.5),
        ["UB1000X400X748"] = new SteelSectionProfile("UB 1000 x 400 x 748", 1068, 417, 70.0, 39.0),
        ["UB1000X400X642"] = new SteelSectionProfile("UB 1000 x 400 x 642", 1048, 412, 60.0, 34.0),
        ["UB1000X400X591"] = new SteelSectionProfile("UB 1000 x 400 x 591", 1040, 409, 55.9, 31.0),
        ["UB1000X400X554"] = new SteelSectionProfile("UB 1000 x 400 x 554", 1032, 408, 52.0, 29.5),
        ["UB1000X400X539"] = new SteelSectionProfile("UB 1000 x 400 x 539", 1030, 407, 51.1, 28.4),
        ["UB1000X400X483"] = new SteelSectionProfile("UB 1000 x 400 x 483", 1020, 404, 46.0, 25.4),
        ["UB1000X400X443"] = new SteelSectionProfile("UB 1000 x 400 x 443", 1012, 402, 41.9, 23.6),
        ["UB1000X400X412"] = new SteelSectionProfile("UB 1000 x 400 x 412", 1008, 402, 40.0, 21.1),
        ["UB1000X400X371"] = new SteelSectionProfile("UB 1000 x 400 x 371", 1000, 400, 36.1, 19.0),
        ["UB1000X400X321"] = new SteelSectionProfile("UB 1000 x 400 x 321", 990, 400, 31.0, 16.5),
        ["UB1000X400X296"] = new SteelSectionProfile("UB 1000 x 400 x 296", 982, 400, 27.1, 16.5),
        ["UB920X420X1377"] = new SteelSectionProfile("UB 920 x 420 x 1377", 1093, 473, 115.1, 76.7),
        ["UB920X420X1269"] = new SteelSectionProfile("UB 920 x 420 x 1269", 1093, 461, 115.1, 64.0),
        ["UB920X420X1194"] = new SteelSectionProfile("UB 920 x 420 x 1194", 1081, 457, 109.0, 60.5),
        ["UB920X420X1077"] = new SteelSectionProfile("UB 920 x 420 x 1077", 1061, 451, 99.1, 55),
        ["UB920X420X970"] = new SteelSectionProfile("UB 920 x 420 x 970", 1043, 446, 89.9, 50),
        ["UB920X420X787"] = new SteelSectionProfile("UB 920 x 420 x 787", 1011, 437, 73.9, 40.9),
        ["UB920X420X725"] = new SteelSectionProfile("UB 920 x 420 x 725", 999, 434, 68.1, 38.1),
        ["UB920X420X656"] = new SteelSectionProfile("UB 920 x 420 x 656", 987, 431, 62.0, 34.5),
        ["UB920X420X588"] = new SteelSectionProfile("UB 920 x 420 x 588", 975, 427, 55.9, 31),
        ["UB920X420X537"] = new SteelSectionProfile("UB 920 x 420 x 537", 965, 425, 51.1, 28.4),
        ["UB920X420X491"] = new SteelSectionProfile("UB 920 x 420 x 491", 957, 422, 47.0, 25.9),
        ["UB920X420X449"] = new SteelSectionProfile("UB 920 x 420 x 449", 948, 423, 42.7, 24.0),
        ["UB920X420X420"] = new SteelSectionProfile("UB 920 x 420 x 420", 943, 422, 39.9, 22.5),
        ["UB920X420X390"] = new SteelSectionProfile("UB 920 x 420 x 390", 936, 420, 36.6, 21.3),
        ["UB920X420X368"] = new SteelSectionProfile("UB 920 x 420 x 368", 931, 419, 34.3, 20.3),
        ["UB920X420X344"] = new SteelSectionProfile("UB 920 x 420 x 344", 927, 418, 32.0, 19.3),
        ["UB914X305X576"] = new SteelSectionProfile("UB 914 x 305 x 576", 993, 322, 65.0, 36.1),
        ["UB914X305X521"] = new SteelSectionProfile("UB 914 x 305 x 521", 981, 319, 58.9, 33.0),
        ["UB914X305X474"] = new SteelSectionProfile("UB 914 x 305 x 474", 971, 316, 54.1, 30.0),
        ["UB914X305X425"] = new SteelSectionProfile("UB 914 x 305 x 425", 961, 313, 49.0, 26.9),
        ["UB914X305X381"] = new SteelSectionProfile("UB 914 x 305 x 381", 951, 310, 43.9, 24.4),
        ["UB914X305X345"] = new SteelSectionProfile("UB 914 x 305 x 345", 943, 308, 39.9, 22.1),
        ["UB914X305X313"] = new SteelSectionProfile("UB 914 x 305 x 313", 932, 309, 34.5, 21.1),
        ["UB914X305X289"] = new SteelSectionProfile("UB 914 x 305 x 289", 926.6, 307.7, 32.0, 19.5),
        ["UB914X305X271"] = new SteelSectionProfile("UB 914 x 305 x 271", 923, 307, 30.0, 18.4),
        ["UB914X305X253"] = new SteelSectionProfile("UB 914 x 305 x 253", 918.4, 305.5, 27.9, 17.3),
        ["UB914X305X238"] = new SteelSectionProfile("UB 914 x 305 x 238", 915, 305, 25.9, 16.5),
        ["UB914X305X224"] = new SteelSectionProfile("UB 914 x 305 x 224", 910.4, 304.1, 23.9, 15.9),
        ["UB914X305X201"] = new SteelSectionProfile("UB 914 x 305 x 201", 903.0, 303.3, 20.2, 15.1),
        ["UB840X400X576"] = new SteelSectionProfile("UB 840 x 400 x 576", 913, 411, 57.9, 32.0),
        ["UB840X400X527"] = new SteelSectionProfile("UB 840 x 400 x 527", 903, 409, 53.1, 29.5),
        ["UB840X400X473"] = new SteelSectionProfile("UB 840 x 400 x 473", 893, 406, 48.0, 26.4),
        ["UB840X400X433"] = new SteelSectionProfile("UB 840 x 400 x 433", 885, 404, 43.9, 24.4),
        ["UB840X400X392"] = new SteelSectionProfile("UB 840 x 400 x 392", 877, 401, 39.9, 22.1),
        ["UB840X400X359"] = new SteelSectionProfile("UB 840 x 400 x 359", 868, 403, 35.6, 21.1),
        ["UB840X400X329"] = new SteelSectionProfile("UB 840 x 400 x 329", 862, 401, 32.4, 19.7),
        ["UB840X400X299"] = new SteelSectionProfile("UB 840 x 400 x 299", 856, 400, 29.2, 18.2),
        ["UB838X292X251"] = new SteelSectionProfile("UB 838 x 292 x 251", 859, 292, 31.0, 17.0),
        ["UB838X292X226"] = new SteelSectionProfile("UB 838 x 292 x 226", 850.9, 293.8, 26.8, 16.1),
        ["UB838X292X194"] = new SteelSectionProfile("UB 838 x 292 x 194", 840.7, 292.4, 21.7, 14.7),
        ["UB838X292X176"] = new SteelSectionProfile("UB 838 x 292 x 176", 834.9, 291.7, 18.8, 14),
        ["UB760X380X582"] = new SteelSectionProfile("UB 760 x 380 x 582", 843, 396, 62.0, 34.5),
        ["UB760X380X531"] = new SteelSectionProfile("UB 760 x 380 x 531", 833, 393, 56.9, 31.5),
        ["UB760X380X484"] = new SteelSectionProfile("UB 760 x 380 x 484", 823, 390, 52.1, 29.0),
        ["UB760X380X434"] = new SteelSectionProfile("UB 760 x 380 x 434", 813, 387, 47.0, 25.9),
        ["UB760X380X389"] = new SteelSectionProfile("UB 760 x 380 x 389", 803, 385, 41.9, 23.6),
        ["UB760X380X350"] = new SteelSectionProfile("UB 760 x 380 x 350", 795, 382, 38.1, 21.1),
        ["UB760X380X314"] = new SteelSectionProfile("UB 760 x 380 x 314", 786, 384, 33.4, 19.7),
        ["UB760X380X284"] = new SteelSectionProfile("UB 760 x 380 x 284", 780, 382, 30.1, 18.0),
        ["UB760X380X257"] = new SteelSectionProfile("UB 760 x 380 x 257", 772, 381, 27.1, 16.6),
        ["UB762X267X220"] = new SteelSectionProfile("UB 762 x 267 x 220", 779, 266, 30.0, 16.5),
        ["UB762X267X197"] = new SteelSectionProfile("UB 762 x 267 x 197", 769.8, 268.0, 25.4, 15.6),
        ["UB762X267X173"] = new SteelSectionProfile("UB 762 x 267 x 173", 762.2, 266.7, 21.6, 14.3),
        ["UB762X267X147"] = new SteelSectionProfile("UB 762 x 267 x 147", 754.0, 265.2, 17.5, 12.8),
        ["UB762X267X134"] = new SteelSectionProfile("UB 762 x 267 x 134", 750.0, 264.4, 15.5, 12.0),
        ["UB690X360X802"] = new SteelSectionProfile("UB 690 x 360 x 802", 826, 387, 89.9, 50.0),
        ["UB690X360X548"] = new SteelSectionProfile("UB 690 x 360 x 548", 772, 372, 63.0, 35.1),
        ["UB690X360X500"] = new SteelSectionProfile("UB 690 x 360 x 500", 762, 369, 57.9, 32.0),
        ["UB690X360X457"] = new SteelSectionProfile("UB 690 x 360 x 457", 752, 367, 53.1, 29.5),
        ["UB690X360X419"] = new SteelSectionProfile("UB 690 x 360 x 419", 744, 364, 49.0, 26.9),
        ["UB690X360X384"] = new SteelSectionProfile("UB 690 x 360 x 384", 736, 362, 45.0, 24.9),
        ["UB690X360X350"] = new SteelSectionProfile("UB 690 x 360 x 350", 728, 360, 40.9, 23.1),
        ["UB690X360X323"] = new SteelSectionProfile("UB 690 x 360 x 323", 722, 359, 38.1, 21.1),
        ["UB690X360X289"] = new SteelSectionProfile("UB 690 x 360 x 289", 714, 356, 34.0, 19.0),
        ["UB690X360X265"] = new SteelSectionProfile("UB 690 x 360 x 265", 706, 358, 30.2, 18.4),
        ["UB690X360X240"] = new SteelSectionProfile("UB 690 x 360 x 240", 701, 356, 27.4, 16.8),
        ["UB690X360X217"] = new SteelSectionProfile("UB 690 x 360 x 217", 695, 355, 24.8, 15.4),
        ["UB686X254X192"] = new SteelSectionProfile("UB 686 x 254 x 192", 702, 254, 27.9, 15.5),
        ["UB686X254X170"] = new SteelSectionProfile("UB 686 x 254 x 170", 692.9, 255.8, 23.7, 14.5),
        ["UB686X254X152"] = new SteelSectionProfile("UB 686 x 254 x 152", 687.5, 254.5, 21.0, 13.2),
        ["UB686X254X140"] = new SteelSectionProfile("UB 686 x 254 x 140", 683.5, 253.7, 19.0, 12.4),
        ["UB686X254X125"] = new SteelSectionProfile("UB 686 x 254 x 125", 677.9, 253.0, 16.2, 11.7),
        ["UB610X325X551"] = new SteelSectionProfile("UB 610 x 325 x 551", 711, 347, 69.1, 38.6),
        ["UB610X325X498"] = new SteelSectionProfile("UB 610 x 325 x 498", 699, 343, 63.0, 35.1),
        ["UB610X325X455"] = new SteelSectionProfile("UB 610 x 325 x 455", 689, 340, 57.9, 32.0),
        ["UB610X325X415"] = new SteelSectionProfile("UB 610 x 325 x 415", 679, 338, 53.1, 29.5),
        ["UB610X325X372"] = new SteelSectionProfile("UB 610 x 325 x 372", 669, 335, 48.0, 26.4),
        ["UB610X325X341"] = new SteelSectionProfile("UB 610 x 325 x 341", 661, 333, 43.9, 24.4),
        ["UB610X325X307"] = new SteelSectionProfile("UB 610 x 325 x 307", 653, 330, 39.9, 22.1),
        ["UB610X325X285"] = new SteelSectionProfile("UB 610 x 325 x 285", 647, 329, 37.1, 20.6),
        ["UB610X325X262"] = new SteelSectionProfile("UB 610 x 325 x 262", 641, 327, 34.0, 19.0),
        ["UB610X325X241"] = new SteelSectionProfile("UB 610 x 325 x 241", 635, 329, 31.0, 17.9),
        ["UB610X325X217"] = new SteelSectionProfile("UB 610 x 325 x 217", 628, 328, 27.7, 16.5),
        ["UB610X325X195"] = new SteelSectionProfile("UB 610 x 325 x 195", 622, 327, 24.4, 15.4),
        ["UB610X325X174"] = new SteelSectionProfile("UB 610 x 325 x 174", 616, 325, 21.6, 14.0),
        ["UB610X325X155"] = new SteelSectionProfile("UB 610 x 325 x 155", 611, 324, 19.0, 12.7),
        ["UB610X305X238"] = new SteelSectionProfile("UB 610 x 305 x 238", 635.8, 311.4, 31.4, 18.4),
        ["UB610X305X179"] = new SteelSectionProfile("UB 610 x 305 x 179", 620.2, 307.1, 23.6, 14.1),
        ["UB610X305X149"] = new SteelSectionProfile("UB 610 x 305 x 149", 612.4, 304.8, 19.7, 11.8),
        ["UB610X229X101"] = new SteelSectionProfile("UB 610 x 229 x 101", 602.6, 227.6, 14.8, 10.5),
        ["UB610X178X92"] = new SteelSectionProfile("UB 610 x 178 x 92", 603, 179, 15, 10.9),
        ["UB610X178X82"] = new SteelSectionProfile("UB 610 x 178 x 82", 599, 178, 12.8, 10),
        ["UB533X210X138"] = new SteelSectionProfile("UB 533 x 210 x 138", 549, 214, 23.6, 14.7),
        ["UB533X210X122"] = new SteelSectionProfile("UB 533 x 210 x 122", 544.5, 211.9, 21.3, 12.7),
        ["UB533X210X109"] = new SteelSectionProfile("UB 533 x 210 x 109", 539.5, 210.8, 18.8, 11.6),
        ["UB533X210X101"] = new SteelSectionProfile("UB 533 x 210 x 101", 536.7, 210, 17.4, 10.8),
        ["UB533X210X92"] = new SteelSectionProfile("UB 533 x 210 x 92", 533.1, 209.3, 15.6, 10.1),
        ["UB533X210X82"] = new SteelSectionProfile("UB 533 x 210 x 82", 528.3, 208.8, 13.2, 9.6),
        ["UB533X165X85"] = new SteelSectionProfile("UB 533 x 165 x 85", 535, 166, 16.5, 10.3),
        ["UB533X165X74"] = new SteelSectionProfile("UB 533 x 165 x 74", 529, 166, 13.6, 9.7),
        ["UB533X165X66"] = new SteelSectionProfile("UB 533 x 165 x 66", 525, 165, 11.4, 8.9),
        ["UB457X191X106"] = new SteelSectionProfile("UB 457 x 191 x 106", 469, 194, 20.6, 12.6),
        ["UB457X191X98"] = new SteelSectionProfile("UB 457 x 191 x 98", 467.2, 192.8, 19.6, 11.4),
        ["UB457X191X89"] = new SteelSectionProfile("UB 457 x 191 x 89", 463.4, 191.9, 17.7, 10.5),
        ["UB457X191X82"] = new SteelSectionProfile("UB 457 x 191 x 82", 460, 191.3, 16, 9.9),
        ["UB457X191X74"] = new SteelSectionProfile("UB 457 x 191 x 74", 457, 190.4, 14.5, 9),
        ["UB457X191X67"] = new SteelSectionProfile("UB 457 x 191 x 67", 453.4, 189.9, 12.7, 8.5),
        ["UB457X152X82"] = new SteelSectionProfile("UB 457 x 152 x 82", 465.8, 155.3, 18.9, 10.5),
        ["UB457X152X74"] = new SteelSectionProfile("UB 457 x 152 x 74", 462, 154.4, 17, 9.6),
        ["UB457X152X67"] = new SteelSectionProfile("UB 457 x 152 x 67", 458, 153.8, 15, 9),
        ["UB457X152X60"] = new SteelSectionProfile("UB 457 x 152 x 60", 454.6, 152.9, 13.3, 8.1),
        ["UB457X152X52"] = new SteelSectionProfile("UB 457 x 152 x 52", 449.8, 152.4, 10.9, 7.6),
        ["UB406X178X85"] = new SteelSectionProfile("UB 406 x 178 x 85", 417, 181, 18.2, 10.9),
        ["UB406X178X74"] = new SteelSectionProfile("UB 406 x 178 x 74", 412.8, 179.5, 16, 9.5),
        ["UB406X178X67"] = new SteelSectionProfile("UB 406 x 178 x 67", 409.4, 178.8, 14.3, 8.8),
        ["UB406X178X60"] = new SteelSectionProfile("UB 406 x 178 x 60", 406.4, 177.9, 12.8, 7.9),
        ["UB406X178X54"] = new SteelSectionProfile("UB 406 x 178 x 54", 402.6, 177.7, 10.9, 7.7),
        ["UB406X140X53"] = new SteelSectionProfile("UB 406 x 140 x 53", 406.6, 143.3, 12.9, 7.9),
        ["UB406X140X46"] = new SteelSectionProfile("UB 406 x 140 x 46", 403.2, 142.2, 11.2, 6.8),
        ["UB406X140X39"] = new SteelSectionProfile("UB 406 x 140 x 39", 398, 141.8, 8.6, 6.4),
        ["UB356X171X67"] = new SteelSectionProfile("UB 356 x 171 x 67", 363.4, 173.2, 15.7, 9.1),
        ["UB356X171X57"] = new SteelSectionProfile("UB 356 x 171 x 57", 358, 172.2, 13.0, 8.1),
        ["UB356X171X51"] = new SteelSectionProfile("UB 356 x 171 x 51", 355, 171.5, 11.5, 7.4),
        ["UB356X171X45"] = new SteelSectionProfile("UB 356 x 171 x 45", 351.4, 171.1, 9.7, 7),
        ["UB356X127X39"] = new SteelSectionProfile("UB 356 x 127 x 39", 353.4, 126, 10.7, 6.6),
        ["UB356X127X33"] = new SteelSectionProfile("UB 356 x 127 x 33", 349, 125.4, 8.5, 6),
        ["UB305X165X54"] = new SteelSectionProfile("UB 305 x 165 x 54", 310.4, 166.9, 13.7, 7.9),
        ["UB305X165X46"] = new SteelSectionProfile("UB 305 x 165 x 46", 306.6, 165.7, 11.8, 6.7),
        ["UB305X165X40"] = new SteelSectionProfile("UB 305 x 165 x 40", 303.4, 165, 10.2, 6),
        ["UB305X127X48"] = new SteelSectionProfile("UB 305 x 127 x 48", 311, 125.3, 14, 9),
        ["UB305X127X42"] = new SteelSectionProfile("UB 305 x 127 x 42", 307.2, 124.3, 12.1, 8),
        ["UB305X127X37"] = new SteelSectionProfile("UB 305 x 127 x 37", 304.4, 123.4, 10.7, 7.1),
        ["UB305X102X33"] = new SteelSectionProfile("UB 305 x 102 x 33", 312.7, 102.4, 10.8, 6.6),
        ["UB305X102X28"] = new SteelSectionProfile("UB 305 x 102 x 28", 308.7, 101.8, 8.8, 6),
        ["UB305X102X25"] = new SteelSectionProfile("UB 305 x 102 x 25", 305.1, 101.6, 7, 5.8),
        ["UB254X146X43"] = new SteelSectionProfile("UB 254 x 146 x 43", 259.6, 147.3, 12.7, 7.2),
        ["UB254X146X37"] = new SteelSectionProfile("UB 254 x 146 x 37", 256, 146.4, 10.9, 6.3),
        ["UB254X146X31"] = new SteelSectionProfile("UB 254 x 146 x 31", 251.4, 146.1, 8.6, 6),
        ["UB254X102X28"] = new SteelSectionProfile("UB 254 x 102 x 28", 260.4, 102.2, 10, 6.3),
        ["UB254X102X25"] = new SteelSectionProfile("UB 254 x 102 x 25", 257.2, 101.9, 8.4, 6),
        ["UB254X102X22"] = new SteelSectionProfile("UB 254 x 102 x 22", 254, 101.6, 6.8, 5.7),
        ["UB203X133X30"] = new SteelSectionProfile("UB 203 x 133 x 30", 206.8, 133.9, 9.6, 6.4),
        ["UB203X133X25"] = new SteelSectionProfile("UB 203 x 133 x 25", 203.2, 133.2, 7.8, 5.7),
        ["UB203X102X23"] = new SteelSectionProfile("UB 203 x 102 x 23", 203.2, 101.8, 9.3, 5.4),
        ["UB178X102X19"] = new SteelSectionProfile("UB 178 x 102 x 19", 177.8, 101.2, 7.9, 4.8),
        ["UB152X89X16"] = new SteelSectionProfile("UB 152 x 89 x 16", 152.4, 88.7, 7.7, 4.5),
        ["UB127X76X13"] = new SteelSectionProfile("UB 127 x 76 x 13", 127, 76, 7.6, 4.0),
        ["UB610X229X153"] = new SteelSectionProfile("UB 610 x 229 x 153", 623, 229, 24.9, 14),
        ["UB610X229X140"] = new SteelSectionProfile("UB 610 x 229 x 140", 617.2, 230.2, 22.1, 13.1),
        ["UB610X229X125"] = new SteelSectionProfile("UB 610 x 229 x 125", 612.2, 229, 19.6, 11.9),
        ["UB610X229X113"] = new SteelSectionProfile("UB 610 x 229 x 113", 607.6, 228.2, 17.3, 11.1),

        // HD
        ["HD400X1299"] = new SteelSectionProfile("HD 400 x 1299", 600, 476, 140, 100),
        ["HD400X1202"] = new SteelSectionProfile("HD 400 x 1202", 580, 471, 130, 95),
        ["HD400X1086"] = new SteelSectionProfile("HD 400 x 1086", 569, 454, 125, 78),
        ["HD400X990"] = new SteelSectionProfile("HD 400 x 990", 550, 448, 115, 71.9),
        ["HD400X900"] = new SteelSectionProfile("HD 400 x 900", 531, 442, 106, 65.9),
        ["HD400X818"] = new SteelSectionProfile("HD 400 x 818", 514, 437, 97, 60.5),
        ["HD400X744"] = new SteelSectionProfile("HD 400 x 744", 498, 432, 88.9, 55.6),
        ["HD400X677"] = new SteelSectionProfile("HD 400 x 677", 483, 428, 81.5, 51.2),
        ["HD400X634"] = new SteelSectionProfile("HD 400 x 634", 474, 424, 77.1, 47.6),
        ["HD400X592"] = new SteelSectionProfile("HD 400 x 592", 465, 421, 72.3, 45),
        ["HD400X551"] = new SteelSectionProfile("HD 400 x 551", 455, 418, 67.6, 42),
        ["HD400X509"] = new SteelSectionProfile("HD 400 x 509", 446, 416, 62.7, 39.1),
        ["HD400X463"] = new SteelSectionProfile("HD 400 x 463", 435, 412, 57.4, 35.8),
        ["HD400X421"] = new SteelSectionProfile("HD 400 x 421", 425, 409, 52.6, 32.8),
        ["HD400X382"] = new SteelSectionProfile("HD 400 x 382", 416, 406, 48, 29.8),
        ["HD400X347"] = new SteelSectionProfile("HD 400 x 347", 407, 404, 43.7, 27.2),
        ["HD400X314"] = new SteelSectionProfile("HD 400 x 314", 399, 401, 39.6, 24.9),
        ["HD400X287"] = new SteelSectionProfile("HD 400 x 287", 393, 399, 36.6, 22.6),
        ["HD400X262"] = new SteelSectionProfile("HD 400 x 262", 387, 398, 33.3, 21.1),
        ["HD400X237"] = new SteelSectionProfile("HD 400 x 237", 380, 395, 30.2, 18.9),
        ["HD400X216"] = new SteelSectionProfile("HD 400 x 216", 375, 394, 27.7, 17.3),
        ["HD400X187"] = new SteelSectionProfile("HD 400 x 187", 368, 391, 24, 15),
        ["HD360X196"] = new SteelSectionProfile("HD 360 x 196", 372, 374, 26.2, 16.4),
        ["HD360X179"] = new SteelSectionProfile("HD 360 x 179", 368, 373, 23.9, 15),
        ["HD360X162"] = new SteelSectionProfile("HD 360 x 162", 364, 371, 21.8, 13.3),
        ["HD360X147"] = new SteelSectionProfile("HD 360 x 147", 360, 370, 19.8, 12.3),
        ["HD360X134"] = new SteelSectionProfile("HD 360 x 134", 356, 369, 18, 11.2),
        ["HD320X300"] = new SteelSectionProfile("HD 320 x 300", 375, 313, 48, 27),
        ["HD320X245"] = new SteelSectionProfile("HD 320 x 245", 359, 309, 40, 21),
        ["HD320X198"] = new SteelSectionProfile("HD 320 x 198", 343, 306, 32, 18),
        ["HD320X158"] = new SteelSectionProfile("HD 320 x 158", 330, 303, 25.5, 14.5),
        ["HD320X127"] = new SteelSectionProfile("HD 320 x 127", 320, 300, 20.5, 11.5),
        ["HD320X97,6"] = new SteelSectionProfile("HD 320 x 97,6", 310, 300, 15.5, 9),
        ["HD320X74,2"] = new SteelSectionProfile("HD 320 x 74,2", 301, 300, 11, 8),
        ["HD260X299"] = new SteelSectionProfile("HD 260 x 299", 335, 278, 55, 31),
        ["HD260X225"] = new SteelSectionProfile("HD 260 x 225", 309, 271, 42, 24),
        ["HD260X172"] = new SteelSectionProfile("HD 260 x 172", 290, 268, 32.5, 18),
        ["HD260X142"] = new SteelSectionProfile("HD 260 x 142", 278, 265, 26.5, 15.5),
        ["HD260X114"] = new SteelSectionProfile("HD 260 x 114", 268, 262, 21.5, 12.5),
        ["HD260X93,0"] = new SteelSectionProfile("HD 260 x 93,0", 260, 260, 17.5, 10),
        ["HD260X68,2"] = new SteelSectionProfile("HD 260 x 68,2", 250, 260, 12.5, 7.5),
        ["HD260X54,1"] = new SteelSectionProfile("HD 260 x 54,1", 244, 260, 9.5, 6.5),

        // HP
        ["HP400X231"] = new SteelSectionProfile("HP 400 x 231", 372, 402, 26, 26),
        ["HP400X213"] = new SteelSectionProfile("HP 400 x 213", 368, 400, 24, 24),
        ["HP400X194"] = new SteelSectionProfile("HP 400 x 194", 364, 398, 22, 22),
        ["HP400X176"] = new SteelSectionProfile("HP 400 x 176", 360, 396, 20, 20),
        ["HP400X158"] = new SteelSectionProfile("HP 400 x 158", 356, 394, 18, 18),
        ["HP400X140"] = new SteelSectionProfile("HP 400 x 140", 352, 392, 16, 16),
        ["HP400X122"] = new SteelSectionProfile("HP 400 x 122", 348, 390, 14, 14),
        ["HP360X180"] = new SteelSectionProfile("HP 360 x 180", 362.9, 378.8, 21.1, 21.1),
        ["HP360X174"] = new SteelSectionProfile("HP 360 x 174", 361.4, 378.5, 20.4, 20.3),
        ["HP360X152"] = new SteelSectionProfile("HP 360 x 152", 356.4, 376, 17.9, 17.8),
        ["HP360X133"] = new SteelSectionProfile("HP 360 x 133", 352, 373.8, 15.7, 15.6),
        ["HP360X109"] = new SteelSectionProfile("HP 360 x 109", 346.4, 371, 12.9, 12.8),
        ["HP320X184"] = new SteelSectionProfile("HP 320 x 184", 329, 317, 25, 25),
        ["HP320X147"] = new SteelSectionProfile("HP 320 x 147", 319, 312, 20, 20),
        ["HP320X117"] = new SteelSectionProfile("HP 320 x 117", 311, 308, 16, 16),
        ["HP320X103"] = new SteelSectionProfile("HP 320 x 103", 307, 306, 14, 14),
        ["HP320X88"] = new SteelSectionProfile("HP 320 x 88", 303, 304, 12, 12),
        ["HP305X223"] = new SteelSectionProfile("HP 305 x 223", 337.9, 325.7, 30.4, 30.3),
        ["HP305X186"] = new SteelSectionProfile("HP 305 x 186", 328.3, 320.9, 25.6, 25.5),
        ["HP305X180"] = new SteelSectionProfile("HP 305 x 180", 326.7, 319.7, 24.8, 24.8),
        ["HP305X149"] = new SteelSectionProfile("HP 305 x 149", 318.5, 316, 20.7, 20.6),
        ["HP305X126"] = new SteelSectionProfile("HP 305 x 126", 312.3, 312.9, 17.6, 17.5),
        ["HP305X110"] = new SteelSectionProfile("HP 305 x 110", 307.9, 310.7, 15.4, 15.3),
        ["HP305X95"] = new SteelSectionProfile("HP 305 x 95", 303.7, 308.7, 13.3, 13.3),
        ["HP305X88"] = new SteelSectionProfile("HP 305 x 88", 301.7, 307.8, 12.3, 12.4),
        ["HP305X79"] = new SteelSectionProfile("HP 305 x 79", 299.3, 306.4, 11.1, 11),
        ["HP260X87"] = new SteelSectionProfile("HP 260 x 87", 253, 267, 14, 14),
        ["HP260X75"] = new SteelSectionProfile("HP 260 x 75", 249, 265, 12, 12),
        ["HP220X57"] = new SteelSectionProfile("HP 220 x 57", 210, 224.5, 11, 11),
        ["HP200X53"] = new SteelSectionProfile("HP 200 x 53", 204, 207, 11.3, 11.3),
        ["HP200X43"] = new SteelSectionProfile("HP 200 x 43", 200, 205, 9, 9),

        // UC
        ["UC356X406X1299"] = new SteelSectionProfile("UC 356 x 406 x 1299", 600, 476, 140, 100),
        ["UC356X406X1202"] = new SteelSectionProfile("UC 356 x 406 x 1202", 580, 471, 130, 95),
        ["UC356X406X1086"] = new SteelSectionProfile("UC 356 x 406 x 1086", 569, 454, 125, 78),
        ["UC356X406X990"] = new SteelSectionProfile("UC 356 x 406 x 990", 550, 448, 115, 71.9),
        ["UC356X406X900"] = new SteelSectionProfile("UC 356 x 406 x 900", 531, 442, 106, 65.9),
        ["UC356X406X818"] = new SteelSectionProfile("UC 356 x 406 x 818", 514, 437, 97, 60.5),
        ["UC356X406X744"] = new SteelSectionProfile("UC 356 x 406 x 744", 498, 432, 88.9, 55.6),
        ["UC356X406X677"] = new SteelSectionProfile("UC 356 x 406 x 677", 483, 428, 81.5, 51.2),
        ["UC356X406X634"] = new SteelSectionProfile("UC 356 x 406 x 634", 474.6, 424, 77, 47.6),
        ["UC356X406X592"] = new SteelSectionProfile("UC 356 x 406 x 592", 465, 421, 72.3, 45),
        ["UC356X406X551"] = new SteelSectionProfile("UC 356 x 406 x 551", 455.6, 418.5, 67.5, 42.1),
        ["UC356X406X509"] = new SteelSectionProfile("UC 356 x 406 x 509", 446, 416, 62.7, 39.1),
        ["UC356X406X467"] = new SteelSectionProfile("UC 356 x 406 x 467", 436.6, 412.2, 58, 35.8),
        ["UC356X406X393"] = new SteelSectionProfile("UC 356 x 406 x 393", 419, 407, 49.2, 30.6),
        ["UC356X406X340"] = new SteelSectionProfile("UC 356 x 406 x 340", 406.4, 403, 42.9, 26.6),
        ["UC356X406X287"] = new SteelSectionProfile("UC 356 x 406 x 287", 393.6, 399, 36.5, 22.6),
        ["UC356X406X235"] = new SteelSectionProfile("UC 356 x 406 x 235", 381, 394.8, 30.2, 18.4),
        ["UC356X368X202"] = new SteelSectionProfile("UC 356 x 368 x 202", 374.6, 374.7, 27, 16.5),
        ["UC356X368X177"] = new SteelSectionProfile("UC 356 x 368 x 177", 368.2, 372.6, 23.8, 14.4),
        ["UC356X368X153"] = new SteelSectionProfile("UC 356 x 368 x 153", 362, 370.5, 20.7, 12.3),
        ["UC356X368X129"] = new SteelSectionProfile("UC 356 x 368 x 129", 355.6, 368.6, 17.5, 10.4),
        ["UC305X305X342"] = new SteelSectionProfile("UC 305 x 305 x 342", 382, 328, 52.6, 32.6),
        ["UC305X305X313"] = new SteelSectionProfile("UC 305 x 305 x 313", 374, 325, 48.3, 30),
        ["UC305X305X283"] = new SteelSectionProfile("UC 305 x 305 x 283", 365.3, 322.2, 44.1, 26.8),
        ["UC305X305X240"] = new SteelSectionProfile("UC 305 x 305 x 240", 352.5, 318.4, 37.7, 23),
        ["UC305X305X198"] = new SteelSectionProfile("UC 305 x 305 x 198", 339.9, 314.5, 31.4, 19.1),
        ["UC305X305X158"] = new SteelSectionProfile("UC 305 x 305 x 158", 327.1, 311.2, 25, 15.8),
        ["UC305X305X137"] = new SteelSectionProfile("UC 305 x 305 x 137", 320.5, 309.2, 21.7, 13.8),
        ["UC305X305X118"] = new SteelSectionProfile("UC 305 x 305 x 118", 314.5, 307.4, 18.7, 12),
        ["UC305X305X97"] = new SteelSectionProfile("UC 305 x 305 x 97", 307.9, 305.3, 15.4, 9.9),
        ["UC254X254X167"] = new SteelSectionProfile("UC 254 x 254 x 167", 289.1, 265.2, 31.7, 19.2),
        ["UC254X254X132"] = new SteelSectionProfile("UC 254 x 254 x 132", 276.3, 261.3, 25.3, 15.3),
        ["UC254X254X107"] = new SteelSectionProfile("UC 254 x 254 x 107", 266.7, 258.8, 20.5, 12.8),
        ["UC254X254X89"] = new SteelSectionProfile("UC 254 x 254 x 89", 260.3, 256.3, 17.3, 10.3),
        ["UC254X254X73"] = new SteelSectionProfile("UC 254 x 254 x 73", 254.1, 254.6, 14.2, 8.6),
        ["UC203X203X100"] = new SteelSectionProfile("UC 203 x 203 x 100", 229, 210, 23.7, 14.5),
        ["UC203X203X86"] = new SteelSectionProfile("UC 203 x 203 x 86", 222.2, 209.1, 20.5, 12.7),
        ["UC203X203X71"] = new SteelSectionProfile("UC 203 x 203 x 71", 215.8, 206.4, 17.3, 10),
        ["UC203X203X60"] = new SteelSectionProfile("UC 203 x 203 x 60", 209.6, 205.8, 14.2, 9.4),
        ["UC203X203X52"] = new SteelSectionProfile("UC 203 x 203 x 52", 206.2, 204.3, 12.5, 7.9),
        ["UC203X203X46"] = new SteelSectionProfile("UC 203 x 203 x 46", 203.2, 203.6, 11, 7.2),
        ["UC152X152X51"] = new SteelSectionProfile("UC 152 x 152 x 51", 170.2, 157.4, 15.7, 11),
        ["UC152X152X44"] = new SteelSectionProfile("UC 152 x 152 x 44", 166, 155.9, 13.6, 9.5),
        ["UC152X152X37"] = new SteelSectionProfile("UC 152 x 152 x 37", 161.8, 154.4, 11.5, 8),
        ["UC152X152X30"] = new SteelSectionProfile("UC 152 x 152 x 30", 157.6, 152.9, 9.4, 6.5),
        ["UC152X152X23"] = new SteelSectionProfile("UC 152 x 152 x 23", 152.4, 152.2, 6.8, 5.8),
    };

    /// <summary>
    /// Produces, lazily and in priority order, the keys TryGetProfile should try. The first is the
    /// normalized designation itself. The second is the product's family prefix glued in front,
    /// added only when the normalized text does not already start with that prefix. Being an
    /// iterator, none of this runs until enumeration begins, and the consumer stops pulling after
    /// its first hit. So when the first candidate matches, GetProductPrefix is never called. The
    /// sequence holds zero, one or two strings and never contains null.
    /// </summary>
    private static IEnumerable<string> BuildLookupCandidates(string designation, string productType)
    {
        // The resolver's result is used unchanged, both as the first candidate and as the base for
        // the prefixed one. What it strips or rewrites decides which keys can ever be reached.
        // Because the table's comparer ignores case, any casing it returns is fine, but spaces or
        // separators it leaves in place must appear in the key exactly.
        var normalized = SteelSectionDesignationResolver.NormalizeDesignation(designation);
        // A null, empty or blank result leaves nothing to look up. Stopping here also keeps a bare
        // prefix such as "UB", or "UB" followed by spaces, from being produced as a candidate on
        // its own.
        if (string.IsNullOrWhiteSpace(normalized))
        {
            // yield break ends the sequence with no items. TryGetProfile's loop body then never
            // runs, and it reports false with a null profile.
            yield break;
        }

        // The unprefixed form is tried first. A designation that already equals a full key, such
        // as "610UB125" or "HE1000B", therefore resolves to that entry whatever the product type
        // is. The product type matters only when this exact key is absent.
        yield return normalized;

        // Only the product type decides the prefix; the designation's content is not inspected for
        // a family here. Null comes back for a null, blank or unrecognized product type. The
        // single-argument TryGetProfile overload always passes null, so it always gets null here.
        var prefix = GetProductPrefix(productType);
        // The case-insensitive StartsWith test prevents a doubled prefix. With steelHEBeam and a
        // normalized "he1000b", no second candidate is made. The test looks only at the leading
        // text. With steelUBBeam and "610UB125" it fails, so "UB610UB125" is still yielded; no key
        // has that form, so that candidate simply misses.
        if (!string.IsNullOrWhiteSpace(prefix) &&
            !normalized.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            // With steelUBBeam and a normalized designation of "1016X305X584", the first candidate
            // misses and this yields "UB1016X305X584", which is a key. With steelIPEBeam and
            // "A300", it yields "IPEA300", the key of the "IPE A 300" entry. For steelWBBeam or
            // steelWCColumn, the result starts with "WB" or "WC". No key in Profiles starts with
            // either, so for those product types this candidate never matches.
            yield return prefix + normalized;
        }
    }

    /// <summary>
    /// Maps a product-type name to the family letters that begin family-first keys in Profiles. The
    /// result is only a prefix hint for BuildLookupCandidates. It does not check whether the
    /// product type belongs to either supported set.
    /// </summary>
    private static string GetProductPrefix(string productType)
    {
        // Null, empty or whitespace input returns null before reaching the switch.
        // BuildLookupCandidates treats null as "no prefix", so no second candidate is added.
        if (string.IsNullOrWhiteSpace(productType))
        {
            return null;
        }

        // Switch arms compare strings ordinally with exact case, unlike the case-insensitive
        // product sets. So "SteelUBBeam" counts as a beam in IsSteelBeamProduct yet falls to the
        // discard arm here and gets no prefix. Both UB beam products share "UB". Any unlisted
        // name, column or otherwise, returns null, and lookup then tries only the normalized
        // designation.
        return productType switch
        {
            "steelUBBeam" => "UB",
            "compositeUBBeam" => "UB",
            "steelWBBeam" => "WB",
            "steelHEBeam" => "HE",
            "steelHLBeam" => "HL",
            "steelIPEBeam" => "IPE",
            "steelUCColumn" => "UC",
            "steelHDColumn" => "HD",
            "steelWCColumn" => "WC",
            "steelHPColumn" => "HP",
            _ => null,
        };
    }

    /// <summary>
    /// True only for a non-blank name present in SupportedBeamProducts, ignoring case. The blank
    /// check returns false for null, "" and "   " before the set is consulted. The answer is
    /// independent of whether TryGetProfile can find a profile for that product's designations.
    /// </summary>
    public static bool IsSteelBeamProduct(string productType)
        => !string.IsNullOrWhiteSpace(productType) && SupportedBeamProducts.Contains(productType);

    /// <summary>
    /// The same test against SupportedColumnProducts. The two sets share no name, so at most one of
    /// this and IsSteelBeamProduct is true for a given product type. Both are false for a name in
    /// neither set.
    /// </summary>
    public static bool IsSteelColumnProduct(string productType)
        => !string.IsNullOrWhiteSpace(productType) && SupportedColumnProducts.Contains(productType);

    /// <summary>
    /// Looks up a designation with no product type, so only the normalized designation itself is
    /// tried and no family prefix is added. A designation given without its family letters, such as
    /// "1000B" for an HE section, can match through this overload only if that bare text is itself
    /// a key.
    /// </summary>
    public static bool TryGetProfile(string designation, out SteelSectionProfile profile)
    {
        // Passing null makes GetProductPrefix return null, which reduces the candidate list to the
        // single normalized form.
        return TryGetProfile(designation, null, out profile);
    }

    /// <summary>
    /// Tries each candidate from BuildLookupCandidates against Profiles in order. It returns true
    /// at the first key found, with profile set to that entry. Being a reference type, the entry is
    /// the object held in the table, so repeated lookups of one key return the same object. It
    /// returns false with profile null when the designation normalizes to nothing or no candidate
    /// matches. Example: with steelHPColumn and a normalized "400X231", the first try misses and
    /// "HP400X231" hits.
    /// </summary>
    public static bool TryGetProfile(string designation, string productType, out SteelSectionProfile profile)
    {
        // The out parameter must be assigned on every path. This assignment covers an empty
        // candidate sequence, where the loop never calls TryGetValue.
        profile = null;
        // Enumerating the iterator is what runs the normalization and, if needed, the prefix
        // lookup. Nothing in BuildLookupCandidates executes before this point.
        foreach (var candidate in BuildLookupCandidates(designation, productType))
        {
            // TryGetValue writes the out value on both outcomes and resets profile to null on a
            // miss. A failed first candidate therefore leaves no stale value when the loop moves
            // to the second.
            if (Profiles.TryGetValue(candidate, out profile))
            {
                // Returning inside foreach disposes the enumerator, so BuildLookupCandidates does
                // no further work once a match is found.
                return true;
            }
        }

        // Reached when every candidate missed or none was produced; in both cases profile is null
        // here.
        return false;
    }
}
