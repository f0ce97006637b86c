/*
 * Holds one plugin session's state: robot workspace, ordered layup list, display conduit, view
 * model and license. Other code reaches all of it through the static Instance, which must be
 * assigned before any static method runs. Document reads and writes share one dictionary layout:
 * version keys, workspace data, one entry per layup and a "Layup Count" key. Planning walks the
 * layups in list order, giving each the summed thickness of the layups stacked under it before
 * calling its PlanLayup, then redraws. Licensing locates a file, verifies it with a retry dialog
 * loop, then copies its data and recomputes the save and external-axis permissions.
 */
using AddPathLicenseSpace;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;

namespace TalveLix
{
    public partial class AddPath: IDisposable
    {
        // Private Variables
        AddPathEnvironment robotWorkSpace;
        /// <summary>
        /// Starts disabled in the constructor; the loader switches it off while rebuilding layups
        /// and back on when done.
        /// </summary>
        AddPathDisplayConduit addPathDisplayConduit;
        /// <summary>
        /// List order matters: PlanAllLayups and PlanLayup derive stacking thickness from each
        /// entry's predecessor in this list.
        /// </summary>
        RhinoList<Layup> layupList;
        /// <summary>
        /// Snapshot of the layups as they stood right after a load; it is only assigned when the
        /// user accepts loading saved layups.
        /// </summary>
        RhinoList<Layup> intialLoadedLayups;

        /// <summary>
        /// Edition
        /// </summary>
        private string edition = "";
        /// <summary>
        /// Set by AssignLicenseData to the license expiry time as text, or "N/A" for licenses
        /// without a timer.
        /// </summary>
        private string expiryDate = "";
        /// <summary>
        /// Owner
        /// </summary>
        private string owner = "";
        /// <summary>
        /// AddPath License object
        /// </summary>
        AddPathLicense license;
        /// <summary>
        /// Starts false and is only recomputed by CheckIfCanSave, which SaveAddPathData and
        /// AssignLicenseData both call.
        /// </summary>
        bool canSave;
        /// <summary>
        /// Set to true in the constructor; LoadAddPathData does nothing while it is false.
        /// </summary>
        bool canLoad;
        /// <summary>
        /// In-memory copy of the save counter; the persisted value lives in the plugin settings
        /// under "SaveCount".
        /// </summary>
        int saveCount;
        AddPathViewModel addPathViewModel;
        /// <summary>
        /// Compared by GetLicense against the plugin assembly path to pick between a folder search
        /// and a direct file read.
        /// </summary>
        string licenseLocation;
        /// <summary>
        /// Holds windows opened by the plugin; Clear only empties this list.
        /// </summary>
        RhinoList<System.Windows.Window> childrenWindows;
        /// <summary>
        /// Not created by the constructor, so it stays null until assigned through PlyColorsList.
        /// </summary>
        RhinoList<System.Drawing.Color> plyColorsList;
        /// <summary>
        /// Derived from the license type by CheckIfCanUseExternalAxis.
        /// </summary>
        bool canUseExternalAxis;

        //======== Constructior ==========//
        public AddPath()
        {
            // Every collection except plyColorsList and intialLoadedLayups is created here, so the
            // properties over them are non-null on a fresh instance.
            childrenWindows = new RhinoList<System.Windows.Window>();
            robotWorkSpace = new AddPathEnvironment();
            // Kept disabled so nothing is drawn until layups exist; LoadAddPathData turns it on
            // after rebuilding the list.
            addPathDisplayConduit = new AddPathDisplayConduit()
            {
                Enabled = false
            };
            layupList = new RhinoList<Layup>();
            canLoad = true;
        }

        #region Plug-In Information
        /// <summary>
        /// Name of the plugin
        /// </summary>
        public string PlugInName
        {
            get
            {
                return "AddPath";
            }

        }

        /// <summary>
        /// Edition of the License File ( Evaluation/Core/Standard etc.)
        /// </summary>
        public string Edition { get => edition; set => edition = value; }

        public string ExpiryDate { get => expiryDate; set => expiryDate = value; }

        /// <summary>
        /// Plugin version or license version in Major.FeatueUpdateVersion.Revision
        /// </summary>
        public string PlugInVersion
        {
            get
            {
                // Composes the four version parts; with the current values this gives "1.3.3 Alpha
                // 1".
                return string.Format("{0}.{1}.{2} {3}",MajorVersion,FeatueUpdateVersion,Revision,VersionType);
            }
        }
        /// <summary>
        /// Name of the company
        /// </summary>
        public string Company
        {
            get { return "Beltaria Oy"; }
        }

        /// <summary>
        /// Webiste of the comapny
        /// </summary>
        public string Website
        {
            get { return "www.addpath.example"; }
        }

