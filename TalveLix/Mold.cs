using Rhino.Geometry;
using Rhino.Collections;

namespace TalveLix
{
    /// <summary>
    /// Used to adjust mold surface position relative to plane
    /// </summary>
    public class Mold
    {

        #region Properties

        /// <summary>
        /// moldSurfaces and moldSurfacesGuid are parallel lists: index i of one belongs to index i
        /// of the other. Every add or remove in this class touches both lists at the same index.
        /// </summary>
        private RhinoList<GeometryBase> moldSurfaces;
        /// <summary>
        /// Selected picked up mold surfaces/polysurface
        /// </summary>
        public RhinoList<GeometryBase> MoldSurfaces { get => moldSurfaces; set => moldSurfaces = value; }


        private RhinoList<System.Guid> moldSurfacesGuid;
        /// <summary>
        /// Guid of corresponding mold surfaces/ polysurface
        /// </summary>
        public RhinoList<System.Guid> MoldSurfacesGuid { get => moldSurfacesGuid; set => moldSurfacesGuid = value; }

        private double moldX;
        /// <summary>
        /// Mold's X axis value with respect to plane
        /// </summary>
        public double MoldX { get => moldX; set => moldX = value; }

        private double moldY;
        /// <summary>
        /// Mold's Y axis value with respect to plane
        /// </summary>
        public double MoldY { get => moldY; set => moldY = value; }

        private double moldZ;
        /// <summary>
        /// Mold's Z axis value with respect to plane
        /// </summary>
        public double MoldZ { get => moldZ; set => moldZ = value; }

        private double moldRx;
        /// <summary>
        /// Mold's X axis Orientation value with respect to plane
        /// </summary>
        public double MoldRx { get => moldRx; set => moldRx = value; }

        private double moldRy;
        /// <summary>
        /// Mold's Y axis Orientation value with respect to plane
        /// </summary>
        public double MoldRy { get => moldRy; set => moldRy = value; }

        private double moldRz;
        /// <summary>
        /// Mold's Z axis Orientation value with respect to plane
        /// </summary>
        public double MoldRz { get => moldRz; set => moldRz = value; }


        /// <summary>
        /// Starts as Plane.Unset, and PositionMold does nothing until SelectMoldReferencePlane or
        /// loading has set it. TransformMold moves it together with the mold.
        /// </summary>
        private Plane moldReference;
        /// <summary>
        /// Reference plane with respect to which the mold is oriented
        /// </summary>
        public Plane MoldReference { get => moldReference; set => moldReference = value; }

        private bool linkAxis7;
        /// <summary>
        /// Sets whether user wants to link axis 7 on 7th or 8th axis
        /// True if mold actuated by axis 7, otherwise axis 8
        /// </summary>
        public bool LinkAxis7 { get => linkAxis7; set
            {
                // Called before the field changes, so the call sees the link state as it was. It
                // also runs when the same value is assigned again and when LoadMoldData restores
                // the flag.
                AddPath.Instance.AddPathViewModel?.DoForwardKinameticsExternalAxis(7, 0);
                linkAxis7 = value;
                AddPath.RedrawViews();
            }  }

        private bool linkAxis8;
        /// <summary>
        /// Sets whether user wants to link axis 8 on 7th or 8th axis
        /// True if mold actuated by axis 8, otherwise axis 7
        /// </summary>
        public bool LinkAxis8
        {
            get => linkAxis8; set
            {
                // Same order as LinkAxis7, for external axis 8.
                AddPath.Instance.AddPathViewModel?.DoForwardKinameticsExternalAxis(8, 0);
                linkAxis8 = value;
                AddPath.RedrawViews();

            }
        }


        private bool showMold;
        /// <summary>
        /// True if Mold is shown in viewport
        /// </summary>
        public bool ShowMold { get => showMold; set => showMold = value; }

        private bool showMoldReference;
        /// <summary>
        /// True if Mold Reference is shown in viewport
        /// </summary>
        public bool ShowMoldReference { get => showMoldReference; set => showMoldReference = value; }


        /// <summary>
        /// Reference to the parent Layup of this Mold
        /// </summary>
        private Layup parentLayup;
        public Layup ParentLayup { get => parentLayup; set => parentLayup = value; }

