/*
 * Builds a project with one layup, one ply and one pass of nine hand-placed frames, so no planning
 * runs. The project goes to the KUKA, FANUC and ABB program writers, and their text is parsed with
 * regular expressions. Each test expects only the program body, with one motion per frame in frame
 * order. Positions and orientations must match FramePlane and the tool number passed in. The last
 * test checks that the ABB .pgf file names its module.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using AddPathPostProcessor;
using Rhino.Geometry;
using TalveLix;
using Xunit;

namespace AddPath.Tests
{
    /// <summary>
    /// The robot-program writers run on a pass planned in the test through the plug-in's own objects
    /// (AddPath, AddPathEnvironment, Layup, Layer, Pass, Frame).
    /// </summary>
    public class PostProcessorTests
    {
        #region A planned pass
        /// <summary> The pass's frame types in order </summary>
        private static readonly EnumClass.RobotFrameType[] FrameTypes =
        {
            EnumClass.RobotFrameType.Approach, EnumClass.RobotFrameType.RunwayStart, EnumClass.RobotFrameType.LayupStart,
            EnumClass.RobotFrameType.Layup, EnumClass.RobotFrameType.Cutting, EnumClass.RobotFrameType.Layup,
            EnumClass.RobotFrameType.LayupEnd, EnumClass.RobotFrameType.OverTravelEnd, EnumClass.RobotFrameType.Retract
        };

        /// <summary> Frame i: at (100 + 10 i, 20, 5), tool Z down, turned 10 i degrees about world Z: A = 10 i, B = 0, C = 180 </summary>
        private static Plane FramePlane(int i)
        {
            // The angle is in radians; for example i = 3 gives 30°, about 0.5236.
            double t = i * 10 * Math.PI / 180;
            // X = (cos t, sin t, 0) and Y = (sin t, -cos t, 0), so the Z component of X × Y is
            // -cos²t - sin²t = -1. The tool Z points straight down for every i.
            return new Plane(new Point3d(100 + 10 * i, 20, 5), new Vector3d(Math.Cos(t), Math.Sin(t), 0), new Vector3d(Math.Sin(t), -Math.Cos(t), 0));
        }

        /// <summary>
        /// One layup, one ply, one pass with the frames above; robot root at the world origin, no home, no
        /// compaction stroke, no external axes. new AddPath() needs WPF, so the instance is made without its constructor.
        /// </summary>
        private static TalveLix.AddPath PlannedProject()
        {
            // Replaces the AddPath singleton with a fresh empty project, so nothing from an
            // earlier test is left in it.
            var addPath = TestProject.New();
            // With the root at the world origin, the expected coordinates in the tests are the
            // frame origins themselves.
            addPath.WorkSpace.Robot.RobotRoot = Plane.WorldXY;
            addPath.CanUseExternalAxis = false;

            var layup = new Layup();
            var layer = new Layer(layup);
            var pass = new Pass(layer);
            // Each child gets its parent in its constructor and is also added to the parent's
            // list, so the links run both ways.
            layup.LayerList.Add(layer);
            layer.PassList.Add(pass);
            addPath.LayupList.Add(layup);
            for (int i = 0; i < FrameTypes.Length; i++)
            {
                // FrameNumber follows the list index, so frame i sits at FramePlane(i).
                var frame = new Frame { FrameType = FrameTypes[i], FrameNumber = i, ParentPass = pass };
                frame.CPlane.Plane = FramePlane(i);
                pass.RobotFramesList.Add(frame);
            }

            return addPath;
        }

        private static double Number(string text, string pattern)
        {
            Match m = Regex.Match(text, pattern);
            Assert.True(m.Success, pattern + " not in: " + text);
            // Group 1 is parsed with the invariant culture, so "." is the decimal point on any
            // machine.
            return double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
        }
        #endregion

        #region Tests
        [Fact]
        public void KukaBodyMovesThroughTheFramesInOrder()
        {
            var addPath = PlannedProject();
            // Tool number 1 is passed here, which the test expects as $TOOL=TOOL_DATA[1].
            string body = KUKAPostProcessor.GenerateRobotProgram(addPath, 1, 0);
            string[] lines = body.Split('\n');

            Assert.Contains("$TOOL=TOOL_DATA[1]", lines);
            // Neither the DEF header nor the END line may appear.
            Assert.DoesNotContain(lines, l => l.StartsWith("DEF ") || l.Trim() == "END");
            string[] motions = lines.Where(l => l.StartsWith("LIN ") || l.StartsWith("PTP ")).ToArray();
            // Each frame gives exactly one LIN or PTP line.
            Assert.Equal(FrameTypes.Length, motions.Length);
            for (int i = 0; i < motions.Length; i++)
            {
                Assert.Equal(100 + 10 * i, Number(motions[i], @"X (-?[\d.]+)"), 3);
                Assert.Equal(20, Number(motions[i], @"Y (-?[\d.]+)"), 3);
                Assert.Equal(5, Number(motions[i], @"Z (-?[\d.]+)"), 3);
                Assert.Equal(10 * i, Number(motions[i], @"A (-?[\d.]+)"), 3);
                Assert.Equal(0, Number(motions[i], @"B (-?[\d.]+)"), 3);
                // C is compared by absolute value because 180° and -180° are the same turn.
                Assert.Equal(180, Math.Abs(Number(motions[i], @"C (-?[\d.]+)")), 3);
                // Trim allows trailing whitespace or a carriage return before the frame type name
                // that ends each motion.
                Assert.EndsWith(FrameTypes[i].ToString(), motions[i].Trim());
            }
        }

        [Fact]
        public void FanucBodyHoldsNumberedMotionsAndPositions()
        {
            var addPath = PlannedProject();
            // Tool number 2 is passed here and is expected back as UTOOL_NUM=2 and as UT : 2 in
            // each position.
            string body = FANUCPostProcessor.GenerateRobotProgram(addPath, 2, 0);
            string[] lines = body.Split('\n');

            Assert.DoesNotContain(lines, l => l.StartsWith("/PROG") || l.StartsWith("/END"));
            Assert.Contains(lines, l => l.Contains("UTOOL_NUM=2 ;"));
            string[] motions = lines.Where(l => Regex.IsMatch(l, @"^\s*\d+:\s+[LJ] P\[")).ToArray();
            Assert.Equal(FrameTypes.Length, motions.Length);
            // LINE_COUNT must equal the number of numbered lines, meaning digits, a colon and two
            // spaces.
            Assert.Contains("LINE_COUNT\t= " + lines.Count(l => Regex.IsMatch(l, @"^\s*\d+:  ")) + ";", body);

            // Positions are counted from 1, so frame i is P[i + 1] in both the motion line and the
            // /POS section.
            string positions = body.Substring(body.IndexOf("/POS", StringComparison.Ordinal));
            for (int i = 0; i < motions.Length; i++)
            {
                Assert.Contains("P[" + (i + 1) + "]", motions[i]);
                Assert.Contains("P[" + (i + 1) + "]{", positions);
            }

            // W, P, R turn about X, Y, Z (KUKA C, B, A): frame 2 has A = 20, B = 0, C = 180
            Assert.Matches(@"P\[3\]\{\n   GP1:\n\tUF : 0, UT : 2,\t\tCONFIG : 'N U T, 0, 0, 0',\n" +
                @"\tX =\s+[\d.]+  mm,\tY =\s+[\d.]+  mm,\tZ =\s+[\d.]+  mm,\n\tW =\s+-?180\.000 deg,\tP =\s+0\.000 deg,\tR =\s+20\.000 deg\n\};", positions);
        }

        [Fact]
        public void AbbBodyHoldsMovesWithQuaternions()
        {
            var addPath = PlannedProject();
            // Tool number 1 is passed here, expected as tool1 in each move.
            string body = ABBPostProcessor.GenerateRobotProgram(addPath, 1, 0);
            string[] lines = body.Split('\n');

            Assert.DoesNotContain(lines, l => l.TrimStart().StartsWith("MODULE") || l.TrimStart().StartsWith("ENDMODULE"));
            Assert.Contains(lines, l => l.Trim() == "PROC main()");
            string[] motions = lines.Where(l => l.TrimStart().StartsWith("MoveL ") || l.TrimStart().StartsWith("MoveJ ")).ToArray();
            Assert.Equal(FrameTypes.Length, motions.Length);
            for (int i = 0; i < motions.Length; i++)
            {
                // [[x,y,z],[q1,q2,q3,q4] with Rz(A) Rx(180): q = [0, cos(A/2), sin(A/2), 0]
                Match m = Regex.Match(motions[i], @"\[\[-?[\d.]+,-?[\d.]+,-?[\d.]+\],\[(-?[\d.]+),(-?[\d.]+),(-?[\d.]+),(-?[\d.]+)\]");
                Assert.True(m.Success, motions[i]);
                // The four quaternion components are read from groups 1 to 4.
                double[] q = Enumerable.Range(1, 4).Select(g => double.Parse(m.Groups[g].Value, CultureInfo.InvariantCulture)).ToArray();
                // The half-angle is A/2 = 5i degrees; for i = 2 it is 10°, which gives 0.9848 and
                // 0.1736.
                double half = i * 5 * Math.PI / 180;
                Assert.Equal(0, q[0], 4);
                // Absolute values are compared because q and -q describe the same rotation.
                Assert.Equal(Math.Cos(half), Math.Abs(q[1]), 4);
                Assert.Equal(Math.Sin(half), Math.Abs(q[2]), 4);
                Assert.Equal(0, q[3], 4);
                Assert.Contains("tool1\\WObj:=wobj0", motions[i]);
            }
        }

        [Fact]
        public void PgfFileNamesTheModule()
        {
            // The XML must name the module file Prog1.mod.
            string pgf = ABBPostProcessor.MakePGFFile("Prog1");
            Assert.Contains("<Module>Prog1.mod</Module>", pgf);
            Assert.StartsWith("<?xml", pgf);
        }
        #endregion
    }
}
