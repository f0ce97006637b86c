/*
 * Checks the robot kinematics against themselves rather than against fixed joint tables. Inverse
 * kinematics is solved for a target, and each solution goes back through forward kinematics, which
 * must land on the same frame. Every robot comes from DefineRobot, which first round-trips it
 * through a file. Further tests cover the robot root, empty and out-of-reach input, limit
 * reporting, Euler angles and an external axis.
 */
using System.IO;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using TalveLix;
using Xunit;

namespace AddPath.Tests
{
    public class KinematicsTests
    {
        private const double Tolerance = 1e-6;

        /// <summary>
        /// A robot defined as the Developer tab's NewRobotWindow does (joint points, one mesh per axis, limits),
        /// saved with SaveRobotSerialization and loaded back with LoadRobotSerialization
        /// </summary>
        internal static Robot DefineRobot(string manufacturer)
        {
            // The furthest of the four joint points lies at X = 525, so the 5000 target in
            // TargetOutOfReachIsReported is far beyond every defined point.
            Robot robot = new Robot
            {
                Manufacturer = manufacturer,
                ModelName = "Test",
                DefaultP1 = new Point3d(25, 0, 400),
                DefaultP2 = new Point3d(25, 0, 855),
                DefaultP3 = new Point3d(445, 0, 890),
                DefaultP4 = new Point3d(525, 0, 890)
            };
            RobotAxis[] axes = { robot.DefaultRobotBase, robot.DefaultA1, robot.DefaultA2, robot.DefaultA3, robot.DefaultA4, robot.DefaultA5, robot.DefaultA6 };
            foreach (RobotAxis axis in axes)
            {
                // Each axis gets one 10 by 10 square in the XY plane at the origin, whose centroid
                // is (5, 5, 0). RobotMovedToANewRootIsDrawnThere checks where that centroid ends
                // up.
                axis.JointMeshes = new RhinoList<Mesh>(Mesh.CreateFromBrep(Brep.CreateFromCornerPoints(
                    new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0), new Point3d(0, 10, 0), Tolerance), null));
                axis.MeshColor = new RhinoList<System.Drawing.Color> { System.Drawing.Color.Orange };
                axis.MeshCount = 1;
                // The soft limits of ±170 lie inside the hard limits of ±185.
                // AxisPastItsLimitsIsReported puts 175 in that band and 190 past it.
                axis.SoftLimitMin = -170;
                axis.SoftLimitMax = 170;
                axis.HardLimitMin = -185;
                axis.HardLimitMax = 185;
            }

            // Each test gets the robot as LoadRobotSerialization rebuilds it from the file, not
            // the object built above.
            string path = Path.GetTempFileName();
            Robot.SaveRobotSerialization(path, ref robot);
            Assert.True(Robot.LoadRobotSerialization(path, out Robot loaded));
            File.Delete(path);
            return loaded;
        }

        /// <summary>
        /// Z is not compared because a plane's Z axis is the cross product of X and Y, so matching
        /// X and Y fixes it.
        /// </summary>
        private static void AssertSamePlane(Plane expected, Plane actual)
        {
            Assert.True(expected.Origin.DistanceTo(actual.Origin) < Tolerance, $"origin {actual.Origin} instead of {expected.Origin}");
            Assert.True((expected.XAxis - actual.XAxis).Length < Tolerance, $"X axis {actual.XAxis} instead of {expected.XAxis}");
            Assert.True((expected.YAxis - actual.YAxis).Length < Tolerance, $"Y axis {actual.YAxis} instead of {expected.YAxis}");
        }

