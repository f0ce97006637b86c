using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Rhino.Geometry;
using TalveLix;
using Xunit;
using FrameType = TalveLix.EnumClass.RobotFrameType;

namespace AddPath.Tests
{
    /// <summary>
    /// Planning on a flat 200 x 100 mm plate in the world XY plane, 10 mm tape with 2 mm gaps.
    /// </summary>
    public class PlanningTests
    {
        private static Layer FlatPly(double orientation)
        {
            // Layer's constructor reads the workspace home position
            TestProject.New();

            var plate = Brep.CreateFromCornerPoints(new Point3d(0, 0, 0), new Point3d(200, 0, 0), new Point3d(200, 100, 0), new Point3d(0, 100, 0), 0.01);
            var layup = new Layup { LayupArea = plate, IsFlat = true, ZeroDirection = Plane.WorldXY, TapeWidth = 10, InterPassGap = 2 };
            layup.TessalateSurfaces();
            return new Layer(layup) { LayerOrientation = orientation };
        }

        private static Pass PassAlongY50(double overtravelPointLength) => new Pass(FlatPly(0))
        {
            PassContour = new Line(new Point3d(0, 50, 0), new Point3d(200, 50, 0)).ToNurbsCurve(),
            RunwayPointLength = 0,
            StartPointLength = 40,
            UnpinchPointLength = 50,
            CutPointLength = 120,
            EndPointLength = 190,
            OvertravelPointLength = overtravelPointLength,
            FrameDistance = 10
        };

        private static Curve[] FlatToolPaths(Layer ply)
        {
            var arguments = new object[] { null };
            var error = typeof(Layer).GetMethod("CreateFlatToolPaths", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ply, arguments);
            Assert.Equal(EnumClass.PlanningErrors.None, error);
            return (Curve[])arguments[0];
        }

        [Fact]
        public void RobotFramesFollowThePassLengths()
        {
            var pass = PassAlongY50(200);
            pass.ParentLayer.ToolTilt = 10;

            Assert.Equal(EnumClass.PlanningErrors.None, pass.GenerateRobotFrames());

            var frames = pass.RobotFramesList;
            Assert.Equal(new[] { FrameType.Approach, FrameType.RunwayStart, FrameType.LayupStart, FrameType.UnpinchFeed, FrameType.Cutting,
                FrameType.LayupEnd, FrameType.OverTravelEnd, FrameType.Retract }, frames.Select(f => f.FrameType));
            Assert.Equal(new[] { 0.0, 40, 50, 120, 190, 200 }, frames.Skip(1).Take(6).Select(f => Math.Round(f.CPlane.Plane.OriginX, 6)));
            Assert.Equal(Enumerable.Range(0, 8), frames.Select(f => f.FrameNumber));
            Assert.Equal(8, pass.FrameCount);
            // Approach and retract 25 mm (the layup's default height) along the tool axis of the runway start and the overtravel end
            Assert.True(frames.First.CPlane.Plane.Origin.DistanceTo(frames[1].CPlane.Plane.PointAt(0, 0, 25)) < 1e-6);
            Assert.True(frames.Last.CPlane.Plane.Origin.DistanceTo(frames[6].CPlane.Plane.PointAt(0, 0, 25)) < 1e-6);
            // The ply's tool tilt turns every frame about its own Y
            Assert.All(frames, f => Assert.Equal(10, f.Roty));
            var layupStart = frames.Find(f => f.FrameType == FrameType.LayupStart).CPlane.Plane;
            Assert.Equal(10, Rhino.RhinoMath.ToDegrees(Vector3d.VectorAngle(layupStart.ZAxis, Vector3d.ZAxis)), 6);
        }

        /// <summary> Moving an approach or retract slider replans them from the tilted runway start and overtravel end </summary>
        [Fact]
        public void ReplannedApproachAndRetractKeepTheToolTiltOnce()
        {
            var pass = PassAlongY50(200);
            pass.ParentLayer.ToolTilt = 10;
            pass.GenerateRobotFrames();
            Plane approach = pass.RobotFramesList.First.CPlane.Plane, retract = pass.RobotFramesList.Last.CPlane.Plane;

            pass.ReplanApproachRetract(pass.ApproachHeight, pass.ApproachAngle, pass.RetractHeight, pass.RetractAngle);

            Assert.True(approach.Origin.DistanceTo(pass.RobotFramesList.First.CPlane.Plane.Origin) < 1e-6);
            Assert.True((approach.ZAxis - pass.RobotFramesList.First.CPlane.Plane.ZAxis).Length < 1e-6);
            Assert.True(retract.Origin.DistanceTo(pass.RobotFramesList.Last.CPlane.Plane.Origin) < 1e-6);
            Assert.True((retract.ZAxis - pass.RobotFramesList.Last.CPlane.Plane.ZAxis).Length < 1e-6);
        }