        /// <summary>
        /// 0 = Path Plan Reference
        /// 1 = Robot
        /// 2 = External Axis 7
        /// 3 = External Axis 8
        /// 4 = BooleanMap
        /// 5 = Relative
        /// </summary>
        private int reference;

        /// <summary>
        /// Holds one of the codes 0 to 5 listed above. Nothing here checks the range.
        /// </summary>
        public int ReferenceType { get => reference; set => reference = value; }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a mold and links it to the given Layup
        /// </summary>
        /// <param name="parent"></param>
        public Mold(Layup parent)
        {
            moldReference = Plane.Unset;
            parentLayup = parent;
            moldSurfaces = new RhinoList<GeometryBase>();
            moldSurfacesGuid = new RhinoList<System.Guid>();
            moldX = moldY = moldZ = moldRx = moldRy = moldRz = 0;
            linkAxis7 = linkAxis8 = false;
            showMold = false;
            // A new mold shows its reference plane but not its surfaces.
            showMoldReference = true;
        }

        #endregion 

        #region Public Methods
        /// <summary>
        /// Sets hide all objects in MoldSurface List
        /// </summary>
        /// <param name="enableHidden">True if disabled </param>
        public void HideShowAll(bool enableHidden)
        {
            moldSurfacesGuid.ForEach(guid =>
            {
                HideShow(guid, enableHidden);
            });
        }

        /// <summary>
        /// Sets hide given mold surface 
        /// </summary>
        /// <param name="enableHidden">True if disabled </param>
        /// <param name="guid">guid ID of Mold Surface</param>
        public void HideShow(System.Guid guid, bool enableHidden)
        {
            // Unlocking comes first in both branches, so a locked surface is unlocked whether it
            // is then shown or hidden.
            Rhino.RhinoDoc.ActiveDoc.Objects.Unlock(guid, true);
            if (enableHidden == true)
            {
                Rhino.RhinoDoc.ActiveDoc.Objects.Hide(guid, true);
            }
            else
            {
                Rhino.RhinoDoc.ActiveDoc.Objects.Show(guid, true);
            }
        }

        /// <summary>
        /// Lock or unlock all mold surfaces
        /// </summary>
        /// <param name="enableLock"></param>
        public void LockUnlockAll(bool enableLock)
        {
            moldSurfacesGuid.ForEach(guid =>
             {
                 LockUnlock(guid, enableLock);
             });
        }

        /// <summary>
        /// Sets lock or unlock for given mold surface Guid
        /// </summary>
        /// <param name="guid">guid Id of Mold surface</param>
        /// <param name="enableLock"></param>
        public void LockUnlock(System.Guid guid, bool enableLock)
        {
            // Showing comes first in both branches, so a hidden surface becomes visible whether it
            // is then locked or unlocked.
            Rhino.RhinoDoc.ActiveDoc.Objects.Show(guid, true);
            if (enableLock == true)
            {
                Rhino.RhinoDoc.ActiveDoc.Objects.Lock(guid, true);
            }
            else
            {
                Rhino.RhinoDoc.ActiveDoc.Objects.Unlock(guid, true);
            }
        }

