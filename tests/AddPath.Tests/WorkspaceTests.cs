/*
 * Checks the workspace's base frames, home position and mould placement against a fresh project,
 * reading positions back from Rhino geometry. Each test builds its own state (a new project, or a
 * bare workspace), changes it through one call, then compares points to within 1e-9 or rounded
 * angles. The mould tests add breps to the active document and follow them by id, since placing
 * the mould moves document objects rather than the lists held by the Mold.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using TalveLix;
using Xunit;

namespace AddPath.Tests
{
    /// <summary>
    /// The Setup and Plan tabs' work on the workspace: base frames and home position (AddPathEnvironment, Base),
    /// and the positioning of a laminate's mould (Mold). The flat plate (GenerateFlatRectangle) ends in AddPath.RedrawViews,
    /// which names AddPathViewModel, a WPF type: it does not run here.
    /// </summary>
    public class WorkspaceTests
    {
        /// <summary>
        /// Compares by distance, so rounding noise in transformed points does not fail a test,
        /// while any real shift does.
        /// </summary>
        private static void AssertSamePoint(Point3d expected, Point3d actual)
        {
            Assert.True(expected.DistanceTo(actual) < 1e-9, $"{actual} instead of {expected}");
        }

        /// <summary>
        /// Reads the current document object for the id, so it reflects moves made after the brep
        /// was added; an id with no object gives an empty box.
        /// </summary>
        private static BoundingBox Box(Guid id) => new ObjRef(id).Object() is RhinoObject o ? o.Geometry.GetBoundingBox() : BoundingBox.Empty;

        [Fact]
        public void BaseFrameIsTurnedByTheRobotsABCAngles()
        {
            var addPath = TestProject.New();

            // The arguments are x, y, z, the three angles, the base's number and its name; true
            // means the base was accepted and selected.
            Assert.True(addPath.WorkSpace.SetBaseAxis(100, 50, 20, 30, 20, 10, 3, "Fixture"));

            Plane basePlane = addPath.WorkSpace.Base.CPlane.Plane;
            AssertSamePoint(new Point3d(100, 50, 20), basePlane.Origin);
            // Outputs come back in c, b, a order, so the assertion swaps them back to a, b, c.
            TalveLix.AddPath.RobotFrameToEulerAngles(basePlane, Plane.WorldXY, out double c, out double b, out double a);
            // Rounding to 9 decimals removes floating-point noise from the angle recovery before
            // the exact comparison.
            Assert.Equal(new[] { 30.0, 20, 10 }, new[] { a, b, c }.Select(v => Math.Round(v, 9)));
        }

        [Fact]
        public void StoredBaseIsSelectedByItsNumberWithinTheList()
        {
            var addPath = TestProject.New();
            addPath.WorkSpace.SetBaseAxis(100, 50, 20, 30, 0, 0, 3, "Fixture");
            // Stores a second base under number 1, so two numbered bases now exist.
            addPath.WorkSpace.SetBaseAxis(0, 0, 0, 0, 0, 0, 1, "");

            Assert.True(addPath.WorkSpace.SetBaseAxis(3));
            // A number equal to the list's count does not select a base and returns false.
            Assert.False(addPath.WorkSpace.SetBaseAxis(addPath.WorkSpace.Bases.Count));
            // A negative number is refused, and the asserts that follow show it leaves the
            // selection unchanged.
            Assert.False(addPath.WorkSpace.SetBaseAxis(1, 1, 1, 0, 0, 0, -1, "None"));

            // After the two refused calls, the base chosen by number 3 is still selected, with its
            // name and origin.
            Assert.Equal("Fixture", addPath.WorkSpace.BaseName);
            AssertSamePoint(new Point3d(100, 50, 20), addPath.WorkSpace.Base.CPlane.Plane.Origin);
        }

        /// <summary> When the plug-in loads, the workspace is made while AddPath.Instance is not yet set </summary>
        [Fact]
        public void FirstWorkspaceHasItsBaseWhereItsNumbersSay()
        {
            // Clearing the instance reproduces the load-time case, in which the constructor cannot
            // reach a project.
            TalveLix.AddPath.Instance = null;

            var workSpace = new AddPathEnvironment();

            // The stored numbers and the plane built from them must agree, here at (100, 100, 0).
            Assert.Equal(new[] { 100.0, 100, 0 }, new[] { workSpace.BaseX, workSpace.BaseY, workSpace.BaseZ });
            AssertSamePoint(new Point3d(100, 100, 0), workSpace.Base.CPlane.Plane.Origin);
        }

        [Fact]
        public void HomePositionGoesToThePliesWithoutAHomeOfTheirOwn()
        {
            var addPath = TestProject.New();
            var layup = new Layup();
            var ownHome = new Plane(new Point3d(0, 0, 900), Vector3d.ZAxis);
            var ply = new Layer(layup);
            var plyWithOwnHome = new Layer(layup) { UseCustomHomePosition = true, HomePosition = ownHome };
            layup.LayerList.AddRange(new[] { ply, plyWithOwnHome });
            addPath.LayupList.Add(layup);

            var home = new Plane(new Point3d(600, 0, 700), Vector3d.ZAxis);
            // Setting the workspace home updates every ply unless it has UseCustomHomePosition
            // set.
            addPath.WorkSpace.HomePosition = home;

            Assert.Equal(home.Origin, ply.HomePosition.Origin);
            Assert.Equal(ownHome.Origin, plyWithOwnHome.HomePosition.Origin);
        }

        /// <summary>
        /// A laminate's mould is moved from its reference plane to x, y, z, rz, ry, rx on a target plane (the Edit Layup
        /// window); a mould object that is also the laminate's layup area is moved once
        /// </summary>
        [Fact]
        public void MouldIsPositionedAndEachObjectMovedOnce()
        {
            TestProject.New();
            Guid mouldBody = RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(new Point3d(0, 0, -50), new Point3d(100, 0, -50), new Point3d(100, 50, -50), new Point3d(0, 50, -50), 0.01));
            Guid layupArea = RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(100, 50, 0), new Point3d(0, 50, 0), 0.01));
            var layup = new Layup { LayupAreaSurfacesGuid = new RhinoList<Guid> { layupArea } };
            Mold mould = layup.LayupMold;
            mould.MoldSurfacesGuid = new RhinoList<Guid> { mouldBody, layupArea };
            // These are copies of the geometry; the assertions read the document objects by id
            // instead.
            mould.MoldSurfaces = new RhinoList<GeometryBase> { new ObjRef(mouldBody).Brep().DuplicateGeometry(), new ObjRef(layupArea).Brep().DuplicateGeometry() };
            mould.MoldReference = Plane.WorldXY;

            // The net effect is a quarter turn about Z, then a move by (500, 200, 10): corner
            // (100, 50, 0) becomes (-50, 100, 0), then (450, 300, 10). A layup area moved twice
            // would not land there.
            mould.PositionMold(500, 200, 10, 0, 0, 90, Plane.WorldXY);

            // The body's z goes from -50 to -40, since it gets the same +10 lift.
            AssertSamePoint(new Point3d(450, 200, -40), Box(mouldBody).Min);
            AssertSamePoint(new Point3d(450, 200, 10), Box(layupArea).Min);
            AssertSamePoint(new Point3d(500, 300, 10), Box(layupArea).Max);
            AssertSamePoint(new Point3d(500, 200, 10), mould.MoldReference.Origin);
        }

        [Fact]
        public void MouldWithoutReferencePlaneStaysPut()
        {
            TestProject.New();
            Guid mouldBody = RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromCornerPoints(new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(100, 50, 0), new Point3d(0, 50, 0), 0.01));
            var layup = new Layup();
            layup.LayupMold.MoldSurfacesGuid = new RhinoList<Guid> { mouldBody };
            layup.LayupMold.MoldSurfaces = new RhinoList<GeometryBase> { new ObjRef(mouldBody).Brep().DuplicateGeometry() };
            // With an unset reference plane, PositionMold leaves the document objects where they
            // are.
            layup.LayupMold.MoldReference = Plane.Unset;

            layup.LayupMold.PositionMold(500, 200, 10, 0, 0, 90, Plane.WorldXY);

            AssertSamePoint(new Point3d(0, 0, 0), Box(mouldBody).Min);
        }
    }
}
