/*
 * Saves a tool and an external axis to files in a per-test temporary folder, loads them back and
 * checks that the definitions survive. The loaded tool is also mounted on a robot whose flange
 * points down, and the TCP derived from the tool's stored offsets is checked. Missing or foreign
 * files must give null from both loaders.
 */
using System;
using System.Drawing;
using System.IO;
using Rhino.Collections;
using Rhino.Geometry;
using TalveLix;
using Xunit;

namespace AddPath.Tests
{
    /// <summary>
    /// Tool files (.addt: RobotTool.SaveTool from the DefineTool window, RobotTool.LoadTool from the Setup tab) and
    /// external axis files (.addea: RobotExternalAxis.SaveRobotExternalAxis / LoadRobotExternalAxis from the
    /// DefineExternalAxis window and the Setup tab).
    /// </summary>
    public class ToolAndAxisFileTests : IDisposable
    {
        /// <summary>
        /// The Guid keeps each test's folder separate; Dispose deletes it with everything written.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "addpath-files-" + Guid.NewGuid())).FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary> A triangle round the point, in the XY plane </summary>
        private static Mesh Triangle(Point3d at)
        {
            var mesh = new Mesh();
            // Vertex 0 is the given point, so Vertices[0] shows where the mesh ends up after a
            // move.
            mesh.Vertices.AddRange(new[] { at, new Point3d(at.X + 10, at.Y, at.Z), new Point3d(at.X, at.Y + 10, at.Z) });
            mesh.Faces.Add(new[] { 0, 1, 2 });
            return mesh;
        }

        [Fact]
        public void LoadedToolGivesTheTcpAndSitsOnIt()
        {
            var tool = new RobotTool
            {
                ToolMeshes = new RhinoList<Mesh> { Triangle(new Point3d(0, 0, 150)) },
                ToolMeshColors = new RhinoList<Color> { Color.Gray },
                MeshCount = 1,
                TcpPlane = new Plane(new Point3d(0, 0, 150), Vector3d.ZAxis),
                XData = 0, YData = 0, ZData = 150, AData = 0, BData = 90, CData = 0,
                MinimumCutLength = 70, RunwayLength = 40
            };
            string path = Path.Combine(folder, "tool.addt");
            // The tool goes by ref, and its return value is not checked here.
            RobotTool.SaveTool(path, ref tool);
            RobotTool.LoadTool(path, out RobotTool loaded);

            var addPath = TestProject.New();
            Robot robot = addPath.WorkSpace.Robot;
            // The flange axes are X = world X and Y = world -Y, so its Z axis is X × (-Y) = world
            // -Z, pointing down.
            robot.CurrentFlangeTCP = robot.ZeroFlangeTCP = new Plane(new Point3d(800, 0, 1000), Vector3d.XAxis, -Vector3d.YAxis); // Z down
            robot.RobotTool = loaded;
            // The out values are the tool's stored X, Y, Z, A, B, C, expected as 0, 0, 150, 0, 90,
            // 0.
            addPath.WorkSpace.SetTCPFromToolDefaults(out double x, out double y, out double z, out double a, out double b, out double c);

            Assert.Equal(new[] { 0.0, 0, 150, 0, 90, 0 }, new[] { x, y, z, a, b, c });
            Assert.Equal(70, loaded.MinimumCutLength);
            // Colours are compared by ToArgb because Color equality also compares names; each
            // stored colour becomes a mesh material's diffuse colour.
            Assert.Equal(Color.Gray.ToArgb(), loaded.ToolMeshMaterials[0].Diffuse.ToArgb());
            // 150 mm along the flange Z axis, turned 90° about its Y axis; the tool's TCP and mesh follow
            Assert.True(robot.CurrentToolTCP.Origin.DistanceTo(new Point3d(800, 0, 850)) < 1e-9);
            // Turning the downward flange Z by 90° about the flange Y is expected to give world
            // +X.
            Assert.True((robot.CurrentToolTCP.ZAxis - Vector3d.XAxis).Length < 1e-9, robot.CurrentToolTCP.ZAxis.ToString());
            // Mounting moves the loaded tool itself: its TcpPlane and mesh vertex 0 land on the
            // computed TCP.
            Assert.True(loaded.TcpPlane.Origin.DistanceTo(robot.CurrentToolTCP.Origin) < 1e-9);
            Assert.True(loaded.ToolMeshes[0].Vertices[0].DistanceTo(robot.CurrentToolTCP.Origin) < 1e-9);
        }

