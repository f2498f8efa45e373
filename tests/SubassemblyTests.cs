/*
 * Draws subassemblies by class name through the example host's RunSubassembly and checks the
 * resulting points, links, shapes, output parameters and recorded errors. Draw and PointCoded are
 * shared with the other test classes. ResourceLoader's string lookup is reached by reflection
 * because it is not public.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Civil.Runtime;
using Xunit;

namespace Tests
{
    /// <summary>The subassemblies drawn through the example host's call sequence.</summary>
    public class SubassemblyTests
    {
        /// <summary>
        /// GetType with true throws for an unknown name. Each option splits at its first '=' only,
        /// so "Target.Ditch Depth=99" gives the key "Target.Ditch Depth" and the value "99", and a
        /// value may itself hold '='.
        /// </summary>
        internal static CorridorState Draw(string name, params string[] options) =>
            Host.Program.RunSubassembly(typeof(C3DCzechSubassembly.SubassemblyBase).Assembly.GetType("C3DCzechSubassembly." + name, true),
                options.Select(o => o.Split(new[] { '=' }, 2)).ToList());

        /// <summary>
        /// Single throws unless exactly one point carries the code.
        /// </summary>
        internal static Autodesk.Civil.DatabaseServices.Point PointCoded(CorridorState cs, string code) =>
            cs.Points.Single(p => p.Codes.Contains(code));

        [Fact]
        public void DividedLaneLayoutDrawsTheLaneWithItsLayers()
        {
            CorridorState cs = Draw("DividedLaneOutsideSuperCSY", "Width=8", "LaneSlope=-0.02");
            var etw = PointCoded(cs, "ETW");
            Assert.Equal(8, etw.Offset, 9);
            // A width of 8 at slope -0.02 drops 8 * -0.02 = -0.16.
            Assert.Equal(-0.16, etw.Elevation, 9);
            Assert.Contains(cs.Shapes, s => s.Code == "Pave1" && s.Links.Length == 4);
            Assert.Empty(cs.Errors);
        }

        [Fact]
        public void NonPositiveWidthIsWarnedWithTheTableTextAndTheDefaultWidthIsDrawn()
        {
            CorridorState cs = Draw("DividedLaneOutsideSuperCSY", "Width=-1");
            var warning = Assert.Single(cs.Errors);
            Assert.Equal(CorridorErrorLevel.Warning, warning.Level);
            Assert.Equal("Width must be greater than zero; the default value is used.", warning.Message);
            // The warning does not stop drawing: ETW lands at the default 7.75.
            Assert.Equal(7.75, PointCoded(cs, "ETW").Offset, 9);
        }

        [Fact]
        public void UndividedLaneOutputsCarryDisplayNamesFromTheStringTable()
        {
            CorridorState cs = Draw("UndividedLaneOutsideSuperCSY");
            var outputs = cs.ParamsDouble.Where(p => p.Access == ParamAccessType.Output).ToList();
            Assert.Equal(12, outputs.Count);
            Assert.All(outputs, p => Assert.Equal(p.Key, p.DisplayName));
        }

        [Fact]
        public void UnpavedShoulderTopLayerBelowTheTopsoilOrThePavementEdges()
        {
            // The top layer bottom falls below the topsoil top, with no subbase extension point.
            Assert.Empty(Draw("UnpavedShoulderCSY", "SubbaseExtension=0", "TopsoilDepth=0.5").Errors);
            // A layer so thick that its bottom crosses no pavement edge: not drawn, with the reason.
            var error = Assert.Single(Draw("UnpavedShoulderCSY", "ShoulderTopLayerDepth=0.3").Errors);
            Assert.Equal(CorridorError.StrokeFailed, error.Error);
        }

        [Fact]
        public void MedianDrainSideRunsHalfTheWidthDifferenceToPoint22()
        {
            CorridorState cs = Draw("MedianCSY", "DrainTopWidth=1");
            var bottom = PointCoded(cs, "Drain_Bottom_Inside");
            var top = PointCoded(cs, "Drain_Top_Inside");
            var point22 = PointCoded(cs, "MP11");
            // Run over rise from the drain bottom to its top equals that from the top to MP11, so
            // MP11 lies on the same line.
            Assert.Equal((top.Offset - bottom.Offset) / (top.Elevation - bottom.Elevation),
                (point22.Offset - top.Offset) / (point22.Elevation - top.Elevation), 9);
        }

        [Fact]
        public void ResourceLoaderThrowsForANumberThatIsNotInTheTable()
        {
            var load = typeof(C3DCzechSubassembly.SubassemblyBase).Assembly.GetType("C3DCzechSubassembly.ResourceLoader")
                .GetMethod("LoadString", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // 1500 is in the table and 4242 is not; the Win32Exception that LoadString throws
            // reaches the test wrapped by Invoke.
            Assert.Equal("Daylight Surface", load.Invoke(null, new object[] { 1500 }));
            var ex = Assert.Throws<System.Reflection.TargetInvocationException>(() => load.Invoke(null, new object[] { 4242 }));
            Assert.IsType<System.ComponentModel.Win32Exception>(ex.InnerException);
        }
    }
}