        [Theory]
        [InlineData("KUKA")]
        [InlineData("ABB")]
        [InlineData("FANUC")]
        public void InverseThenForwardKinematicsReachesTheTarget(string manufacturer)
        {
            Robot robot = DefineRobot(manufacturer);
            robot.SetZeroToolTCP(10, 20, 150, 30, -20, 40);
            // The two directions are neither unit length, perpendicular to each other nor along
            // world axes, so the target is a general frame.
            Plane target = new Plane(new Point3d(600, 100, 500), new Vector3d(0.3, 1, 0.2), new Vector3d(1, -0.2, 0.4));

            // Eight solutions are expected per target. Each is copied alone into a one-entry pose,
            // so forward kinematics has nothing to choose, and each must reach the target with
            // mode 0.
            for (int solution = 0; solution < 8; solution++)
            {
                RobotPose pose = new RobotPose();
                Assert.True(robot.DoInverseKinematics(target, pose));
                RobotPose single = new RobotPose();
                single.A1.Add(pose.A1[solution]);
                single.A2.Add(pose.A2[solution]);
                single.A3.Add(pose.A3[solution]);
                single.A4.Add(pose.A4[solution]);
                single.A5.Add(pose.A5[solution]);
                single.A6.Add(pose.A6[solution]);

                Assert.Equal(EnumClass.RobotSimulationError.None, robot.DoForwardKinematics(single, out int mode));
                Assert.Equal(0, mode);
                Assert.Equal(pose.A3[solution], robot.A3.CurrentPosition);
                AssertSamePlane(target, robot.CurrentToolTCP);
            }
        }

        /// <summary>
        /// From a pose in a back configuration (solution 4), to a target 860 mm out that only the front configurations reach:
        /// the nearest solution the robot moves to is one that reaches it
        /// </summary>
        [Theory]
        [InlineData("KUKA")]
        [InlineData("ABB")]
        [InlineData("FANUC")]
        public void TargetReachableOnlyInFrontIsReachedFromABackPose(string manufacturer)
        {
            Robot robot = DefineRobot(manufacturer);
            RobotPose backPose = new RobotPose();
            // Entry 4 of the solutions for 820 along X is taken as the back pose, and the robot is
            // moved there before the real target is solved.
            Assert.True(robot.DoInverseKinematics(new Plane(new Point3d(820, 0, 300), Vector3d.XAxis, Vector3d.YAxis), backPose));
            RobotPose back = new RobotPose();
            back.A1.Add(backPose.A1[4]);
            back.A2.Add(backPose.A2[4]);
            back.A3.Add(backPose.A3[4]);
            back.A4.Add(backPose.A4[4]);
            back.A5.Add(backPose.A5[4]);
            back.A6.Add(backPose.A6[4]);
            robot.DoForwardKinematics(back, out _);

            Plane target = new Plane(new Point3d(860, 0, 300), Vector3d.XAxis, Vector3d.YAxis);
            RobotPose pose = new RobotPose();
            // Unlike the single-entry poses above, this pose keeps every solution, so
            // DoForwardKinematics picks one itself. The plane check shows that its pick reaches
            // 860.
            Assert.True(robot.DoInverseKinematics(target, pose));
            Assert.Equal(EnumClass.RobotSimulationError.None, robot.DoForwardKinematics(pose, out _));

            AssertSamePlane(target, robot.CurrentToolTCP);
        }

        /// <summary> Moving the robot's root moves the joint meshes once; the loaded default meshes stay where they were </summary>
        [Fact]
        public void RobotMovedToANewRootIsDrawnThere()
        {
            Robot robot = DefineRobot("KUKA");
            // The root moves 100 along X with no rotation. With every joint at 0, A1's centroid
            // should move from (5, 5, 0) to (105, 5, 0). A second shift would give (205, 5, 0)
            // instead.
            robot.SetRobotRoot(100, 0, 0, 0, 0, 0, Plane.WorldXY);
            RobotPose pose = new RobotPose();
            foreach (RhinoList<double> joint in new[] { pose.A1, pose.A2, pose.A3, pose.A4, pose.A5, pose.A6 })
                joint.Add(0);
            robot.DoForwardKinematics(pose, out _);

            Assert.True(AreaMassProperties.Compute(robot.A1.JointMeshes[0]).Centroid.DistanceTo(new Point3d(105, 5, 0)) < Tolerance);
        }

        [Fact]
        public void ForwardKinematicsWithoutJointValuesIsAnInvalidMode()
        {
            Robot robot = DefineRobot("KUKA");

            Assert.Equal(EnumClass.RobotSimulationError.ForwardKinematicsInvalidMode, robot.DoForwardKinematics(new RobotPose(), out _));
        }