        /// <summary> A pass set to travel back along itself (the pass window's return strategy 1) gets travel frames above its layup frames </summary>
        [Fact]
        public void PassReturnStrategyTravelsBackAlongThePass()
        {
            var pass = PassAlongY50(200);
            pass.ReturnStrategy = 1;

            pass.GenerateRobotFrames();

            var travel = pass.RobotFramesList.FindAll(f => f.FrameType == FrameType.Travel);
            Assert.Equal(5, travel.Count);
            Assert.True(travel.Last.CPlane.Plane.Origin.DistanceTo(new Point3d(40, 50, 25)) < 1e-6);
        }

        /// <summary> Flipping the second pass of an S-planned upper ply lays it the other way, still at the ply's height </summary>
        [Fact]
        public void FlippedPassRunsTheOtherWayAtItsPlyHeight()
        {
            var ply = FlatPly(0);
            ply.ParentLayup.EnableSPlanning = true;
            // planned: the valid flags set without the layup time estimate, which needs WPF
            foreach (object planned in new object[] { ply, ply.ParentLayup })
                planned.GetType().GetField("isValid", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(planned, true);
            var pass = new Pass(ply)
            {
                PassNumber = 1,
                InitialToolPath = new Line(new Point3d(0, 50, 0), new Point3d(200, 50, 0)).ToNurbsCurve(),
                StartPointLength = ply.ParentLayup.RunwayLength,
                UnpinchPointLength = ply.ParentLayup.RunwayLength + ply.ParentLayup.UnpinchAfterLength,
                FrameDistance = 10
            };
            ply.PassList.Add(pass);
            Assert.Equal(EnumClass.PlanningErrors.None, pass.GeneratePass());
            Assert.Equal(EnumClass.PlanningErrors.None, pass.GenerateDisplayGeometries());
            pass.OffsetForThickness(0.5);
            Assert.Equal(200, pass.RobotFramesList.Find(f => f.FrameType == FrameType.LayupStart).CPlane.Plane.OriginX, 6);

            Assert.True(pass.FlipPassDirection(true));

            Point3d start = pass.RobotFramesList.Find(f => f.FrameType == FrameType.LayupStart).CPlane.Plane.Origin;
            Assert.True(start.DistanceTo(new Point3d(0, 50, 0.5)) < 1e-6, $"layup starts at {start}");
        }

        [Fact]
        public void PlyReportsTheLargestAndSmallestDeviationOfItsPasses()
        {
            var ply = FlatPly(0);
            foreach (var (max, min) in new[] { (3.0, 0.2), (2.0, 0.5) })
            {
                var pass = new Pass(ply);
                ply.PassList.Add(pass);
                pass.MotionPathMaxDeviation = max;
                pass.MotionPathMinDeviation = min;
            }

            Assert.Equal(3, ply.MotionPathMaxDeviation);
            Assert.Equal(0.2, ply.MotionPathMinDeviation);
        }

        [Fact]
        public void RobotFramesReportALengthOffTheContour()
        {
            Assert.Equal(EnumClass.PlanningErrors.OverTravelEndPointError, PassAlongY50(250).GenerateRobotFrames());
        }

        [Fact]
        public void FlatToolPathsAtZeroDegreesRunAlongTheZeroDirection()
        {
            var paths = FlatToolPaths(FlatPly(0));

            // Centrelines 12 mm apart from the plate's edge at y = 5 while on the plate: y = 5, 17, ..., 89
            Assert.Equal(Enumerable.Range(0, 8).Select(k => 5.0 + 12 * k), paths.Select(p => Math.Round(p.PointAtStart.Y, 6)));
            Assert.All(paths, p => Assert.Equal(0, p.PointAtStart.X, 6));
            Assert.All(paths, p => Assert.Equal(200, p.PointAtEnd.X, 6));
        }

        /// <summary> A curve round a tube (36 facets, open at its ends) is extended though its march never nears a naked edge </summary>
        [Fact]
        public async Task CurveRoundATubeIsExtendedWithoutMarchingForever()
        {
            var ply = FlatPly(0);
            Point3d OnTube(int facet, double z) => new Point3d(50 * Math.Cos(facet * Math.PI / 18), 50 * Math.Sin(facet * Math.PI / 18), z);
            var tube = Brep.CreateFromLoft(Enumerable.Range(0, 36).Select(k => new Line(OnTube(k, 0), OnTube(k, 100)).ToNurbsCurve()),
                Point3d.Unset, Point3d.Unset, LoftType.Straight, true)[0];
            var curve = new Line(OnTube(0, 50), OnTube(1, 50)).ToNurbsCurve();
            var extend = typeof(Layer).GetMethod("ExtendCurveToLayupAreaEdges", BindingFlags.Instance | BindingFlags.NonPublic);

            var march = Task.Run(() => (Curve)extend.Invoke(ply, new object[] { tube, curve, ply.ExtendToEdgeMarchingDis }));

            Assert.Same(march, await Task.WhenAny(march, Task.Delay(TimeSpan.FromSeconds(60))));
            Assert.True((await march).GetLength() > curve.GetLength());
        }
    }
}
