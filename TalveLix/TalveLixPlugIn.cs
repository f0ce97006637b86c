/*
 * The plug-in loads at Rhino startup, checks that two dependency DLLs sit next to its own
 * assembly, creates the shared AddPath instance, and fetches a license; only after both checks
 * pass does it register the panel and event handlers and enable the display conduit. Saving and
 * loading document data are handed to AddPath. The event handlers open the panel once Rhino
 * finishes initializing, offer to switch the model to millimeters, set the Perspective view to
 * shaded and maximized, and clear AddPath state when a document closes. AddPath.Instance must be
 * created before the license lookup and before any handler runs.
 */
using AddPathLicenseSpace;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.UI;
using Rhino.PlugIns;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;

namespace TalveLix
{

    public class TalveLixPlugIn : PlugIn
    {
        public TalveLixPlugIn()
        {
            
            // Set in the constructor, so Instance.Assembly and Instance.Settings can be used later
            // in OnLoad and its helpers.
            Instance = this;
        }

        ///<summary>Gets the only instance of the AddPathPlugIn plug-in.</summary>
        public static TalveLixPlugIn Instance
        {
            get; private set;
        }

        public override PlugInLoadTime LoadTime { get { return PlugInLoadTime.AtStartup; } }

        protected override bool ShouldCallWriteDocument(FileWriteOptions options)
        {
            // The saved file gets a preview image, and returning true makes Rhino call
            // WriteDocument.
            options.IncludePreviewImage = true;
            return true;
        }
        protected override void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
        {
           AddPath.SaveAddPathData(doc, archive, options);
        }
        protected override void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
        {
            AddPath.LoadAddPathData(doc, archive, options);
        }

        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            // CheckForDependencies has already shown its own message, so ErrorNoDialog keeps a
            // second error dialog from appearing.
            if(!CheckForDependencies()) {
                return LoadReturnCode.ErrorNoDialog;
            }
            else
            {
                return LoadTalveLix();
            }
        }

        private bool CheckForDependencies()
        {
            string currentFolder = System.IO.Path.GetDirectoryName(Instance.Assembly.Location);
            string licensePath = currentFolder + "\\AddPathLicense.dll";
            string postProcessorPath = currentFolder + "\\AddPathPostProcessor.dll";

            // Only the presence of each file is checked, not whether it can be loaded.
            bool foundLicenseFile = System.IO.File.Exists(licensePath);
            bool foundPostProcessorFile = System.IO.File.Exists(postProcessorPath);

            string missingDependencies = "One or more dependency files not found, unable to load AddPath OLP\n\n";
            // Each missing file adds its own line: if only the post-processor is absent, the
            // message ends with just "AddPathPostProcessor.dll".
            if (!foundLicenseFile) missingDependencies += "AddPathLicense.dll\n";
            if (!foundPostProcessorFile) missingDependencies += "AddPathPostProcessor.dll\n";
            if (!foundLicenseFile || !foundPostProcessorFile)
            {
                AddPath.ShowMessage(missingDependencies, "AddPath Missing Dependencies");
                return false;
            }
            else
                return true;
        }

        private LoadReturnCode LoadTalveLix()
        {

            // A new AddPath is created on every load; LicensePath and GetLicense below depend on
            // it existing.
            AddPath.Instance = new AddPath();

            //searching for license path
            if (Instance.Settings.TryGetString("LicensePath", out string path))
            {
                AddPath.Instance.LicensePath = path;
            }
            else
            {
                //if license path is not found from settings, by default it'll check for it in the same folder in which TalveLix is installed
                AddPath.Instance.LicensePath = Instance.Assembly.Location;
            }

            if (!AddPath.GetLicense()) //license must be found evertime the plugin is loaded or else plugin is not loaded at all
            {
                // Returning here leaves the panel, the event handlers and the conduit
                // unregistered.
                return LoadReturnCode.ErrorNoDialog;
            }
            Type panelType = typeof(AddPathPanel);
            System.IO.Stream stream = Instance.Assembly.GetManifestResourceStream("TalveLix.EmbeddedResources.icon.ico");
            // If the embedded icon resource is missing, the panel is registered with a null image.
            Icon image = stream == null ? null : new Icon(stream, 64,32);

            Panels.RegisterPanel(Instance, panelType, "AddPath OLP", image, PanelType.PerDoc);
            // These subscriptions are added only after a successful license check.
            RhinoApp.Initialized += OnRhinoAppInitialized;//only register event handler, needed to load panel workspace automatically
            RhinoDoc.CloseDocument += CloseDoc;
            RhinoDoc.EndOpenDocument += ChangeUnitsToMillis;
            RhinoDoc.EndOpenDocumentInitialViewUpdate += ChangeViewToPerspective;
            RhinoApp.SetCommandPrompt("AddPath OLP " + AddPathLicense.LicenseTypeToString(AddPath.Instance.License.LicenseType) + " Edition loaded successfully\n");
            // The conduit is enabled last, once licensing and registration have succeeded.
            AddPath.Instance.AddPathDisplayConduit.Enabled = true;
            return LoadReturnCode.Success;
        }