        [Fact]
        public void MissingOrForeignFileGivesNoToolAndNoAxis()
        {
            string foreign = Path.Combine(folder, "foreign.addt");
            File.WriteAllText(foreign, "not a tool");

            RobotTool.LoadTool(Path.Combine(folder, "none.addt"), out RobotTool missingTool);
            // The same text file is used as a foreign file for both the tool loader and the axis
            // loader.
            RobotTool.LoadTool(foreign, out RobotTool foreignTool);
            RobotExternalAxis.LoadRobotExternalAxis(Path.Combine(folder, "none.addea"), out RobotExternalAxis missingAxis);
            RobotExternalAxis.LoadRobotExternalAxis(foreign, out RobotExternalAxis foreignAxis);

            Assert.Null(missingTool);
            Assert.Null(foreignTool);
            Assert.Null(missingAxis);
            Assert.Null(foreignAxis);
        }

        [Fact]
        public void ExternalAxisFileKeepsItsDefinition()
        {
            var axis = new RobotExternalAxis
            {
                AxisNumber = 8,
                ExternalAxisType = TalveLix.EnumClass.RobotExternalAxisType.HArm,
                HardLimitMin = -190, HardLimitMax = 190, SoftLimitMin = -180, SoftLimitMax = 180,
                PositionReferencePlane = new Plane(new Point3d(1500, 0, 0), Vector3d.ZAxis),
                RailGeometries = new RhinoList<Mesh> { Triangle(new Point3d(1500, 0, 500)) },
                RailGeometriesColor = new RhinoList<Color> { Color.Orange },
                BaseGeometries = new RhinoList<Mesh> { Triangle(new Point3d(1500, 0, 0)) },
                BaseGeometriesColor = new RhinoList<Color> { Color.DimGray }
            };
            string path = Path.Combine(folder, "harm.addea");

            // Unlike SaveTool, the axis save returns a bool, which must be true.
            Assert.True(RobotExternalAxis.SaveRobotExternalAxis(path, ref axis));
            RobotExternalAxis.LoadRobotExternalAxis(path, out RobotExternalAxis loaded);

            Assert.Equal(8, loaded.AxisNumber);
            Assert.Equal(TalveLix.EnumClass.RobotExternalAxisType.HArm, loaded.ExternalAxisType);
            // AxisUnits is not set above, yet the loaded H-arm axis is expected to report degrees.
            Assert.Equal(TalveLix.EnumClass.ExternalAxisUnits.deg, loaded.AxisUnits);
            Assert.Equal(new[] { -190.0, 190, -180, 180 }, new[] { loaded.HardLimitMin, loaded.HardLimitMax, loaded.SoftLimitMin, loaded.SoftLimitMax });
            Assert.Equal(new Point3d(1500, 0, 0), loaded.PositionReferencePlane.Origin);
            // The rail mesh is not moved by the save and load; its first vertex stays at (1500, 0,
            // 500).
            Assert.Equal(new Point3d(1500, 0, 500), loaded.RailGeometries[0].Vertices[0]);
            // Rail colours come back as moving-mesh materials and base colours as static-mesh
            // materials.
            Assert.Equal(Color.Orange.ToArgb(), loaded.MovingMeshDisplayMaterials[0].Diffuse.ToArgb());
            Assert.Equal(Color.DimGray.ToArgb(), loaded.StaticMeshDisplayMaterials[0].Diffuse.ToArgb());
        }
    }
}
