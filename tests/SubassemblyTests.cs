using System.Collections.Generic;
using System.Linq;
using Autodesk.Civil.Runtime;
using Xunit;

namespace Tests
{
    /// <summary>The subassemblies drawn through the example host's call sequence.</summary>
    public class SubassemblyTests
    {
        internal static CorridorState Draw(string name, params string[] options) =>
            Host.Program.RunSubassembly(typeof(C3DCzechSubassembly.SubassemblyBase).Assembly.GetType("C3DCzechSubassembly." + name, true),
                options.Select(o => o.Split(new[] { '=' }, 2)).ToList());

        internal static Autodesk.Civil.DatabaseServices.Point PointCoded(CorridorState cs, string code) =>
            cs.Points.Single(p => p.Codes.Contains(code));

        [Fact]
        public void DividedLaneLayoutDrawsTheLaneWithItsLayers()
        {
            CorridorState cs = Draw("DividedLaneOutsideSuperCSY", "Width=8", "LaneSlope=-0.02");
            var etw = PointCoded(cs, "ETW");
            Assert.Equal(8, etw.Offset, 9);
            Assert.Equal(-0.16, etw.Elevation, 9);
            Assert.Contains(cs.Shapes, s => s.Code == "Pave1" && s.Links.Length == 4);
            Assert.Empty(cs.Errors);
        }
    }
}