        /// <summary>
        /// Sets the position of Mold Surfaces
        /// Translates and Rotates of the given geometry respectively
        /// </summary>
        /// <param name="x">X position of mold</param>
        /// <param name="y">Y position of mold</param>
        /// <param name="z">Z position of mold</param>
        /// <param name="rx">X Orientation of mold</param>
        /// <param name="ry">Y Orientation of mold</param>
        /// <param name="rz">Z Orientation of mold</param>
        /// <param name="reference">Reference plane to translate/rotate mold position with respect to.</param>
        public void PositionMold(double x,double y,double z,double rx,double ry,double rz, Plane reference)
        {
            try
            {
                 // Returns silently when either plane is unset or invalid, or when there is no
                 // mold surface.
                 if (moldReference == Plane.Unset || !moldReference.IsValid || reference == Plane.Unset || !reference.IsValid || moldSurfaces.Count == 0 || moldSurfacesGuid.Count == 0)
                     return;
                // PointAt offsets along the reference axes. For example, x=10, y=0, z=5 puts the
                // origin 10 units along reference X and 5 along reference Z.
                Point3d origin = reference.PointAt(x, y, z);
                Plane ResultantPlane = new Plane(reference);
                Transform xformPath = Transform.Identity;
                ResultantPlane.Origin = origin;
                // Angles are in degrees. Each rotation reads the plane's current axis, so the
                // order is Z, then the new Y, then the twice-rotated X. Swapping the order gives a
                // different pose.
                ResultantPlane.Rotate(Rhino.RhinoMath.ToRadians(rz), ResultantPlane.ZAxis, ResultantPlane.Origin);
                ResultantPlane.Rotate(Rhino.RhinoMath.ToRadians(ry), ResultantPlane.YAxis, ResultantPlane.Origin);
                ResultantPlane.Rotate(Rhino.RhinoMath.ToRadians(rx), ResultantPlane.XAxis, ResultantPlane.Origin);

                // Maps the current mold reference onto the target pose. TransformMold then moves
                // MoldReference as well, so the values are absolute: calling again with the same
                // numbers and the same reference plane yields the identity.
                xformPath = Transform.PlaneToPlane(MoldReference, ResultantPlane);
                TransformMold(xformPath, true);
            }
            catch (System.Exception e)
            {
                AddPath.ShowMessage(e.ToString(), "Exception Error");
            }
        }

        /// <summary>
        /// Transforms the geometry(mold surfaces, mold reference plane) in the Layup by the given transform. 
        /// </summary>
        /// <param name="xform">Transform to be applied</param>
        /// <param name="transformDocObjects">True to transform objects inside the doc</param>
        public void TransformMold(Transform xform, bool transformDocObjects)
        {
            if (transformDocObjects)
            {
                moldSurfacesGuid.ForEach(guid =>
                {
                    // Objects that also belong to the parent layup's area, boundary or pre-planned
                    // path lists are left out of this loop. A null parentLayup throws here.
                    if(!this.parentLayup.LayupAreaSurfacesGuid.Contains(guid)
                        && !this.parentLayup.BoundaryAreaSurfacesGuid.Contains(guid)
                        && !this.parentLayup.PrePlannedToolPathsGuid.Contains(guid)
                        && guid != this.parentLayup.BoundaryAreaGuid
                        && guid != this.parentLayup.LayupAreaGuid)
                        Rhino.RhinoDoc.ActiveDoc.Objects.Transform(guid, xform, true);// Transforms in Doc if in doc
                });
                
                parentLayup.TransformLayup(xform, new RhinoList<System.Guid>());
            }
            else
                parentLayup.TransformLayup(xform);

            // Runs on both paths, so the reference plane and the stored geometry follow the mold
            // whether or not doc objects were moved.
            moldReference.Transform(xform);
            // Entries may be null (see SelectMoldObjects), hence the null check.
            moldSurfaces.ForEach(m => m?.Transform(xform)); // Transforms not in rhino planning area .

        }


        /// <summary>
        /// Lets the user select the objects that make up the mold and adds them to the mold geometry list.
        /// </summary>
        /// <param name="selectedObjectIds">Guids of the newly added objects</param>
        /// <param name="selectedObjectNames">Names of the newly added objects</param>
        /// <returns>True on success</returns>
        public bool SelectMoldObjects(out RhinoList<System.Guid> selectedObjectIds, out RhinoList<string> selectedObjectNames)
        {
            selectedObjectIds = new RhinoList<System.Guid>();
            selectedObjectNames = new RhinoList<string>();
            try
            {
                Rhino.Input.Custom.GetObject getObject = new Rhino.Input.Custom.GetObject { GroupSelect = true };
                getObject.SetCommandPrompt("Select objects that belong to the mould and press Enter");
                // At least one object is required, with no upper limit. A cancel or any other
                // result returns false with both outputs empty.
                if (getObject.GetMultiple(1, 0) != Rhino.Input.GetResult.Object)
                {
                    return false;
                }
                foreach (Rhino.DocObjects.ObjRef objRef in getObject.Objects())
                {
                    // An object already in the mold is skipped, so selecting it again adds no
                    // duplicate.
                    if (moldSurfacesGuid.Contains(objRef.ObjectId))
                    {
                        continue;
                    }
                    string name = objRef.Object().Name;
                    moldSurfacesGuid.Add(objRef.ObjectId);
                    // A Brep is preferred. An object that is neither a Brep nor a Mesh adds a null
                    // entry, which keeps this list aligned with the guid list.
                    moldSurfaces.Add((GeometryBase)objRef.Brep() ?? objRef.Mesh());
                    objRef.Object().Highlight(true);
                    selectedObjectIds.Add(objRef.ObjectId);
                    // An unnamed object is numbered from the guid count after the add. For
                    // example, the third mold object becomes "Mold Obj. 3".
                    selectedObjectNames.Add(string.IsNullOrWhiteSpace(name) ? string.Format("Mold Obj. {0}", moldSurfacesGuid.Count) : name);
                }
                return true;
            }
            catch (System.Exception e)
            {
                AddPath.ShowMessage(e.ToString(), "Runtime Error Occured");
                return false;
            }
        }

