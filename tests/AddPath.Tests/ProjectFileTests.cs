using System;
using System.IO;
using System.Reflection;
using AddPathLicenseSpace;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;
using TalveLix;
using Xunit;
using LicenseType = AddPathLicenseSpace.EnumClass.AddPathLicenseType;

namespace AddPath.Tests
{
    /// <summary>
    /// The project is saved into the .3dm by the plug-in's WriteDocument (AddPath.SaveAddPathData) and read back by
    /// its ReadDocument (AddPath.LoadAddPathData), here over a memory stream as Rhino would hand them an archive.
    /// The licences are made in memory for another PC; only their type counts here. Layups are not saved here:
    /// Layup.SaveLayup calls into AddPathViewModel, whose type needs WPF.
    /// </summary>
    public class ProjectFileTests
    {
        private static TalveLix.AddPath Project(LicenseType licenseType)
        {
            var addPath = TestProject.New();
            addPath.License = new AddPathLicense("Owner", "ANOTHER-PC-0123", licenseType, DateTime.Now, DateTime.Now.AddDays(30));
            return addPath;
        }

        private static byte[] WriteDocument()
        {
            var stream = new MemoryStream();
            // Runs the plug-in's non-public WriteDocument on its singleton and the active
            // document.
            typeof(TalveLixPlugIn).GetMethod("WriteDocument", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(TalveLixPlugIn.Instance, new object[] { RhinoDoc.ActiveDoc, new BinaryArchiveWriter(stream), new FileWriteOptions() });
            // An empty array means WriteDocument wrote nothing, as when the save limit refuses.
            return stream.ToArray();
        }

        /// <summary> Reads the bytes into a fresh project that holds the robot, as the Setup tab's Load Robot installs it </summary>
        private static TalveLix.AddPath ReadDocument(byte[] data, Robot robot)
        {
            // Project makes this the current AddPath.Instance, and ReadDocument fills that
            // instance.
            var addPath = Project(LicenseType.Professional);
            addPath.WorkSpace.Robot = robot;
            typeof(TalveLixPlugIn).GetMethod("ReadDocument", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(TalveLixPlugIn.Instance, new object[] { RhinoDoc.ActiveDoc, new BinaryArchiveReader(new MemoryStream(data)), new FileReadOptions() });
            return addPath;
        }

        /// <summary>
        /// Here the load stops where LoadAddPathProject sets ShowMoldReference, whose setter calls AddPath.RedrawViews
        /// (it names AddPathViewModel, a WPF type); the settings read before that point are checked, with a robot read
        /// from a robot file in the workspace
        /// </summary>
        [Fact]
        public void ProjectIsSavedIntoTheDocumentAndReadBack()
        {
            var saved = Project(LicenseType.Professional);
            // Resets the shared save count so this single save brings it to 1.
            TalveLixPlugIn.Instance.Settings.SetInteger("SaveCount", 0);
            saved.WorkSpace.BaseNo = 2; // the Setup tab's base list is bound to BaseNo
            // Arguments are x, y, z, a, b, c, base number and name. Number 2 matches BaseNo and
            // Bases[2] checked below.
            saved.WorkSpace.SetBaseAxis(250, -40, 15, 30, 0, 0, 2, "Table");
            saved.WorkSpace.TcpZ = 185.5;
            saved.WorkSpace.MoldReferencePlane = new Plane(new Point3d(300, 100, 0), Vector3d.YAxis, -Vector3d.XAxis);

            // Loading replaces the singleton, but saved still holds its own objects, so its
            // SaveCount is checked after the read.
            var loaded = ReadDocument(WriteDocument(), KinematicsTests.DefineRobot("KUKA"));

            Assert.Equal(1, saved.SaveCount);
            Assert.Equal(2, loaded.WorkSpace.BaseNo);
            Assert.Equal("Table", loaded.WorkSpace.Bases[2].BaseName);
            Assert.True(loaded.WorkSpace.Base.CPlane.Plane.Origin.DistanceTo(new Point3d(250, -40, 15)) < 1e-9);
            Assert.Equal(185.5, loaded.WorkSpace.TcpZ);
            Assert.Equal(saved.WorkSpace.MoldReferencePlane.YAxis, loaded.WorkSpace.MoldReferencePlane.YAxis);
        }

        /// <summary> Standard and Trial licences save a project at most four times (the count is kept in the plug-in settings) </summary>
        [Theory]
        [InlineData(LicenseType.Standard, 3, true)]
        [InlineData(LicenseType.Standard, 4, false)]
        [InlineData(LicenseType.Professional, 4, true)]
        public void SaveLimitOfStandardAndTrialLicences(LicenseType licenseType, int savesSoFar, bool saves)
        {
            var addPath = Project(licenseType);
            // Four saves are already counted: Standard stops at this limit and leaves the count at
            // 4, while Professional saves and counts to 5.
            TalveLixPlugIn.Instance.Settings.SetInteger("SaveCount", savesSoFar);

            byte[] data = WriteDocument();

            Assert.Equal(saves, data.Length > 0);
            TalveLixPlugIn.Instance.Settings.TryGetInteger("SaveCount", out int count);
            Assert.Equal(saves ? savesSoFar + 1 : savesSoFar, count);
        }
    }
}
