using Autodesk.Revit.DB;
using brabedex.Utils;
using Xunit;

namespace brabedex.Tests.Mapper
{
    /// <summary>
    /// The point a room is placed and tagged at (SpatialGeoData's center) for an outline whose
    /// bounding-box center lies outside it.
    /// </summary>
    public class VisualCenterTests
    {
        [Fact]
        public void LShapedOutline_GivesAPointInItsLongArm()
        {
            // An L of arms 2 wide, 10 and 6 long; its box center (5, 3) is outside it.
            var corners = new[] { new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(10, 2, 0), new XYZ(2, 2, 0), new XYZ(2, 6, 0), new XYZ(0, 6, 0) };
            var outline = new CurveArray();
            for (int i = 0; i < corners.Length; i++)
                outline.Append(Line.CreateBound(corners[i], corners[(i + 1) % corners.Length]));

            // With every edge weighed the weighted center is (4, 2); the line from it through the
            // box center crosses the outline at (4, 2) and (2, 0), and the label goes half way.
            Assert.True(VisualCenterFinder.Execute(outline).IsAlmostEqualTo(new XYZ(3, 1, 0), 1e-9));
        }
    }
}