        /// <summary>
        /// Removes the the object corresponding to given Guid from mold Geometry list.
        /// </summary>
        /// <param name="objectID"></param>
        public bool RemoveMoldObject(System.Guid objectID)
        {
            try
            {
                // An unknown guid gives -1. RemoveAt then throws, and the catch reports it and
                // returns false.
                int index = moldSurfacesGuid.FindIndex(m => m == objectID);
                Rhino.DocObjects.ObjRef o = new Rhino.DocObjects.ObjRef(objectID);//store guid as rhino obj
                // Both lists lose the same index, so they stay aligned. This happens before the
                // doc object is checked, so an object already deleted in the viewport is still
                // dropped from the mold.
                moldSurfacesGuid.RemoveAt(index);
                moldSurfaces.RemoveAt(index);
                if (o.Object() == null)
                {
                    return true; // if the user manually deleted the object in viewport then return true
                }
                o.Object().Highlight(false);
                Rhino.RhinoDoc.ActiveDoc.Objects.Unlock(objectID, true);
                Rhino.RhinoDoc.ActiveDoc.Objects.Show(objectID, true);
                AddPath.RedrawViews();
                return true;
            }
            catch (System.Exception e)
            {
                AddPath.ShowMessage(e.ToString(), "Runtime Error Occured");
                return false;
            }
        }

        /// <summary>
        /// Cleas Mold Surface List and unhides mold surfaces in doc.
        /// </summary>
        /// <returns>True on success</returns>
        public bool ClearMoldObjects()
        {
            try
            {
                // Objects no longer in the document are only dropped from the lists.
                foreach (var guid in MoldSurfacesGuid)
                {
                    Rhino.DocObjects.ObjRef o = new Rhino.DocObjects.ObjRef(guid);//store guid as rhino obj
                    if (o.Object() != null)
                    {
                        o.Object()?.Highlight(false);
                        Rhino.RhinoDoc.ActiveDoc.Objects.Unlock(guid, true);
                        Rhino.RhinoDoc.ActiveDoc.Objects.Show(guid, true);
                    }
                }
                AddPath.RedrawViews();
                // Cleared after the loop, because the loop enumerates MoldSurfacesGuid and
                // clearing it inside would change the collection being enumerated.
                moldSurfacesGuid.Clear();
                moldSurfaces.Clear();
                return true;
            }
            catch (System.Exception e)
            {
                AddPath.ShowMessage(e.ToString(), "Runtime Error Occured");
                return false; //error return
            }
        }

