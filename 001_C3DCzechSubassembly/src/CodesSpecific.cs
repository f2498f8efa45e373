/*
 * Builds one shared table of named codes. FillCodeStructure gives each field of the static Codes
 * structure a new CodeType through NewCode, which numbers the code by its position in a private
 * list and appends it there. The CodesStructureFilled flag turns true only after all 43 fields are
 * set. getLocalCode looks a string up in that list. CannedCorridorError gives two of the host's
 * corridor errors the names the subassemblies report them under.
 */
using System.Collections.Generic;

namespace C3DCzechSubassembly
{
    /// <summary>
    /// The point, link and shape codes the subassemblies write. The structure is filled once per
    /// process, by the first subassembly created.
    /// </summary>
    public static class CodesSpecific
    {
        /// <summary>
        /// Holds one CodeType field per name; all 43 stay null until FillCodeStructure runs.
        /// </summary>
        public class CodesStructure
        {
            public bool CodesStructureFilled;
            public CodeType Base, Bench, BenchIn, BenchOut, Crown, CrownBase, CrownPave2, CrownPave3, CrownSub, Datum, Daylight;
            public CodeType DaylightCut, DaylightFill, DaylightSub, DitchBottom, DitchIn, DitchOut, DrainBottom, DrainBottomInside, DrainBottomOutside, DrainTopInside, DrainTopOutside;
            public CodeType EPSBase, EPSPave1, EPSPave2, EPSSub, EPSSubIn, ETW, ETWBase, ETWPave2, ETWPave3, ETWSub, Gravel;
            public CodeType Hinge, HingeCut, HingeFill, Pave, Pave1, Pave2, Pave3, SubBase, Subbase1, Top;
        }

        /// <summary>
        /// One shared instance for the process; FillCodeStructure sets its fields in place rather
        /// than replacing it, so code that read Codes before filling sees the filled fields
        /// afterwards.
        /// </summary>
        public static CodesStructure Codes = new CodesStructure();

        /// <summary>
        /// Every code made by NewCode, in creation order, so a code's Index is also its position in
        /// this list; getLocalCode searches it.
        /// </summary>
        private static readonly List<CodeType> filledCodes = new List<CodeType>();

        /// <summary>
        /// It does not read CodesStructureFilled itself, so a second call appends 43 more codes
        /// with Index 43 to 85 and points every field at the new objects.
        /// </summary>
        public static void FillCodeStructure()
        {
            Codes.Base = NewCode("Base");
            Codes.Bench = NewCode("Bench");
            Codes.BenchIn = NewCode("Bench_In");
            Codes.BenchOut = NewCode("Bench_Out");
            Codes.Crown = NewCode("Crown");
            Codes.CrownBase = NewCode("Crown_Base");
            Codes.CrownPave2 = NewCode("Crown_Pave2");
            Codes.CrownPave3 = NewCode("Crown_Pave3");
            Codes.CrownSub = NewCode("Crown_Sub");
            Codes.Datum = NewCode("Datum");
            Codes.Daylight = NewCode("Daylight");
            Codes.DaylightCut = NewCode("Daylight_Cut");
            Codes.DaylightFill = NewCode("Daylight_Fill");
            Codes.DaylightSub = NewCode("Daylight_Sub");
            Codes.DitchBottom = NewCode("Ditch_Bottom");
            Codes.DitchIn = NewCode("Ditch_In");
            Codes.DitchOut = NewCode("Ditch_Out");
            Codes.DrainBottom = NewCode("Drain_Bottom");
            Codes.DrainBottomInside = NewCode("Drain_Bottom_Inside");
            Codes.DrainBottomOutside = NewCode("Drain_Bottom_Outside");
            Codes.DrainTopInside = NewCode("Drain_Top_Inside");
            Codes.DrainTopOutside = NewCode("Drain_Top_Outside");
            Codes.EPSBase = NewCode("EPS_Base");
            Codes.EPSPave1 = NewCode("EPS_Pave1");
            Codes.EPSPave2 = NewCode("EPS_Pave2");
            Codes.EPSSub = NewCode("EPS_Sub");
            Codes.EPSSubIn = NewCode("EPS_Sub_In");
            Codes.ETW = NewCode("ETW");
            Codes.ETWBase = NewCode("ETW_Base");
            Codes.ETWPave2 = NewCode("ETW_Pave2");
            Codes.ETWPave3 = NewCode("ETW_Pave3");
            Codes.ETWSub = NewCode("ETW_Sub");
            Codes.Gravel = NewCode("Gravel");
            Codes.Hinge = NewCode("Hinge");
            Codes.HingeCut = NewCode("Hinge_Cut");
            Codes.HingeFill = NewCode("Hinge_Fill");
            Codes.Pave = NewCode("Pave");
            Codes.Pave1 = NewCode("Pave1");
            Codes.Pave2 = NewCode("Pave2");
            Codes.Pave3 = NewCode("Pave3");
            Codes.SubBase = NewCode("SubBase");
            Codes.Subbase1 = NewCode("Subbase1");
            Codes.Top = NewCode("Top");
            // Set last, after every field has its code.
            Codes.CodesStructureFilled = true;
        }

        private static CodeType NewCode(string code)
        {
            // Index is read before the Add, so the first code created (Base) gets 0 and the last
            // (Top) gets 42.
            CodeType newCode = new CodeType { Code = code, Index = filledCodes.Count };
            filledCodes.Add(newCode);
            return newCode;
        }

        /// <summary>
        /// The code stored for the given code string; the string itself when no stored code matches.
        /// </summary>
        public static string getLocalCode(string code)
        {
            // A linear search by exact, case-sensitive string equality; the first match wins.
            foreach (CodeType stored in filledCodes)
            {
                if (stored.Code == code)
                    return stored.Code;
            }
            // A match requires stored.Code == code, so both returns give a string equal to the
            // argument; a null argument matches nothing and comes back as null.
            return code;
        }
    }

    /// <summary>
    /// The corridor errors the subassemblies record under their own names.
    /// </summary>
    internal static class CannedCorridorError
    {
        /// <summary>
        /// Each field is an alias for an existing host error value, so recording it records that
        /// host value, not a distinct error.
        /// </summary>
        public static readonly Autodesk.Civil.Runtime.CorridorError BadProfileFeature = Autodesk.Civil.Runtime.CorridorError.ValueShouldNotBeLessThanOrEqualToZero;
        public static readonly Autodesk.Civil.Runtime.CorridorError BadOffsetTarget = Autodesk.Civil.Runtime.CorridorError.InvalidValue;
    }
}