        [Fact]
        public void TargetOutOfReachIsReported()
        {
            TestProject.New();
            Robot robot = DefineRobot("KUKA");

            // The point 5000 along X is out of reach, so DoInverseKinematics returns false.
            Assert.False(robot.DoInverseKinematics(new Plane(new Point3d(5000, 0, 500), Vector3d.ZAxis), new RobotPose()));
        }

        [Fact]
        public void AxisPastItsLimitsIsReported()
        {
            AddPathEnvironment workSpace = new AddPathEnvironment { Robot = DefineRobot("KUKA") };
            RobotPose pose = new RobotPose();
            // A1 = 175 is past 170 but not 185, giving SoftMaxLimit. A2 = -90 stays inside ±170.
            // A3 = 190 passes 185, giving HardMaxLimit.
            pose.A1.Add(175);
            pose.A2.Add(-90);
            pose.A3.Add(190);
            pose.A4.Add(0);
            pose.A5.Add(0);
            pose.A6.Add(0);
            workSpace.Robot.DoForwardKinematics(pose, out _);

            workSpace.UpdateRobotState(out string message);

            // One hard-limit hit sets AxisHardLimitHit even though A1 only passes a soft limit.
            // The message lists the A1 warning before the A3 error, joined by a newline.
            Assert.Equal(EnumClass.RobotState.AxisHardLimitHit, workSpace.Robot.RobotState);
            Assert.Equal(EnumClass.AxisState.SoftMaxLimit, workSpace.Robot.A1.AxisState);
            Assert.Equal(EnumClass.AxisState.HardMaxLimit, workSpace.Robot.A3.AxisState);
            Assert.Equal(EnumClass.AxisState.Normal, workSpace.Robot.A2.AxisState);
            Assert.Equal(workSpace.DisplayProperties.HardLimitColor, workSpace.DisplayProperties.A3Material.Diffuse);
            Assert.Equal("Warning: A1 is past its soft limit, A1 = 175\nError: A3 is past its hard limit, A3 = 190", message);
        }

        [Fact]
        public void EulerAnglesOfAZYXRotation()
        {
            Plane reference = new Plane(new Point3d(10, 20, 30), new Vector3d(1, 1, 0), new Vector3d(-1, 1, 1));
            Plane frame = new Plane(reference);
            // Each turn is about the frame's own axis as left by the turns before it: 30 about Z,
            // then -20 about the new Y, then 50 about the newest X.
            frame.Rotate(RhinoMath.ToRadians(30), frame.ZAxis);
            frame.Rotate(RhinoMath.ToRadians(-20), frame.YAxis);
            frame.Rotate(RhinoMath.ToRadians(50), frame.XAxis);

            // The angles are relative to the oblique reference and come out as c about X, b about
            // Y and a about Z, hence c = 50, b = -20 and a = 30.
            TalveLix.AddPath.RobotFrameToEulerAngles(frame, reference, out double c, out double b, out double a);

            Assert.Equal(50, c, 6);
            Assert.Equal(-20, b, 6);
            Assert.Equal(30, a, 6);
        }

        [Fact]
        public void RotaryExternalAxisTurnsToItsTarget()
        {
            RobotExternalAxis axis = new RobotExternalAxis { AxisNumber = 8, HardLimitMin = -360, HardLimitMax = 360 };
            axis.RailGeometries.Add(new Mesh());

            // The asserted mapping of (1, 0, 0) to (0, 1, 0) is what a +90 degree turn about world
            // Z does.
            Assert.True(axis.DoForwardKinematics(90, out Transform t));

            Point3d p = new Point3d(1, 0, 0);
            p.Transform(t);
            Assert.True(p.DistanceTo(new Point3d(0, 1, 0)) < Tolerance);
            Assert.Equal(90, axis.CurrentPosition);
        }

        [Fact]
        public void ExternalAxisPastItsLimitDoesNotMove()
        {
            RobotExternalAxis axis = new RobotExternalAxis { AxisNumber = 8, HardLimitMin = -360, HardLimitMax = 360 };
            axis.RailGeometries.Add(new Mesh());

            // 400 lies past the hard maximum of 360, so the call returns false and CurrentPosition
            // keeps its starting 0.
            Assert.False(axis.DoForwardKinematics(400, out _));
            Assert.Equal(0, axis.CurrentPosition);
        }
    }
}