        /// <summary>
        /// Select three points to make up mold reference plane
        /// </summary>
        /// <param name="originPrompt">Mold reference plane Origin Point prompt on command line</param>
        /// <param name="xAxisPrompt">Mold reference plane X Axis prompt on command line</param>
        /// <param name="yAxisPrompt">Mold reference plane Y Axis prompt on command line</param>
        /// <returns>True = ok,  False = cance</returns>
        public bool SelectMoldReferencePlane(string originPrompt,string xAxisPrompt, string yAxisPrompt)
        {
            Rhino.Input.Custom.GetPoint originPoint = new Rhino.Input.Custom.GetPoint();
            originPoint.SetCommandPrompt(originPrompt);
            // Only the origin comes from this point. The two axis lines give directions only, so
            // their start points can lie anywhere.
            if (originPoint.Get() != Rhino.Input.GetResult.Point)
                return false;

            Point3d originP = originPoint.Point();
            originPoint.Dispose();

            Vector3d xAxis, yAxis, zAxis;
            // Zero-length lines are refused, so Unitize below always gets a non-zero vector.
            Rhino.Input.Custom.GetLine getAxisLine = new Rhino.Input.Custom.GetLine
            {
                FirstPointPrompt = "Select start point of mold reference X axis, Press ESC to cancel",
                AcceptZeroLengthLine = false,
                FeedbackColor = System.Drawing.Color.Crimson,
                SecondPointPrompt = xAxisPrompt
            };
            Line xAxisLine;
            if (getAxisLine.Get(out xAxisLine) != Rhino.Commands.Result.Success)
                return false;

            xAxis = new Vector3d(xAxisLine.To) - new Vector3d(xAxisLine.From);
            xAxis.Unitize();

            
            getAxisLine.FirstPointPrompt = "Select start point of mold reference Y axis, Press ESC to cancel";
            getAxisLine.SecondPointPrompt = yAxisPrompt;
            getAxisLine.FeedbackColor = System.Drawing.Color.ForestGreen;
            Line yAxisLine;
            if (getAxisLine.Get(out yAxisLine) != Rhino.Commands.Result.Success)
                return false;

            yAxis = new Vector3d(yAxisLine.To) - new Vector3d(yAxisLine.From);
            yAxis.Unitize();

            // Uses the default angle tolerance, so nearly perpendicular picks pass. Y is used as
            // picked and is not corrected against X.
            if(!yAxis.IsPerpendicularTo(xAxis))
            {
                AddPath.ShowMessage("Selected X and Y axes are not perpendicular to each other", "Failure");
                return false;
            }
            
            // The plane is right-handed: X=(1,0,0) and Y=(0,1,0) give Z=(0,0,1).
            zAxis = Vector3d.CrossProduct(xAxis, yAxis);
            zAxis.Unitize();

            MoldReference = new Plane()
            {
                Origin = originP,
                XAxis = xAxis,
                YAxis = yAxis,
                ZAxis = zAxis
            };

            getAxisLine.Dispose();
            return true;
        }

        /// <summary>
        /// Creates dictionary of objects from layerList
        /// </summary>
        /// <param name="mold">mold to save Data</param>
        /// <param name="moldDict">mold data stored in dictionary</param>        
        /// <param name="layupDict">dictioanry of layup data</param>
        public static void SaveMoldData(Mold mold, ref Rhino.Collections.ArchivableDictionary moldDict, ref Rhino.Collections.ArchivableDictionary layupDict)
        {
            // These key strings are the stored format and LoadMoldData reads the same names. A key
            // renamed on one side only is skipped on load, and the mold keeps its current value.
            moldDict.Set("LinkAxis7", mold.LinkAxis7);
            moldDict.Set("LinkAxis8", mold.LinkAxis8);
            moldDict.Set("MoldReference", mold.MoldReference);
            moldDict.Set("ReferenceType", mold.ReferenceType);
            moldDict.Set("MoldX", mold.MoldX);
            moldDict.Set("MoldY", mold.MoldY);
            moldDict.Set("MoldZ", mold.MoldZ);
            moldDict.Set("MoldRx", mold.MoldRx);
            moldDict.Set("MoldRy", mold.MoldRy);
            moldDict.Set("MoldRz", mold.MoldRz);
            moldDict.Set("ShowMold", mold.ShowMold);
            moldDict.Set("ShowMoldReference", mold.ShowMoldReference);
            moldDict.Set("Count", mold.MoldSurfaces.Count);
            for (int j = 0; j < mold.MoldSurfaces.Count; j++)
            {
                // Entries go under indexed keys: "MoldSurfaces0", "MoldSurfaces1" and so on.
                moldDict.Set("MoldSurfaces" + j.ToString(), mold.MoldSurfaces[j]);
            }
            moldDict.Set("Count", mold.MoldSurfacesGuid.Count);
           
            for (int j = 0; j < mold.MoldSurfacesGuid.Count; j++)
            {
                moldDict.Set("MoldSurfacesGuid" + j.ToString(), mold.MoldSurfacesGuid[j]);
            }
            layupDict.Set("LayupMold", moldDict);
        }

