/*
 * A failures preprocessor that deletes exactly two kinds of warning: rooms that are not enclosed
 * and room separation lines that overlap. All other failures are left for Revit to handle, and
 * processing continues. It only has an effect once it is set on a transaction's failure handling
 * options.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace brabedex
{
    public class RoomWarningSwallower : IFailuresPreprocessor
    {
        public FailureProcessingResult PreprocessFailures(FailuresAccessor a)
        {
            IList<FailureMessageAccessor> fma = a.GetFailureMessages();
            foreach (FailureMessageAccessor f in fma)
            {
                FailureDefinitionId id = f.GetFailureDefinitionId();
                if (id == BuiltInFailures.RoomFailures.RoomNotEnclosed)
                {
                    // Delete the warning
                    a.DeleteWarning(f);
                }
                else if (id == BuiltInFailures.OverlapFailures.RoomSeparationLinesOverlap)
                {
                    a.DeleteWarning(f);
                }
            }
            // Continue is returned whether or not anything was deleted.
            return FailureProcessingResult.Continue;
        }
    }
}