        /// <summary>
        /// Address of the company
        /// </summary>
        public string Address
        {
            get { return "1 Example Street, Exampletown 00000"; }

        }

        /// <summary>
        /// Country where the company is located
        /// </summary>
        public string Country
        {
            get { return "Finland"; }
        }

        /// <summary>
        /// Email address of the company
        /// </summary>
        public string Email
        {
            get { return "support@addpath.example"; }
        }
      
        /// <summary>
        /// Phone Number of the company
        /// </summary>
        public string Phone
        {
            get { return "+000 00 000 0000"; }
        }
      
        /// <summary>
        /// Owner
        /// </summary>
        public string Owner { get => owner; set => owner = value; }
       
        #endregion

        /// <summary>
        /// Major version of the plugin (Breaking change)
        /// </summary>
        public int MajorVersion { get {
               // Written into every save under "MajorVersion" and read back by LoadAddPathData.
               return 1; //Major Version
            } }

        /// <summary>
        /// Minor Version of the plugin (Non-breaking major version update releases)
        /// </summary>
        public int FeatueUpdateVersion
        {
            get
            {
                // Saved under the key "FeatueUpdateVersion"; the loader looks for that exact
                // spelling, so the key must stay unchanged.
                return 3 ; //Feature Update Version
            }
        }

        /// <summary>
        /// Revision number of the plugin (Minor version releases)
        /// </summary>
        public int Revision
        {
            get
            {
                // Saved under the key "Revision".
                return 3; //Revision Version
            }
        }

        public string VersionType
        {
            get
            {
                // Saved under the key "VersionType"; the loader falls back to an empty string when
                // it is absent.
                return "Alpha 1";
            }
        }

        public AddPathDisplayConduit AddPathDisplayConduit { get => addPathDisplayConduit; set => addPathDisplayConduit = value; }
        public RhinoList<Layup> LayupList { get => layupList; set => layupList = value; }
        public RhinoList<Layup> IntialLoadedLayups { get => intialLoadedLayups; set => intialLoadedLayups = value; }
        public AddPathEnvironment WorkSpace { get => robotWorkSpace; set => robotWorkSpace = value; }
        
        /// <summary>
        /// Set the current license file of this plugin
        /// </summary>
        public AddPathLicense License
        {
            get
            {
                return license;
            }

            set
            {
                license = value;
            }
        }

        /// <summary>
        /// Writing this property also persists the value to plugin settings, so the count survives
        /// restarts and is reread by CheckIfCanSave.
        /// </summary>
        public int SaveCount
        {
            get
            {
                return saveCount;
            }

            set
            {
                saveCount = value;
                // Runs on every set, including the ++ in SaveAddPathData, so the stored count
                // always tracks the in-memory value.
                TalveLixPlugIn.Instance.Settings.SetInteger("SaveCount", value);
            }
        }

        public bool CanSave { get => canSave; set => canSave = value; }
        public bool CanLoad { get => canLoad; set => canLoad = value; }

        public string LicensePath { get => licenseLocation; set => licenseLocation = value; }
        /// <summary>
        /// Shared access point for all static methods here; they dereference it without null
        /// checks.
        /// </summary>
        public static AddPath Instance { get; set; }
        public AddPathViewModel AddPathViewModel { get => addPathViewModel; set => addPathViewModel = value; }
        public RhinoList<System.Windows.Window> OpenWindows { get => childrenWindows; set => childrenWindows = value; }
        public RhinoList<System.Drawing.Color> PlyColorsList { get => plyColorsList; set => plyColorsList = value; }
        public bool CanUseExternalAxis { get => canUseExternalAxis; set => canUseExternalAxis = value; }

        /// <summary>
        /// Open or closed interval test; for input 5, min 5 and max 10 it returns true when
        /// includeEnds is set and false otherwise.
        /// </summary>
        public static bool CheckIfInRange(double input, double min, double max, bool includeEnds)
        {
            if (!includeEnds)
                return input > min && input < max;
            else
                return input >= min && input <= max;
        }