        /// <summary>
        /// Reads dictionary of mold.
        /// </summary>
        /// <param name="layupDict">layup archived dictionary holding the mold data</param>
        /// <param name="parentLayup">layup whose mold is filled</param>
        public static void LoadMoldData(ref Rhino.Collections.ArchivableDictionary layupDict, ref Layup parentLayup)
        {
            Rhino.Collections.ArchivableDictionary emptyDict = new Rhino.Collections.ArchivableDictionary();
            string dictKey = "LayupMold";

            Rhino.Collections.ArchivableDictionary moldDict = layupDict.GetDictionary(dictKey , emptyDict);
            // GetDictionary returns the passed default object itself when the key is missing. This
            // reference comparison therefore detects a layup saved without a mold, and in that
            // case nothing changes.
            if (moldDict != emptyDict)
            {
                // Fills the mold already on the layup. Each key missing from the dictionary leaves
                // that value as it was.
                Mold moldReference = parentLayup.LayupMold;
                dictKey = "LinkAxis7";
                // Assigned through the property, so the setter's forward-kinematics call and the
                // redraw also run during loading.
                if (moldDict.ContainsKey(dictKey))
                    moldReference.LinkAxis7 = (bool)moldDict[dictKey];
            
                dictKey = "LinkAxis8";
                if (moldDict.ContainsKey(dictKey))
                    moldReference.LinkAxis8 = (bool)moldDict[dictKey];

                dictKey = "MoldReference";
                if (moldDict.ContainsKey(dictKey))
                    moldReference.MoldReference = (Plane)moldDict[dictKey];

                dictKey = "ReferenceType";
                if (moldDict.ContainsKey(dictKey))
                    moldReference.ReferenceType = (int)moldDict[dictKey];

                dictKey = "MoldX";
                if (moldDict.ContainsKey(dictKey))
                    moldReference.MoldX = (double)moldDict[dictKey];

                dictKey = "MoldY";
                if (moldDict.ContainsKey(dictKey))
                    moldReference.MoldY = (double)moldDict[dictKey];

                dictKey = "MoldZ";
                if (moldDict.ContainsKey(dictKey))
                    moldReference.MoldZ = (double)moldDict[dictKey];

                dictKey = "MoldRx";
                if (moldDict.ContainsKey(dictKey))
                    moldReference.MoldRx = (double)moldDict[dictKey];

                dictKey = "MoldRy";
                if (moldDict.ContainsKey(dictKey))
                    moldReference.MoldRy = (double)moldDict[dictKey];

                dictKey = "MoldRz";
                if (moldDict.ContainsKey(dictKey))
                    moldReference.MoldRz = (double)moldDict[dictKey];

                dictKey = "ShowMold";
                if (moldDict.ContainsKey(dictKey))
                    moldReference.ShowMold = (bool)moldDict[dictKey];

                dictKey = "ShowMoldReference";
                if (moldDict.ContainsKey(dictKey))
                    moldReference.ShowMoldReference = (bool)moldDict[dictKey];

                int total = 0;
                // Emptied only when a mold dictionary exists, so the loaded entries replace the
                // lists rather than append to them.
                moldReference.MoldSurfaces.Clear();
                moldReference.MoldSurfacesGuid.Clear();

                dictKey = "Count";
                if (moldDict.ContainsKey(dictKey))
                    total = (int)moldDict[dictKey];
                for (int j = 0; j < total; j++)
                {
                    dictKey = "MoldSurfaces" + j.ToString();
                    // An index missing from the dictionary is skipped, not filled.
                    if (moldDict.ContainsKey(dictKey))
                        moldReference.MoldSurfaces.Add((GeometryBase)moldDict[dictKey]);
                }

                total = 0;
                dictKey = "Count";
                if (moldDict.ContainsKey(dictKey))
                    total = (int)moldDict[dictKey];
                for (int j = 0; j < total; j++)
                {
                    dictKey = "MoldSurfacesGuid" + j.ToString();
                    if (moldDict.ContainsKey(dictKey))
                        moldReference.MoldSurfacesGuid.Add((System.Guid)moldDict[dictKey]);
                }
            }
        }
        #endregion

    }
}