        /*****************For autoloading panel in workspace*********************/
        private void OnRhinoAppInitialized(object sender, EventArgs e)
        {
            Type panelType = typeof(AddPathPanel);
            // The filter keeps every id, so if any panel is open the AddPath panel is docked as a
            // sibling of the first one; otherwise it opens on its own.
            IEnumerable<Guid> panels = Panels.GetOpenPanelIds().Where(p => true);
            if (panels.Count() > 0)
                Panels.OpenPanelAsSibling(panelType.GUID, panels.First(), true);
            else
                Panels.OpenPanel(panelType, true);

            RhinoView perspectiveView = RhinoDoc.ActiveDoc.Views.Find("Perspective", false);
            if (!(perspectiveView is null))
            {
                // Display modes are matched by lowercased English name against "shaded".
                DisplayModeDescription shadedMode = DisplayModeDescription.GetDisplayModes().ToList().Find(m => m.EnglishName.ToLower() == "shaded");
                perspectiveView.ActiveViewport.DisplayMode = shadedMode;
                perspectiveView.Maximized = true;
            }

            // The && short-circuits, so the prompt appears only when the units are not
            // millimeters; passing true scales existing geometry to the new units.
            if (RhinoDoc.ActiveDoc.ModelUnitSystem != UnitSystem.Millimeters && 
                AddPath.ShowMessage("Model units are not set to millimeters.\n" +
                                    "AddPath OLP works with millimeters as its units.\n" +
                                    "Do you want to change model units?\n" +
                                    "\nNote: This will scale the geometries appropriately as well", 
                                    "Change Model Units", ShowMessageButton.OKCancel, ShowMessageIcon.Exclamation) == ShowMessageResult.OK)
            {
                RhinoDoc.ActiveDoc.AdjustModelUnitSystem(UnitSystem.Millimeters, true);
            }
        }

        private void ChangeUnitsToMillis(object sender, DocumentOpenEventArgs e)
        {
            // Same unit check as at startup, repeated after every document finishes opening.
            if (RhinoDoc.ActiveDoc.ModelUnitSystem != UnitSystem.Millimeters && 
                AddPath.ShowMessage("Model units are not set to millimeters.\n" +
                                    "AddPath OLP works with millimeters as its units.\n" +
                                    "Do you want to change model units?\n" +
                                    "\nNote: This will scale the geometries appropriately as well", 
                                    "Change Model Units", ShowMessageButton.OKCancel, ShowMessageIcon.Exclamation) == ShowMessageResult.OK)
            {
                RhinoDoc.ActiveDoc.AdjustModelUnitSystem(UnitSystem.Millimeters, true);
            }
        }

        private void ChangeViewToPerspective(object sender, DocumentOpenEventArgs e)
        {
            RhinoView perspectiveView = RhinoDoc.ActiveDoc.Views.Find("Perspective", false);
            if (!(perspectiveView is null))
            {
                DisplayModeDescription shadedMode = DisplayModeDescription.GetDisplayModes().ToList().Find(m => m.EnglishName.ToLower() == "shaded");
                perspectiveView.ActiveViewport.DisplayMode = shadedMode;
                perspectiveView.Maximized = true;
                // Unlike the startup handler, this one also zooms to the extents of the opened
                // model.
                perspectiveView.ActiveViewport.ZoomExtents();
            }
        }

        private void CloseDoc(object sender, DocumentEventArgs e)
        {
            // The handler iterates over a copy of OpenWindows, so the loop runs over a fixed
            // snapshot even if closing a window changes the original collection.
            new RhinoList<Window>(AddPath.Instance.OpenWindows).ForEach(w => w.Close());
            // The conduit stays disabled while its curves and the AddPath state are cleared.
            AddPath.Instance.AddPathDisplayConduit.Enabled = false;
            AddPath.Instance.AddPathDisplayConduit.PlanningCurves.Clear();
            AddPath.Instance.Clear();//removes all guid ids from memory
            // It is re-enabled so it is active for the next document.
            AddPath.Instance.AddPathDisplayConduit.Enabled = true;
        }
    }
}