        #region Plugin Methods
        /// <summary>
        /// Load a add-path project. (*.3dm file)
        /// Read all geometry data and save to respective classes
        /// </summary>
        public static void LoadAddPathData(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
        {
            // Skips reading entirely when loading is switched off, so the archive contents are
            // left unread.
            if (Instance.CanLoad)
            {
                try
                {
                    // The whole plugin payload is a single dictionary written by SaveAddPathData.
                    ArchivableDictionary data = archive.ReadDictionary();
                    int mv, fu, rv; string vt;
                    // Missing version keys leave -1 for the numbers and "" for the type, so files
                    // saved without them still load.
                    mv = -1;fu=-1;rv = -1; vt = "";
                    if (data.ContainsKey("MajorVersion"))
                        mv = (int)data["MajorVersion"];
                    if (data.ContainsKey("FeatueUpdateVersion"))
                        fu = (int)data["FeatueUpdateVersion"];
                    if (data.ContainsKey("Revision"))
                        rv = (int)data["Revision"];
                    if (data.ContainsKey("VersionType"))
                        vt = (string)data["VersionType"];

                    string version = string.Format("{0}.{1}.{2} {3}", mv, fu, rv, vt);
                    // Workspace is rebuilt in place through the ref argument, replacing the
                    // instance's robotWorkSpace.
                    AddPathEnvironment.LoadAddPathProject(ref data, ref Instance.robotWorkSpace);

                    if (Instance.robotWorkSpace.IsRobotLoaded)
                    {
                        // Joint or axis limits are fetched only when a robot came back from the
                        // file.
                        Instance.WorkSpace.FetchLimits();
                    }

                    // Stays 0 when the key is absent, which skips the layup prompt completely.
                    int layupCount = 0;
                    if (data.ContainsKey("Layup Count"))
                        layupCount = (int)data["Layup Count"];

                    if (layupCount>0)
                    {
                        // Layups are only restored when the user answers Yes; otherwise the
                        // current list is left untouched.
                        if (ShowMessage(layupCount.ToString()+ " layups found for this file\nDo you want to load them?", "Load Saved Layups", ShowMessageButton.YesNo, ShowMessageIcon.Question) == ShowMessageResult.Yes)
                        {
                            // Display is switched off while the list is cleared and refilled, so
                            // the conduit never draws a half-built list.
                            Instance.AddPathDisplayConduit.Enabled = false;
                            Instance.LayupList.Clear();
                            // Layups are saved under their layup numbers, which keep their gaps after a delete
                            foreach (int layupNum in data.Keys.Where(k => k.StartsWith("Layup ") && k != "Layup Count").Select(k => int.Parse(k.Substring(6))).OrderBy(n => n))
                            {
                                Layup.LoadLayup(layupNum, ref data, ref Instance.layupList);
                            }
                            Instance.AddPathDisplayConduit.Enabled = true;
                            // Copies the loaded entries into a separate list so later edits to
                            // LayupList do not change this snapshot.
                            Instance.IntialLoadedLayups = new RhinoList<Layup>(Instance.LayupList);
                        }

                    }
                }
                catch(Exception e)
                {
                    // Any failure during loading, including casts of stored values, is reported in
                    // a dialog and the load stops at that point.
                    ShowMessage(e.ToString(), "Runtime Error Occured");
                }
            }
        }

        /// <summary>
        /// Save current AddPath data to the currently active file.
        /// </summary>
        public static void SaveAddPathData(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
        {
            // Must run before the CanSave test: it reloads the persisted save count and
            // re-evaluates the permission against the current license.
            CheckIfCanSave();

            if (Instance.CanSave)
            {

                try
                {
                    // Layout matches what LoadAddPathData reads: version keys, workspace data,
                    // per-layup entries, then "Layup Count".
                    ArchivableDictionary dataDictionary = new ArchivableDictionary();
                    RhinoApp.SetCommandPromptMessage("Saving AddPath data...");
                    dataDictionary.Set("MajorVersion", Instance.MajorVersion);
                    dataDictionary.Set("FeatueUpdateVersion", Instance.FeatueUpdateVersion);
                    dataDictionary.Set("Revision",Instance.Revision);
                    dataDictionary.Set("VersionType", Instance.VersionType);
                    // Workspace data is added first; each layup is then added by Layup.SaveLayup
                    // under its own key.
                    AddPathEnvironment.SaveAddPathProject(Instance.WorkSpace, ref dataDictionary);

                    // Null entries are skipped, and the count written below skips them too, so the
                    // stored count matches the layups written.
                    foreach (Layup l in Instance.LayupList?.Where(f=>f!=null))
                    {
                        // A fresh sub-dictionary per layup keeps one layup's data from leaking
                        // into the next.
                        ArchivableDictionary layerDataDictionary = new ArchivableDictionary();
                        Layup.SaveLayup(l, ref layerDataDictionary,ref dataDictionary);
                    }

                    dataDictionary.Set("Layup Count", Instance.LayupList?.Where(f => f != null).Count() ?? 0);
                    archive.WriteDictionary(dataDictionary);
                    // Incremented only after the archive write succeeds; the setter persists it,
                    // so Standard and Trial licenses approach their save limit.
                    Instance.SaveCount++;
                    RhinoApp.SetCommandPromptMessage("AddPath data successfully saved!");
                }
                catch (Exception e)
                {
                    // On failure the counter is not incremented and the error text is shown to the
                    // user.
                    RhinoApp.SetCommandPromptMessage("Could not save AddPath data");
                    ShowMessage(e.ToString(), "Runtime Error Occured");
                }
            }
        }

        /// <summary>
        /// Resets the session to an empty state: window list emptied, planning curves dropped,
        /// fresh workspace and a new empty layup list.
        /// </summary>
        public void Clear()
        {
            OpenWindows.Clear();
            this.AddPathDisplayConduit.PlanningCurves.Clear();
            WorkSpace = new AddPathEnvironment();

            // Emptying before replacing means any code still holding the old list reference also
            // sees it empty.
            LayupList.Clear();
            LayupList = new RhinoList<Layup>();
        }

        private static void CheckIfCanSave()
        {
            // A missing setting counts as zero saves; the field is written directly so the
            // settings are not written back here.
            if(!TalveLixPlugIn.Instance.Settings.TryGetInteger("SaveCount", out int saveCount))
            {
                Instance.saveCount = 0;
            }
            else
            {
                Instance.saveCount = saveCount;
            }

            // Only Standard and Trial licenses are limited. Counts 0 through 3 still allow saving,
            // so four saves succeed and the fifth attempt is refused once the stored count reaches
            // 4.
            if (Instance.License.LicenseType == AddPathLicenseSpace.EnumClass.AddPathLicenseType.Standard || Instance.License.LicenseType == AddPathLicenseSpace.EnumClass.AddPathLicenseType.Trial)
            {
                if (Instance.saveCount > 3)
                {
                    Instance.CanSave = false;
                }
                else
                    Instance.CanSave = true;
            }
            else
                Instance.CanSave = true;
        }

        /// <summary>
        /// Thin wrappers over the Rhino dialog, used everywhere here so message display goes
        /// through one place.
        /// </summary>
        public static ShowMessageResult ShowMessage(string v1, string v2, ShowMessageButton oK, ShowMessageIcon information)
        {
           return Dialogs.ShowMessage(v1, v2, oK, information);
        }

        public static void ShowMessage(string v1, string v2 = "")
        {
            Dialogs.ShowMessage(v1, v2);
        }
        #endregion

        /// <summary>
        /// Turns view redrawing on or off for the active document; it assumes an active document
        /// exists.
        /// </summary>
        public static void ChangeRedrawToggle(bool value)
        {
            RhinoDoc.ActiveDoc.Views.RedrawEnabled = value;
        }

        /// <summary>
        /// Refreshes the conduit's draw lists first so the next redraw uses current data, even when
        /// the redraw itself is skipped.
        /// </summary>
        public static void RedrawViews()
        {
            Instance.AddPathDisplayConduit.UpdateAllLists();
            if (RhinoDoc.ActiveDoc != null)
            {
                // With no view model the null-conditional gives null, which is not equal to false,
                // so no redraw happens; the same holds while an animation runs or the view is in
                // dynamic display.
                if(Instance?.AddPathViewModel?.AnimationOn==false)
                 if (RhinoDoc.ActiveDoc.Views.ActiveView != null && RhinoDoc.ActiveDoc.Views.ActiveView.DisplayPipeline.IsDynamicDisplay == false)
                {
                    RhinoDoc.ActiveDoc.Views.Redraw();
                }
            }
        }

        /// <summary>
        /// Plans every layup in list order and stops at the first error, after showing it and
        /// switching planning off in the view model.
        /// </summary>
        public static EnumClass.PlanningErrors PlanAllLayups()
        {
            // Running total for stacked layups. With thicknesses 2, 3 and 4 where the second and
            // third are on top of their predecessor, they get 2 and 5; a layup that is not on top
            // resets the total to 0.
            double tempPreviousLayupsThickness = 0.0;
            // An empty list returns an error rather than silently succeeding.
            if (Instance.LayupList.Count == 0)
                return EnumClass.PlanningErrors.EmptyLayupList;

            for (int i = 0; i < Instance.LayupList?.Count; i++)
            {
                if(i>0)
                {
                    // The first layup never stacks: the total starts at 0 and only entries after
                    // it add their predecessor's thickness.
                    if(Instance.LayupList[i].IsOnTopOfPreviousLayup==true)
                    {
                        tempPreviousLayupsThickness += Instance.LayupList[i - 1].LayupThickness;
                    }
                    else
                    {
                        tempPreviousLayupsThickness = 0.0;
                    }
                }
                // Must be set before PlanLayup so the layup is placed on top of the material
                // beneath it.
                Instance.LayupList[i].PreviousLayupsThickness = tempPreviousLayupsThickness;
                var result = Instance.LayupList[i].PlanLayup();
                if(result!=EnumClass.PlanningErrors.None)
                {
                    EnumClass.DisplayPlanningErrors(result, Instance.LayupList[i].LayupNumber);
                    Instance.AddPathViewModel.PlanningOn = false;
                    return result;
                }
            }
            // Views are redrawn only after every layup planned without error.
            RedrawViews();
            Instance.AddPathViewModel.PlanningOn = false;
            return EnumClass.PlanningErrors.None;
        }

        /// <summary>
        /// Plans one layup found by its number, not its list position.
        /// </summary>
        public static EnumClass.PlanningErrors PlanLayup(int layupNumber)
        {
            int index = Instance.LayupList.FindIndex(l => l.LayupNumber == layupNumber);
            EnumClass.PlanningErrors result;
            if (index!=-1)
            {
                // Walks back from the layup while each entry is on top of its predecessor, summing
                // predecessor thicknesses; this reproduces the total that PlanAllLayups would give
                // at this position.
                if (Instance.LayupList[index].IsOnTopOfPreviousLayup==true && index>0)
                {
                    double tempPreviousLayupsThickness = 0.0;
                    // For thicknesses 2, 3, 4 with the second and third stacked, planning the
                    // third adds 3 and then 2, giving 5; the walk stops at index 0 or at the first
                    // entry not stacked.
                    for(int i = index;i>0 && Instance.LayupList[i].IsOnTopOfPreviousLayup==true;i--)
                    {
                        tempPreviousLayupsThickness += Instance.LayupList[i - 1].LayupThickness;
                    }
                    Instance.LayupList[index].PreviousLayupsThickness = tempPreviousLayupsThickness;
                }
                else
                {
                    // Layups not stacked, or first in the list, start from zero thickness.
                    Instance.LayupList[index].PreviousLayupsThickness = 0.0;
                }
                result= Instance.LayupList.ElementAt(index).PlanLayup();
            }
            else
                result = EnumClass.PlanningErrors.LayupNotFound;

            if (result != EnumClass.PlanningErrors.None)
            {
                EnumClass.DisplayPlanningErrors(result, layupNumber);
                Instance.AddPathViewModel.PlanningOn = false;
                return result;
            }

            RedrawViews();
            return EnumClass.PlanningErrors.None;
        }

        /// <summary>
        /// Unplans the layup with the given number and removes the view model item at the same list
        /// index; returns false when the number is not found or an exception occurs.
        /// </summary>
        public static bool ClearLayup(int layupNumber)
        {
            try
            {
                int index = Instance.LayupList.FindIndex(l => l.LayupNumber == layupNumber);
                if (index < 0)
                    return false;
                Instance.LayupList[index].UnplanLayup();
                // This uses the LayupList index, so it relies on the view model's Items following
                // the layup list order.
                Instance.AddPathViewModel.Items.RemoveAt(index);

                RedrawViews();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Empties each layup's layer list and the view model items; the layups themselves stay in
        /// LayupList.
        /// </summary>
        public static bool ClearAllLayups()
        {
            try
            {
                for (int i = 0; i < Instance.LayupList.Count; i++)
                {
                    Instance.LayupList[i].LayerList.Clear();
                }
                Instance.AddPathViewModel.Items.Clear();
                RedrawViews();
                return true;
            }
            catch(Exception e)
            {
                ShowMessage(e.ToString(), "Runtime Error Occured");
                return false;
            }
        }

        /// <summary>
        /// Returns the angle from start to end in radians, from 0 up to 2π, turned by the sign of
        /// the cross product along dirVector. With start X, end Y and dirVector Z it is π/2 (90
        /// degrees); with dirVector -Z it is 3π/2 (270 degrees).
        /// </summary>
        public static double VectorAngleAlongDirection(Vector3d start, Vector3d end, Vector3d dirVector, out double angleDegrees)
        {
            double crossing = Vector3d.Multiply(Vector3d.CrossProduct(start, end), dirVector);
            double angle = Vector3d.VectorAngle(start, end);
            // Rounding the signed value to 5 decimals keeps tiny negative noise from flipping a
            // near-0 or near-π angle to the other side.
            double angleRadians = Math.Round(crossing, 5) < 0 ? (Math.PI * 2) - angle : angle;
            angleDegrees = RhinoMath.ToDegrees(angleRadians);
            return angleRadians;
        }

        /// <summary>
        /// Convenience overload that discards the distance.
        /// </summary>
        public static BrepFace ClosestFace(Point3d testPoint, RhinoList<Brep> brepList, double tolerence)
        {
            return ClosestFace(testPoint, brepList, tolerence, out _);
        }

        /// <summary>
        /// Picks the first brep in list order whose closest point to testPoint lies within
        /// tolerance, then returns the face of that brep nearest to that closest point; later breps
        /// are not examined. Returns null, with leastDistance at double.MaxValue, when no brep is
        /// within tolerance.
        /// </summary>
        public static BrepFace ClosestFace(Point3d testPoint, RhinoList<Brep> brepList, double tolerence, out double leastDistance)
        {
            BrepFace close = null;
            leastDistance = double.MaxValue;
            double tempLeastDistance = double.MaxValue;
            foreach(var surEle in brepList)
            {
                Point3d srfPt = surEle.ClosestPoint(testPoint);
                if (srfPt.DistanceTo(testPoint) <= tolerence)
                {
                    tempLeastDistance = double.MaxValue;
                    double tempDist;
                    foreach (var face in surEle.Faces)
                    {
                        // Distance is measured from each face to the brep's closest point, not to
                        // testPoint, so the face carrying that point scores about zero.
                        face.ClosestPoint(srfPt, out double u, out double v); // find the surface U,V of the closest point to srfPt
                        Point3d target = face.PointAt(u, v);
                        tempDist = target.DistanceTo(srfPt);
                        // The <= makes a later face win a tie with an earlier one.
                        if (tempDist <= tempLeastDistance) // test to see if this is the closest so far
                        {
                            tempLeastDistance = tempDist;
                            close = face;
                        }
                    }
                    // Stops after the first brep within tolerance, even if a later brep in the
                    // list is closer.
                    break;
                }
            }
            leastDistance = tempLeastDistance;
            return close;
        }

        /// <summary>
        /// Wraps the single brep in a list so it shares the same search.
        /// </summary>
        public static BrepFace ClosestFace(Point3d testPoint, Brep brep, double tolerence)
        {

            RhinoList<Brep> brepList = new RhinoList<Brep> { brep };
            return ClosestFace(testPoint, brepList, tolerence);
        }

        /// <summary>
        /// Tries to load licensefile from given path passed in as string
        /// </summary>
        /// <param name="licensePath"></param>
        /// <param name="license"></param>
        /// <returns></returns>
        private static bool GetLicenseFileFromPath(string licensePath, out AddPathLicense license)
        {
            // Reads the license at the given path, or asks whether to browse when the file is
            // missing; returns false when the user declines or an exception is caught.
            license = null;
            try
            {
                if (File.Exists(licensePath))//File path exists
                {
                    // The read result is not checked here; the caller hands the license to
                    // VerifyLicense.
                    AddPathLicense.ReadLicenseFileSerialization(ref license, licensePath);
                }
                else//File path does not exist
                {
                    if (ShowMessage("Could not find license file at\n" + licensePath + "\nSelect license file?", "AddPath License not found", ShowMessageButton.YesNo, ShowMessageIcon.Question) != ShowMessageResult.Yes)
                        return false;
                    SelectLicenseFile(out license);
          
                }
                return true;
            }
            catch (Exception e)
            {
                ShowMessage(e.ToString(), "Runtime Error Occured");
                return false;
            }
        }

        /// <summary>
        /// Searches for a license file in the given folder
        /// </summary>
        /// <param name="licenseDirectory"></param>
        /// <param name="license"></param>
        /// <returns></returns>
        private static bool SearchForLicenseFileInFolder(string licenseDirectory, out AddPathLicense license)
        {
            license = null;
            try
            {
                // The "*.apl*" pattern searches only the top folder, and exactly one match is
                // required before the file is read.
                string[] files = Directory.GetFiles(licenseDirectory, "*.apl*", SearchOption.TopDirectoryOnly);
                string message = "";
                bool isSelected = true;
                // Zero files, several files, or one unreadable file each add a line to the message
                // and fall through to the prompt below.
                if (files.Length > 1)
                {
                    message += "More than one license files (.apl) found in plugin folder\n";
                    isSelected = false;
                }else if(files.Length==0)
                {
                    message += "No license file (.apl) found plugin\n";
                    isSelected = false;
                }
                else
                {
                    if (AddPathLicense.ReadLicenseFileSerialization(ref license, files[0]) == false)
                    {
                        message += "License file (.apl) found in the plugin directory is invalid\n";
                        isSelected = false;
                    }
                }

                if (isSelected == false)
                {
                    message += "Select appropriate license file?";
                    // Answering No keeps isSelected false, so the caller treats the license as not
                    // found.
                    if (ShowMessage(message, "AddPath OLP License", ShowMessageButton.YesNo, ShowMessageIcon.Question) == ShowMessageResult.Yes)
                        isSelected = SelectLicenseFile(out license);
                }
                return isSelected;
            }
            catch (Exception e)
            {
                ShowMessage(e.ToString(), "Runtime Error Occured");
                return false;
            }
        } 

        /// <summary>
        /// It will open a file dialog with default directory being directory of the current license file
        /// </summary>
        /// <param name="license"></param>
        public static bool SelectLicenseFile(out AddPathLicense license)
        {
            // Opens a file dialog for a .apl file; on a successful read the chosen path is stored
            // in LicensePath and persisted in plugin settings under "LicensePath".
            license = null;

            string initialPath;

            // Starts the dialog in the current license's folder when that folder exists, otherwise
            // in the plugin assembly's folder.
            if (Instance.LicensePath != "" && Directory.Exists(Path.GetDirectoryName(Instance.LicensePath)))
                initialPath = Path.GetDirectoryName(Instance.LicensePath);
            else
                initialPath = Path.GetDirectoryName(TalveLixPlugIn.Instance.Assembly.Location);

            OpenFileDialog fileDialog = new OpenFileDialog
            {
                Filter = "AddPath License (*.apl) | *.apl",
                Title = "Load AddPath OLP License",
                MultiSelect = false,
                InitialDirectory = initialPath
            };

            // Cancelling or an empty file name returns false with license still null.
            if (fileDialog.ShowOpenDialog() == false)
                return false;

            if (String.IsNullOrEmpty(fileDialog.FileName))
                return false;


            string selectedLicensePath = fileDialog.FileName;

            bool isSelected = AddPathLicense.ReadLicenseFileSerialization(ref license, selectedLicensePath);

            // The path is only remembered when the file reads successfully, so a bad pick leaves
            // the previous setting unchanged.
            if (isSelected)
            {
                Instance.LicensePath = selectedLicensePath;
                TalveLixPlugIn.Instance.Settings.SetString("LicensePath", selectedLicensePath);
            }
            return isSelected;
        }

        /// <summary>
        /// Copies the verified license into the instance and then recomputes permissions; License
        /// must be set first because both checks read Instance.License.
        /// </summary>
        private static void AssignLicenseData(AddPathLicense license)
        {
            Instance.License = license;
            Instance.Edition = AddPathLicense.LicenseTypeToString(license.LicenseType);
            Instance.Owner = license.Owner;
            // Licenses without a timer show "N/A" instead of an expiry time.
            if (license.IsOnTimer())
            {
                Instance.ExpiryDate = license.ExpiryTime.ToString();
            }
            else
                Instance.ExpiryDate = "N/A";

            CheckIfCanSave();
            CheckIfCanUseExternalAxis();
        }

        /// <summary>
        /// Allows the external axis for StandardPlus or for any license type whose enum value lies
        /// between CustomerTrial and Client_Trial inclusive, so this depends on the declared order
        /// of that enum.
        /// </summary>
        public static void CheckIfCanUseExternalAxis()
        {
            AddPathLicenseSpace.EnumClass.AddPathLicenseType lt = Instance.License.LicenseType;
            if (lt == AddPathLicenseSpace.EnumClass.AddPathLicenseType.StandardPlus || (lt >= AddPathLicenseSpace.EnumClass.AddPathLicenseType.CustomerTrial && lt <= AddPathLicenseSpace.EnumClass.AddPathLicenseType.Client_Trial))
            {
                Instance.CanUseExternalAxis = true;
            }
            else
                Instance.CanUseExternalAxis = false;
        }

        /// <summary>
        /// Tests in this order: issued for this PC, then whether the expiry check could run, then
        /// expiry itself. A passing license is assigned to the instance; a failing one offers
        /// another file and repeats the check until one passes or the user answers No.
        /// </summary>
        public static bool VerifyLicense(ref AddPathLicense license)
        {
            string text = "";
            bool status;

            if (license.IsValid == false)
            {
                text = "Selected license is not issued for this PC\n\n";
                status = false;
            }
            else if (license.ExpirationCheck == AddPathLicenseSpace.EnumClass.ExpirationCheckResult.TimeCheckFailed)
            {
                text = "Could not connect to the internet.\n\nEvaluation licenses require the user to be connected to the internet at least during license verification process.\nPlease check your Internet connection.\nContact Beltaria (support@addpath.example) if the problem persists.\n\n";
                status = false;
            }
            else if (license.ExpirationCheck == AddPathLicenseSpace.EnumClass.ExpirationCheckResult.Expired)
            {
                text = $"Selected { AddPathLicense.LicenseTypeToString(license.LicenseType).ToLower()} license has expired on {license.ExpiryTime }\n\n";
                status = false;
            }
            else status = true;

            // The location line is added in every case but only shown when the check fails.
            text += "License Location:\n" + Instance.LicensePath + "\n\n";
            text += "Select a different file?";
            if (status)
            {
                AssignLicenseData(license);
            }
            else
            {
                if (ShowMessage(text, "AddPath OLP License Error", ShowMessageButton.YesNo, ShowMessageIcon.Question) == ShowMessageResult.Yes)
                {
                    SelectLicenseFile(out license);
                    // Recursion: each new pick is verified in the same way, and its result becomes
                    // the final result.
                    return VerifyLicense(ref license);
                }
                else
                    return false;
            }

            return status;
        }

        /// <summary>
        /// Update and assign the license of the current plugin
        /// </summary>
        public static bool GetLicense()
        {
            AddPathLicense license;
            bool licenseFound;
            // LicensePath equal to the assembly location marks the default, which triggers a
            // search of the plugin folder instead of reading a specific file.
            if (Instance.LicensePath == TalveLixPlugIn.Instance.Assembly.Location)
            {
                //If the default setting is assigned to the instance.LicensePath i.e. plugin directory, AddPath will first search in the plugin folder
                licenseFound = SearchForLicenseFileInFolder(Path.GetDirectoryName(TalveLixPlugIn.Instance.Assembly.Location), out license);
                
            }
            else
            {
                licenseFound = GetLicenseFileFromPath(Instance.LicensePath, out license);
                
            }

            // Only a located license reaches verification; otherwise a failure message is shown
            // and false is returned.
            if (licenseFound)
                return VerifyLicense(ref license);
            else
            {
                ShowMessage("Could not locate suitable license file\nUnable to load AddPath OLP", "Contact support@addpath.example");
                    return false;
            }
        }

        /// <summary>
        /// Expresses plane to as an offset and rotation relative to plane from, each part rounded
        /// to 2 decimals. The translation is to's origin in from's coordinates; for from at the
        /// world origin and to at (10, 0, 5) with the same axes, this gives [10, 0, 5] and [0, 0,
        /// 0].
        /// </summary>
        public static void PlaneToPlaneTransformComponents(Plane from, Plane to, out double[] translation, out double[] rotation)
        {
            from.RemapToPlaneSpace(to.Origin, out Point3d newOrigin);
            double tx = Math.Round(newOrigin.X, 2);
            double ty = Math.Round(newOrigin.Y, 2);
            double tz = Math.Round(newOrigin.Z, 2);
            translation = new double[3] { tx, ty, tz };
            // The argument order matters: to is the rotated frame and from is the reference,
            // giving rotation values in the order C, B, A about X, Y, Z.
            RobotFrameToEulerAngles(to, from, out double rotX, out double rotY, out double rotZ);
            rotX = Math.Round(rotX, 2);
            rotY = Math.Round(rotY, 2);
            rotZ = Math.Round(rotZ, 2);
            rotation = new double[3] { rotX, rotY, rotZ };
        }

        /// <summary>
        /// Euler angles of a frame relative to a reference plane: the frame is the reference rotated by A about its Z axis,
        /// then by B about the new Y axis, then by C about the new X axis (the robot A, B, C angles)
        /// </summary>
        /// <param name="frame">Rotated frame</param>
        /// <param name="reference">Reference plane</param>
        /// <param name="rx">C, rotation about X in degrees</param>
        /// <param name="ry">B, rotation about Y in degrees</param>
        /// <param name="rz">A, rotation about Z in degrees</param>
        public static void RobotFrameToEulerAngles(Plane frame, Plane reference, out double rx, out double ry, out double rz)
        {
            // frame axes in reference coordinates: the columns of the rotation matrix
            double xx = Vector3d.Multiply(frame.XAxis, reference.XAxis), xy = Vector3d.Multiply(frame.XAxis, reference.YAxis), xz = Vector3d.Multiply(frame.XAxis, reference.ZAxis);
            // Only these entries of the rotation matrix are needed: the first column gives A and
            // B, and the third row gives C.
            double yx = Vector3d.Multiply(frame.YAxis, reference.XAxis), yy = Vector3d.Multiply(frame.YAxis, reference.YAxis), yz = Vector3d.Multiply(frame.YAxis, reference.ZAxis);
            double zz = Vector3d.Multiply(frame.ZAxis, reference.ZAxis);
            // Always non-negative, so B stays within -90 to 90 degrees.
            double cosB = Math.Sqrt(xx * xx + xy * xy);

            // The frame's X axis along reference Z equals -sin B. For a frame turned 90 degrees
            // about reference Z, xx=0, xy=1 and xz=0, so B=0, A=90 and C=0.
            ry = RhinoMath.ToDegrees(Math.Atan2(-xz, cosB));
            // Near B = ±90 degrees cos B is close to zero and the A and C formulas below would
            // divide by it in effect, so this branch switches to different matrix entries.
            if (cosB < RhinoMath.SqrtEpsilon)
            {
                // B = ±90°: A and C turn about the same axis, C is taken as 0
                rz = RhinoMath.ToDegrees(Math.Atan2(-yx, yy));
                rx = 0;
            }
            else
            {
                rz = RhinoMath.ToDegrees(Math.Atan2(xy, xx));
                // yz and zz are cos B·sin C and cos B·cos C; cos B is positive here, so atan2
                // keeps the correct quadrant.
                rx = RhinoMath.ToDegrees(Math.Atan2(yz, zz));
            }
        }

        /// <summary>
        /// Explicit interface implementation, so callers must cast to IDisposable; it empties the
        /// layup list and drops the workspace, conduit and view model references.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.layupList.Clear();
            this.robotWorkSpace = null;
            this.addPathDisplayConduit = null;
            this.addPathViewModel = null;
        }
    }
}
