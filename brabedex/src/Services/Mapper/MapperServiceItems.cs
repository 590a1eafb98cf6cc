/*
 * Names the two generation methods and the disciplines a run can target; All has value 0.
 */
using Autodesk.Revit.DB;

namespace brabedex.Services.Mapper
{
    public enum MapperMethod
    {
        DirectShape,
        Family
    }

    public enum GenerationDiscipline
    {
        All,
        Spatial,
        Structural,
        Services
    }
}
