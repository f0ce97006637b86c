/*
 * Models one external axis of a robot cell in Rhino: a linear track moved in mm, or a rotary axis
 * (Mandrel or HArm) turned in degrees. It holds the axis's reference planes, its limits, and two
 * mesh sets: static base meshes and moving rail meshes. Interactive Select methods fill the meshes
 * and planes from user picks. SetAxisLocation places the whole assembly in the scene.
 * DoForwardKinematics turns a target axis value into a transform and applies it through MoveAxis,
 * which for a track also moves the parent robot's root. DoInverseKinematics works the other way,
 * finding the axis value that reaches a target plane and writing it into the pose's E1 or E2 list.
 * Fields without NonSerialized are stored in files through BinaryFormatter, and the rest is
 * runtime state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.Collections;
using System.Drawing;
using Rhino.Runtime;
using Rhino.Display;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using TalveLix;

namespace TalveLix
{
  /// <summary>
  /// BinaryFormatter writes only the fields not marked NonSerialized, and on load it does not run
  /// the constructor, so every NonSerialized field comes back as 0, false or null.
  /// </summary>
  [Serializable]
  public class RobotExternalAxis
  {
    /// <summary>
    /// 7 makes inverse kinematics write pose E1 and check the mold's LinkAxis7 flag. Any other
    /// number writes E2, and 8 checks LinkAxis8.
    /// </summary>
    private int axisNumber;
    private EnumClass.ExternalAxisUnits axisUnits;
    private EnumClass.RobotExternalAxisType externalAxisType;
    /// <summary>
    /// Moved only as part of the whole assembly, and used as the source plane when SetAxisLocation
    /// places the assembly.
    /// </summary>
    private Plane axisOriginPlane;
    /// <summary>
    /// For a track, its X axis is the travel direction. For a rotary axis, its Z axis is the
    /// rotation axis and its X axis marks the zero angle. Axis motion leaves it unchanged, so every
    /// move is measured against the same frame.
    /// </summary>
    private Plane positionReferencePlane;
    /// <summary>
    /// For a track, this plane rides along with the axis, and the parent robot is re-rooted on it
    /// after each move.
    /// </summary>
    private Plane robotRootPlane;
    private double hardLimitMin;
    private double hardLimitMax;
    private double softLimitMin;
    private double softLimitMax;
    /// <summary>
    /// Moving meshes in their current axis position. MoveAxis transforms them and leaves the static
    /// base meshes alone.
    /// </summary>
    private RhinoList<Mesh> railGeometries;
    /// <summary>
    /// Copies of the moving meshes as they were when selected. Only whole-assembly moves transform
    /// them; axis motion does not.
    /// </summary>
    private RhinoList<Mesh> zeroPositionMesh;
    /// <summary>
    /// Matched to railGeometries by index. GenerateDisplayMaterials makes one material per color.
    /// </summary>
    private RhinoList<Color> railGeometriesColor;

    private RhinoList<Mesh> baseGeometries;
    private RhinoList<Color> baseGeometriesColor;
    /// <summary>
    /// The six PosX to PosC values keep the last location given to SetAxisLocation and are written
    /// only after that move succeeds.
    /// </summary>
    private double posX;
    private double posY;
    private double posZ;
    private double posA;
    private double posB;
    private double posC;

    /// <summary>
    /// Must be set before a linear track can move, because MoveAxis returns false on a track while
    /// this is null.
    /// </summary>
    [NonSerialized]
    private Robot parentRobot;
    [NonSerialized]
    private double currentPosition;
    [NonSerialized]
    private bool isEnabled;
    [NonSerialized]
    private bool isVisible;
    [NonSerialized]
    private bool showPlanes;
    [NonSerialized]
    private EnumClass.AxisState axisState;
    [NonSerialized]
    private RhinoList<DisplayMaterial> staticMeshDisplayMaterials;
    [NonSerialized]
    private RhinoList<DisplayMaterial> movingMeshDisplayMaterials;
    [NonSerialized]
    private bool isValid;
    /// <summary>
    /// Angle in degrees that turns the position reference plane about its own Z before inverse
    /// kinematics takes the zero direction from its X axis.
    /// </summary>
    [NonSerialized]
    private double zeroReferenceBias;
    /// <summary>
    /// The constructor does not set this range, so both bounds start at 0. Until they are set,
    /// linear inverse kinematics clamps every motion to 0.
    /// </summary>
    [NonSerialized]
    private double linearIKRangeMin;
    [NonSerialized]
    private double linearIKRangeMax;
    [NonSerialized]
    private double startingPosition;
    [NonSerialized]
    private bool fixTCPWhenJog;
    [NonSerialized]
    private double axisSpeed;
    [NonSerialized]
    private double axisAcceleration;
    [NonSerialized]
    private Mesh combinedStaticMesh;
    [NonSerialized]
    private Mesh combinedMovingMesh;
    [NonSerialized]
    private EnumClass.RotaryExternalAxisIKPreference iKPreference;

    /// <summary>
    /// Order matters here. ExternalAxisType is derived from axisNumber, and its setter also sets
    /// AxisUnits, so the type must be assigned after the number and before the max limits. Because
    /// axisNumber is 7 at that point, the type is LinearTrack, the units are mm and both max limits
    /// are 9999. A rotary type would give 360.
    /// </summary>
    public RobotExternalAxis()
    {
      AxisOriginPlane = Plane.WorldXY;
      PositionReferencePlane = Plane.WorldXY;
      RobotRootPlane = Plane.WorldXY;
      SoftLimitMin = HardLimitMin = 0;
      RailGeometries = new RhinoList<Mesh>();
      BaseGeometries = new RhinoList<Mesh>();
      RailGeometriesColor = new RhinoList<Color>();
      BaseGeometriesColor = new RhinoList<Color>();
      CurrentPosition = 0;
      parentRobot = null;
      axisNumber = 7;
      ExternalAxisType = axisNumber > 7 ? EnumClass.RobotExternalAxisType.Mandrel : EnumClass.RobotExternalAxisType.LinearTrack;
      // Chained assignment: HardLimitMax is set first, then SoftLimitMax is given the same value.
      SoftLimitMax = HardLimitMax = (ExternalAxisType == EnumClass.RobotExternalAxisType.LinearTrack) ? 9999 : 360;
      showPlanes = false;
      isVisible = true;
      isEnabled = false;
      zeroPositionMesh = new RhinoList<Mesh>();
      axisState = EnumClass.AxisState.Normal;
      zeroReferenceBias = 0;
      isValid = false;
      startingPosition = 0;
      fixTCPWhenJog = false;
      axisSpeed = 30;
      axisAcceleration = 100;
      combinedStaticMesh = new Mesh();
      combinedMovingMesh = new Mesh();
      iKPreference = EnumClass.RotaryExternalAxisIKPreference.ShortestDistance;
    }

    #region getter setter functions
    public Plane AxisOriginPlane
    {
      get { return axisOriginPlane; }
      set { axisOriginPlane = value; }
    }

    public Plane PositionReferencePlane
    {
      get { return positionReferencePlane; }
      set { positionReferencePlane = value; }
    }

    public Plane RobotRootPlane
    {
      get { return robotRootPlane; }
      set { robotRootPlane = value; }
    }

    public double HardLimitMin
    {
      get { return hardLimitMin; }
      set { hardLimitMin = value; }
    }

    public double HardLimitMax
    {
      get { return hardLimitMax; }
      set { hardLimitMax = value; }
    }

    public double SoftLimitMin
    {
      get { return softLimitMin; }
      set { softLimitMin = value; }
    }

    public double SoftLimitMax
    {
      get { return softLimitMax; }
      set { softLimitMax = value; }
    }

    public RhinoList<Mesh> RailGeometries
    {
      get { return railGeometries; }
      set { railGeometries = value; }
    }

    public RhinoList<Color> RailGeometriesColor
    {
      get { return railGeometriesColor; }
      set { railGeometriesColor = value; }
    }

    public RhinoList<Mesh> BaseGeometries
    {
      get { return baseGeometries; }
      set { baseGeometries = value; }
    }

    public RhinoList<Color> BaseGeometriesColor
    {
      get { return baseGeometriesColor; }
      set { baseGeometriesColor = value; }
    }
    
    public double CurrentPosition // units correspond to what is specified by Robot.cs
    {
      get { return currentPosition; }
      set { currentPosition = value; }
    }

    public Robot ParentRobot
    {
      get { return parentRobot; }
      set { parentRobot = value;}
    }

    public int AxisNumber
    {
      get { return axisNumber; }
      set 
      { 
        axisNumber = value;
        // Switching to 8 turns a linear track into a Mandrel, which through the type setter also
        // switches units to degrees. Setting 7 again does not turn it back into a track.
        if (axisNumber == 8 && ExternalAxisType == EnumClass.RobotExternalAxisType.LinearTrack)
          ExternalAxisType = EnumClass.RobotExternalAxisType.Mandrel;
      }
    }

    public EnumClass.RobotExternalAxisType ExternalAxisType
    {
      get{ return externalAxisType;}
      // The units always follow the type: mm for LinearTrack and degrees for every other type. Any
      // AxisUnits value set earlier is overwritten.
      set { externalAxisType = value;
        if (value == EnumClass.RobotExternalAxisType.LinearTrack)
          AxisUnits = EnumClass.ExternalAxisUnits.mm;
        else
          AxisUnits = EnumClass.ExternalAxisUnits.deg;
      }
    }

    public EnumClass.ExternalAxisUnits AxisUnits
    {
      get { return axisUnits; }
      set { axisUnits = value; }
    }

    public bool IsEnabled
    {
      get { return isEnabled; }
      set { isEnabled = value; }
    }

    public bool IsVisible
    {
      get { return isVisible; }
      set { isVisible = value; }
    }

    public bool ShowPlanes
    {
      get { return showPlanes; }
      set { showPlanes = value; }
    }

    public double PosX
    {
      get { return posX; }
      set { posX = value; }
    }

    public double PosY
    {
      get { return posY; }
      set { posY = value; }
    }

    public double PosZ
    {
      get { return posZ; }
      set { posZ = value; }
    }

    public double PosA
    {
      get { return posA; }
      set{posA = value;}
    }

    public double PosB
    {
      get { return posB; }
      set { posB = value; }
    }

    public double PosC
    {
      get { return posC; }
      set { posC = value; }
    }

    public RhinoList<DisplayMaterial> StaticMeshDisplayMaterials
    {
      get { return staticMeshDisplayMaterials; }
      set { staticMeshDisplayMaterials = value; }
    }

    public RhinoList<DisplayMaterial> MovingMeshDisplayMaterials
    {
      get { return movingMeshDisplayMaterials; }
      set { movingMeshDisplayMaterials = value; }
    }

    public EnumClass.AxisState AxisState
    {
      get { return axisState; }
      set { axisState = value; }
    }

    public bool IsValid
    {
      get { return isValid; }
      set { isValid = value; }
    }

    public double ZeroReferenceBias
    {
      get { return zeroReferenceBias; }
      set { zeroReferenceBias = value; }
    }

    public double LinearIKRangeMin
    {
      get { return linearIKRangeMin; }
      // When the max is positive, the min is held at least 1 below it. For example, with max 500,
      // setting min to 600 stores 499. When the max is 0 or less, any value is accepted.
      set { linearIKRangeMin = (linearIKRangeMax > 0) ? Math.Min(value, linearIKRangeMax-1) : value; }
    }

    public double LinearIKRangeMax
    {
      get{return linearIKRangeMax;}
      // When the min is positive, the max is held at least 1 above it. Setting the bounds in
      // different orders gives different results: from 0/0, min 100 then max 50 gives max 101, but
      // max 50 then min 100 gives min 49.
      set { linearIKRangeMax = (linearIKRangeMin > 0 ) ? Math.Max(value, linearIKRangeMin+1) : value; }
    }

    public double StartingPosition
    {
      get { return startingPosition; }
      set { startingPosition = value; }
    }

    public bool FixTCPWhenJog
    {
      get { return fixTCPWhenJog; }
      set { fixTCPWhenJog = value; }
    }
    public double AxisSpeed
    {
      get { return axisSpeed; }
      // Clamped to the range 1 to 100. For example, 250 stores 100 and 0 stores 1. The same rule
      // applies to acceleration.
      set { axisSpeed = Math.Min(value, 100); axisSpeed = Math.Max(axisSpeed, 1); }
    }

    public double AxisAcceleration
    {
      get { return axisAcceleration; }
      set { axisAcceleration = Math.Min(value, 100); axisAcceleration = Math.Max(axisAcceleration, 1); }
    }

    public Mesh CombinedStaticMesh
    {
      get { return combinedStaticMesh; }
      set { combinedStaticMesh = value; }
    }

    public Mesh CombinedMovingMesh
    {
      get{return combinedMovingMesh;}
      set{combinedMovingMesh = value;}
    }

    public EnumClass.RotaryExternalAxisIKPreference IKPreference
    {
      get { return iKPreference; }
      set { iKPreference = value; }
    }
    #endregion

    /// <summary>
    /// Planes, limits and the parent robot are copied. The base mesh list, the color lists and the
    /// material lists are shared with the source by reference. The rail meshes are duplicated, so
    /// this axis moves its own copies. Enabled state, IK range, zero bias, speed, acceleration and
    /// the combined meshes keep this object's values.
    /// </summary>
    public void CopyFrom( RobotExternalAxis source )
    {
      AxisNumber = source.AxisNumber;
      // Assigned after AxisNumber, so the source type and its units replace any Mandrel switch
      // that the AxisNumber setter made.
      ExternalAxisType = source.ExternalAxisType;
      CurrentPosition = source.CurrentPosition;
      BaseGeometries = source.BaseGeometries;
      BaseGeometriesColor = source.BaseGeometriesColor;
      RailGeometriesColor = source.RailGeometriesColor;
      MovingMeshDisplayMaterials = source.MovingMeshDisplayMaterials;
      StaticMeshDisplayMaterials = source.StaticMeshDisplayMaterials;
      AxisOriginPlane = source.AxisOriginPlane;
      PositionReferencePlane = source.PositionReferencePlane;
      RobotRootPlane = source.RobotRootPlane;
      ParentRobot = source.ParentRobot;
      SoftLimitMin = source.SoftLimitMin;
      SoftLimitMax = source.SoftLimitMax;
      HardLimitMin = source.HardLimitMin;
      HardLimitMax = source.HardLimitMax;
      zeroPositionMesh.Clear();
      // Duplicated twice: the zero-position set is a copy of the source's current rail meshes, and
      // the working rail set is a further copy of that.
      zeroPositionMesh.AddRange(source.RailGeometries.Select(m=>m.DuplicateMesh()));
      railGeometries.Clear();
      foreach(var m in zeroPositionMesh)
        railGeometries.Add(m.DuplicateMesh());

      // Marked invalid, so inverse kinematics leaves the axis value unchanged until IsValid is set
      // true again.
      isValid = false;
    }

    /// <summary>
    /// Rebuilds both material lists from the color lists, one material per color and in the same
    /// order. It has to run after loading, because the material lists are not stored in the file.
    /// </summary>
    public void GenerateDisplayMaterials()
    {
      if( staticMeshDisplayMaterials == null )
        staticMeshDisplayMaterials = new RhinoList<DisplayMaterial>();
      staticMeshDisplayMaterials.Clear();
      foreach( var color in baseGeometriesColor )
        staticMeshDisplayMaterials.Add(new DisplayMaterial(color));
      
      if( movingMeshDisplayMaterials == null )
        movingMeshDisplayMaterials = new RhinoList<DisplayMaterial>();
      movingMeshDisplayMaterials.Clear();
      foreach( var color in railGeometriesColor )
        movingMeshDisplayMaterials.Add(new DisplayMaterial(color)); 
    }

    /// <summary>
    /// Starts from the unchanged target, an identity transform and the current axis value. Only a
    /// valid, enabled axis that is a linear track, or that is axis 7 or 8 linked through the pose's
    /// mold with the matching sync flag set, changes these values. Every call ends by writing the
    /// resulting axis value into the pose.
    /// </summary>
    public void DoInverseKinematics(Plane targetPlane, RobotPose pose, out Plane modifiedTargetPlane, out Transform transform)
    {
      modifiedTargetPlane = new Plane(targetPlane);
      transform = Transform.Identity;

      double motion = CurrentPosition;
      // Only ParentPass is null-checked. A null mold makes both link tests false, so a rotary axis
      // is then skipped.
      Mold mold = pose.CartesianPlane.ParentPass?.ParentLayer.ParentLayup.LayupMold;
      if (IsValid && IsEnabled && ((
        (AxisNumber==7 && mold?.LinkAxis7==true && pose.CartesianPlane.SyncAxis7)
        || (AxisNumber==8 && mold?.LinkAxis8==true && pose.CartesianPlane.SyncAxis8))
        || ExternalAxisType == EnumClass.RobotExternalAxisType.LinearTrack))
      {
        Plane zeroRefPlane = PositionReferencePlane;
        // The bias-rotated copy gives the zero direction that the rotary case measures angles
        // from.
        zeroRefPlane.Rotate(RhinoMath.ToRadians(zeroReferenceBias), zeroRefPlane.ZAxis);
        Vector3d directionVector = zeroRefPlane.XAxis;

        switch (ExternalAxisType)
        {
          case (EnumClass.RobotExternalAxisType.LinearTrack):
            Point3d pointInPositionReferencePlane;
            Plane pointRemapRef = PositionReferencePlane;
            // Both the target origin and the robot root are expressed in position-reference
            // coordinates, so that their X values are distances along the track.
            pointRemapRef.RemapToPlaneSpace(targetPlane.Origin, out pointInPositionReferencePlane);
            Point3d pt;
            Plane reference = RobotRootPlane;
            pointRemapRef.RemapToPlaneSpace(reference.Origin, out pt);
            double motionBaseline = pt.X;
            // Worked example: with current 100, target X 1500 and root X 1200, motion is 100 +
            // 1500 - 1200 = 400.
            motion = CurrentPosition + pointInPositionReferencePlane.X - motionBaseline;

            if (motion > linearIKRangeMax)
              motion = linearIKRangeMax;
            else if (motion < linearIKRangeMin)
              motion = linearIKRangeMin;
            // Moves the target origin back along the track by the motion actually applied after
            // clamping. With motion 400 and current 100, it shifts by -300 along the reference X.
            // The transform stays identity for a track.
            var newOrigin = modifiedTargetPlane.Origin;
            var newRef = new Plane(pointRemapRef);
            newRef.Origin = newOrigin;
            var cPlane = newRef;
            cPlane.Origin = cPlane.PointAt(-(motion - CurrentPosition), 0, 0);
            modifiedTargetPlane.Origin = cPlane.Origin;
            break;
          case (EnumClass.RobotExternalAxisType.Mandrel):
          case (EnumClass.RobotExternalAxisType.HArm):
            Vector3d xAxis = targetPlane.ZAxis;
            xAxis.Transform(Transform.Translation(new Vector3d(zeroRefPlane.Origin)-xAxis));
            double u;
            double v;
            // Takes a point 20 units along the target's Z direction from the zero plane origin,
            // projects it onto the zero plane, and measures the projected direction against the
            // zero X axis about the plane's Z axis.
            Point3d tpt = new Line(zeroRefPlane.Origin, xAxis, 20).To;
            zeroRefPlane.ClosestParameter(tpt, out u, out v);
            double value = AddPath.VectorAngleAlongDirection(new Vector3d(zeroRefPlane.PointAt(u, v)) - new Vector3d(zeroRefPlane.Origin), directionVector, zeroRefPlane.ZAxis, out double rotationDirection);
            double modifiedValue;
            double newMotion;
            // When AddPath.VectorAngleAlongDirection reports an infinite rotation direction, the
            // angle is unusable, so the axis value stays current and the transform stays identity.
            if (double.IsInfinity(rotationDirection))
            {
              break;
            }
            // Picks the shorter of two equivalent turns. An angle of 3.5 rad becomes 3.5 - 2π ≈
            // -2.78, which is smaller in size, so -2.78 is used. An angle of 1 rad gives -5.28, so
            // 1 is kept.
            modifiedValue = (value >= 0 ? -1 : 1) * 2 * Math.PI + value;
            newMotion = value;
            if (Math.Abs(modifiedValue) < Math.Abs(value))
              newMotion = modifiedValue;
            // The angle is added to the current value in degrees, matching the rotary units set by
            // the type setter.
            motion = CurrentPosition + RhinoMath.ToDegrees(newMotion);

            // The caller receives this rotation, and the returned target plane has already had it
            // applied.
            transform = Transform.Rotation(newMotion, PositionReferencePlane.ZAxis, PositionReferencePlane.Origin);
            modifiedTargetPlane.Transform(transform);
            break;

        }
      }

      // The list is replaced by eight copies of the same value. Axis 7 fills E1 and every other
      // axis number fills E2.
      if (AxisNumber == 7)
      {
        pose.E1.Clear();
        for (int i = 0; i<8; i++)
          pose.E1.Add(motion);
      }
      else
      {
        pose.E2.Clear();
        for (int i = 0; i<8; i++)
          pose.E2.Add(motion);
      }
    }

    public void SelectMovingObjects()
    {
      // When another object prompt is active, focus is moved to the main window and a '!'
      // keystroke is sent, which in Rhino cancels the running command. This happens before a new
      // selection starts.
      if (GetObject.ActiveGetObject(RhinoDoc.ActiveDoc) is GetObject activeGetObject)
      {
        RhinoApp.SetFocusToMainWindow();
        RhinoApp.SendKeystrokes( "!", false ) ;
      }

      var go = new GetObject() 
      {
        GeometryFilter = ObjectType.Mesh, 
        GroupSelect = true,
        DeselectAllBeforePostSelect = true,
      };
       
      // Accepts any number of objects. A cancel, no result or nothing returns before any field
      // changes.
      GetResult getResult = go.GetMultiple(0, 0);
      if (getResult == GetResult.NoResult || getResult == GetResult.Cancel || getResult == GetResult.Nothing)
        return;

      RhinoList<Mesh> meshes = new RhinoList<Mesh> { };
      RhinoList<Color> colors = new RhinoList<Color> { };
      RhinoList<DisplayMaterial> mats = new RhinoList<DisplayMaterial> { };
      for (int i = 0; i < go.ObjectCount; i++)
      {
        // Only picks that carry mesh geometry are kept. Each one adds a mesh, its display color in
        // the active document, and a material of that color, so the three lists stay
        // index-aligned.
        if (go.Object(i).Mesh() is Mesh mesh)
        {
          meshes.Add(go.Object(i).Mesh());
          colors.Add(go.Object(i).Object().Attributes.DrawColor(RhinoDoc.ActiveDoc));
          mats.Add(new DisplayMaterial(go.Object(i).Object().Attributes.DrawColor(RhinoDoc.ActiveDoc)));
        }
      }
      // The picked meshes become the zero-position set, and the rail set gets duplicates, so axis
      // motion never moves the zero-position meshes.
      zeroPositionMesh = meshes;
      railGeometries.Clear();
      foreach (var m in zeroPositionMesh)
        railGeometries.Add(m.DuplicateMesh());

      RailGeometriesColor = colors;
      MovingMeshDisplayMaterials = mats;
      go.Dispose();
    }

    public void SelectStaticObjects()
    {
      if (GetObject.ActiveGetObject(RhinoDoc.ActiveDoc) is GetObject activeGetObject)
      {
        RhinoApp.SetFocusToMainWindow();
        RhinoApp.SendKeystrokes("!", false);
      }

      var go = new GetObject()
      {
        GeometryFilter = ObjectType.Mesh,
        GroupSelect = true,
        DeselectAllBeforePostSelect = true,
      };

      GetResult getResult = go.GetMultiple(0, 0);
      if (getResult == GetResult.NoResult || getResult == GetResult.Cancel || getResult == GetResult.Nothing)
        return;

      // The same selection flow as SelectMovingObjects, but the static lists are replaced outright
      // with no zero-position copy.
      RhinoList<Mesh> meshes = new RhinoList<Mesh> { };
      RhinoList<Color> colors = new RhinoList<Color> { };
      RhinoList<DisplayMaterial> mats = new RhinoList<DisplayMaterial> { };
      for (int i = 0; i < go.ObjectCount; i++)
      {
        if (go.Object(i).Mesh() is Mesh mesh)
        {
          meshes.Add(go.Object(i).Mesh());
          colors.Add(go.Object(i).Object().Attributes.DrawColor(RhinoDoc.ActiveDoc));
          mats.Add(new DisplayMaterial(go.Object(i).Object().Attributes.DrawColor(RhinoDoc.ActiveDoc)));
        }
      }
      BaseGeometries = meshes;
      BaseGeometriesColor = colors;
      StaticMeshDisplayMaterials = mats;
      go.Dispose();
    }

    /// <summary>
    /// Cancelling at any prompt leaves AxisOriginPlane unchanged. The X and Y picks are lines drawn
    /// from the chosen base point on the same GetLine.
    /// </summary>
    public void SelectAxisOrigin()
    {
      GetPoint getBasePoint = new GetPoint();
      RhinoList<Point3d> endPoints = new RhinoList<Point3d> { };
      foreach (var robj in AddPath.Instance.WorkSpace.MoldObjects)
      {
        if (robj.Brep() is Brep b)
          endPoints.AddRange(b.Edges.Select(e => e.PointAtStart));
        if (robj.Brep() is Brep c)
          endPoints.AddRange(c.Edges.Select(e => e.PointAtEnd));
      }

      getBasePoint.SetCommandPrompt("Select Point for Axis Origin"); 
      if (getBasePoint.Get() != GetResult.Point)
        return;
      Point3d basePoint = getBasePoint.Point();
      getBasePoint.Dispose();

      GetLine getXDirection = new GetLine();
      getXDirection.AcceptZeroLengthLine = false;
      getXDirection.FeedbackColor = Color.Crimson;
      getXDirection.SecondPointPrompt = "Select X+ direction";
      getXDirection.SetFirstPoint(basePoint);
      if (getXDirection.Get(out Line xDirectionLine) != Rhino.Commands.Result.Success)
        return;
      Vector3d xAxis = new Vector3d(xDirectionLine.To) - new Vector3d(xDirectionLine.From);
      xAxis.Unitize();

      getXDirection.SecondPointPrompt = "Select Y+ direction";
      getXDirection.FeedbackColor = Color.ForestGreen;
      if (getXDirection.Get(out Line yDirectionLine) != Rhino.Commands.Result.Success)
        return;
      Vector3d yAxis = new Vector3d(yDirectionLine.To) - new Vector3d(yDirectionLine.From);
      yAxis.Unitize();

      // The frame is rejected unless the two picked directions are perpendicular within Rhino's
      // tolerance. Z is X cross Y, which gives a right-handed frame.
      if (!yAxis.IsPerpendicularTo(xAxis))
      {
        AddPath.ShowMessage("Selected directions are not perpendicular to each other", "Failure");
        return;
      }
      Vector3d zAxis = Vector3d.CrossProduct(xAxis, yAxis);
      zAxis.Unitize();

      // The initializer sets the axes directly, so the plane's correctness relies on the
      // perpendicularity check and the unit-length vectors above.
      AxisOriginPlane = new Plane() { Origin = basePoint, XAxis = xAxis, YAxis = yAxis, ZAxis = zAxis };
      getXDirection.Dispose();
    }

    /// <summary>
    /// The same three-pick flow as SelectAxisOrigin, but the result becomes the robot root plane.
    /// </summary>
    public void SelectRobotRootPosition()
    {
      GetPoint getBasePoint = new GetPoint();
      RhinoList<Point3d> endPoints = new RhinoList<Point3d> { };
      foreach (var robj in AddPath.Instance.WorkSpace.MoldObjects)
      {
        if (robj.Brep() is Brep b)
          endPoints.AddRange(b.Edges.Select(e => e.PointAtStart));
        if (robj.Brep() is Brep c)
          endPoints.AddRange(c.Edges.Select(e => e.PointAtEnd));
      }

      getBasePoint.SetCommandPrompt("Select Point for Robot Base location");
      if (getBasePoint.Get() != GetResult.Point)
        return;
      Point3d basePoint = getBasePoint.Point();
      getBasePoint.Dispose();

      GetLine getXDirection = new GetLine();
      getXDirection.AcceptZeroLengthLine = false;
      getXDirection.FeedbackColor = Color.Crimson;
      getXDirection.SecondPointPrompt = "Select X+ direction";
      getXDirection.SetFirstPoint(basePoint);
      if (getXDirection.Get(out Line xDirectionLine) != Rhino.Commands.Result.Success)
        return;
      Vector3d xAxis = new Vector3d(xDirectionLine.To) - new Vector3d(xDirectionLine.From);
      xAxis.Unitize();

      getXDirection.SecondPointPrompt = "Select Y+ direction";
      getXDirection.FeedbackColor = Color.ForestGreen;
      if (getXDirection.Get(out Line yDirectionLine) != Rhino.Commands.Result.Success)
        return;
      Vector3d yAxis = new Vector3d(yDirectionLine.To) - new Vector3d(yDirectionLine.From);
      yAxis.Unitize();

      if (!yAxis.IsPerpendicularTo(xAxis))
      {
        AddPath.ShowMessage("Selected directions are not perpendicular to each other", "Failure");
        return;
      }
      Vector3d zAxis = Vector3d.CrossProduct(xAxis, yAxis);
      zAxis.Unitize();

      RobotRootPlane = new Plane() { Origin = basePoint, XAxis = xAxis, YAxis = yAxis, ZAxis = zAxis };
      getXDirection.Dispose();
    }

    public void SelectMotionReference()
    {
      // A track needs one travel direction, while rotary types need an axis and a zero direction.
      // Any other type leaves the reference plane unchanged.
      switch (ExternalAxisType)
      {
        case EnumClass.RobotExternalAxisType.LinearTrack:
          SelectMotionReferenceLinear();
          break;
        case EnumClass.RobotExternalAxisType.Mandrel:
        case EnumClass.RobotExternalAxisType.HArm:
          SelectMotionReferenceRotary();
          break;
        default:
          break;
      }
      
    }

    private void SelectMotionReferenceLinear()
    {
      GetPoint getBasePoint = new GetPoint();
      RhinoList<Point3d> endPoints = new RhinoList<Point3d> { };
      foreach (var robj in AddPath.Instance.WorkSpace.MoldObjects)
      {
        if (robj.Brep() is Brep b)
          endPoints.AddRange(b.Edges.Select(e => e.PointAtStart));
        if (robj.Brep() is Brep c)
          endPoints.AddRange(c.Edges.Select(e => e.PointAtEnd));
      }

      getBasePoint.SetCommandPrompt("Select point on moving object used to measure position");
      if (getBasePoint.Get() != GetResult.Point)
        return;
      Point3d basePoint = getBasePoint.Point();
      getBasePoint.Dispose();

      GetLine getXDirection = new GetLine();
      getXDirection.AcceptZeroLengthLine = false;
      getXDirection.FeedbackColor = Color.Crimson;
      getXDirection.SecondPointPrompt = "Select translation direction in +ve direction";
      getXDirection.SetFirstPoint(basePoint);
      if (getXDirection.Get(out Line refDirectionLine) != Rhino.Commands.Result.Success)
        return;
      Vector3d refDirection = new Vector3d(refDirectionLine.To) - new Vector3d(refDirectionLine.From);
      refDirection.Unitize();

      // World XY is moved to the picked point and then turned so that its X axis points along the
      // picked direction, and Y and Z turn with it. For example, a direction along world Y turns
      // the plane 90° about world Z.
      Plane referencePlane = new Plane(Plane.WorldXY) { Origin = basePoint };
      referencePlane.Transform(Transform.Rotation(referencePlane.XAxis, refDirection, basePoint));

      // update referenceplane
      PositionReferencePlane = new Plane(referencePlane);
      getXDirection.Dispose();
    }

    private void SelectMotionReferenceRotary()
    {
      GetPoint getBasePoint = new GetPoint();
      RhinoList<Point3d> endPoints = new RhinoList<Point3d> { };
      foreach (var robj in AddPath.Instance.WorkSpace.MoldObjects)
      {
        if (robj.Brep() is Brep b)
          endPoints.AddRange(b.Edges.Select(e => e.PointAtStart));
        if (robj.Brep() is Brep c)
          endPoints.AddRange(c.Edges.Select(e => e.PointAtEnd));
      }

      getBasePoint.SetCommandPrompt("Select start of rotation axis");
      if (getBasePoint.Get() != GetResult.Point)
        return;
      Point3d basePoint = getBasePoint.Point();
      getBasePoint.Dispose();

      GetLine getXDirection = new GetLine();
      getXDirection.AcceptZeroLengthLine = false;
      getXDirection.FeedbackColor = Color.DarkBlue;
      getXDirection.SecondPointPrompt = "Select end of rotation axis";
      getXDirection.SetFirstPoint(basePoint);
      if (getXDirection.Get(out Line rotRef) != Rhino.Commands.Result.Success)
        return;
      Vector3d rotAxis = new Vector3d(rotRef.To) - new Vector3d(rotRef.From);
      rotAxis.Unitize();

      getXDirection.SetFirstPoint(basePoint);
      getXDirection.SecondPointPrompt = "Select zero position point";
      getXDirection.FeedbackColor = Color.DarkRed;
      if (getXDirection.Get(out Line zeroRefDirectionLine) != Rhino.Commands.Result.Success)
        return;
      Vector3d refDirection = new Vector3d(zeroRefDirectionLine.To) - new Vector3d(zeroRefDirectionLine.From);
      refDirection.Unitize();
      // Only a zero direction perpendicular to the rotation axis is accepted. Y is then Z cross X,
      // so X = zero direction, Z = rotation axis, and the frame is right-handed.
      if (!refDirection.IsPerpendicularTo(rotAxis))
      {
        AddPath.ShowMessage("Select axes must be perpendicular to each other", 
          string.Format("Error selecting motion axis frame for Axis {0}", AxisNumber));
        return;
      }
      Vector3d ydirection = Vector3d.CrossProduct(rotAxis, refDirection);
      ydirection.Unitize();
      // update referenceplane
      PositionReferencePlane = new Plane() { Origin = basePoint, XAxis = refDirection, YAxis = ydirection, ZAxis = rotAxis };
      getXDirection.Dispose();
    }

    /// <summary>
    /// Transforms base, rail and zero-position meshes, both combined meshes, the linked molds on
    /// request, and then the three planes. It returns false at the first mesh or plane that fails,
    /// and anything already transformed stays moved.
    /// </summary>
    private bool MoveEntireAssembly(Transform xform, bool transformLinkedMolds)
    {
      foreach (var m in baseGeometries.Where(o => o != null))
      {
        if (!m.Transform(xform))
          return false;
      }

      foreach (var m in railGeometries.Where(o => o != null))
      {
        if (!m.Transform(xform))
          return false;
      }

      foreach (var m in zeroPositionMesh.Where(o => o != null))
      {
        if (!m.Transform(xform))
          return false;
      }

      combinedStaticMesh.Transform(xform);
      combinedMovingMesh.Transform(xform);

      if (transformLinkedMolds)
        foreach (var layup in AddPath.Instance.LayupList)
        {
          // Molds are carried along only for rotary axes, and only for molds whose link flag
          // matches this axis number.
          if ((AxisNumber == 7 && layup.LayupMold.LinkAxis7) || (AxisNumber == 8 && layup.LayupMold.LinkAxis8))
          {
            if (ExternalAxisType != EnumClass.RobotExternalAxisType.LinearTrack)
              layup.LayupMold.TransformMold(xform, true);
          }
        }

      if (!axisOriginPlane.Transform(xform))
        return false;

      if (!robotRootPlane.Transform(xform))
        return false;

      if (!positionReferencePlane.Transform(xform))
        return false;

      return true;
    }

    public void SetAxisLocation(double x, double y, double z, double a, double b, double c, Plane reference, bool transformLinkedMolds)
    {  // values passed in are deltas relative to input reference plane
      // Worked example: with x=1000 and a=90, the new origin lies 1000 along the reference X axis.
      // The axes turn 90° about the reference Z through that origin. In RhinoCommon's product
      // order, the a turn about Z is applied first, then b about Y, then c about X.
      Plane newLocation = new Plane(reference);
      newLocation.Origin = reference.PointAt(x, y, z);      
      Transform movetoNew = Transform.Rotation(RhinoMath.ToRadians(c), newLocation.XAxis, newLocation.Origin);
      movetoNew *= Transform.Rotation(RhinoMath.ToRadians(b), newLocation.YAxis, newLocation.Origin);
      movetoNew *= Transform.Rotation(RhinoMath.ToRadians(a), newLocation.ZAxis, newLocation.Origin);

      if (!newLocation.Transform(movetoNew))
        return;

      // Maps the current origin plane onto the new location, so the whole assembly moves rigidly
      // and its origin plane ends up exactly on newLocation.
      Transform moveOriginPlane = Transform.PlaneToPlane(axisOriginPlane, newLocation);

      if (!MoveEntireAssembly(moveOriginPlane, transformLinkedMolds))
        return;

      posX=x;
      posY=y;
      posZ=z;
      posA=a;
      posB=b;
      posC=c;
    }

    /// <summary>
    /// Moves the axis to the target position: along the X axis of the position reference plane for a linear track
    /// (in mm, carrying the robot root), about its Z axis for a rotary axis (in degrees)
    /// </summary>
    /// <param name="target">Target position of the axis</param>
    /// <param name="t">Transform of the moving geometry from its current position</param>
    /// <returns>false without moving geometry or past a hard limit</returns>
    public bool DoForwardKinematics(double target, out Transform t)
    {
      t = Transform.Identity;
      // Only the hard limits are checked, and they are checked against the absolute target, not
      // the step.
      if (railGeometries.Count == 0 || target < HardLimitMin || target > HardLimitMax)
        return false;

      // Worked example: with current 200 and target 500 on a track, the rail moves 300 along the
      // reference X. The stored position changes only after MoveAxis succeeds.
      double motion = target - CurrentPosition;
      if (ExternalAxisType == EnumClass.RobotExternalAxisType.LinearTrack)
        t = Transform.Translation(PositionReferencePlane.XAxis * motion);
      else
        t = Transform.Rotation(RhinoMath.ToRadians(motion), PositionReferencePlane.ZAxis, PositionReferencePlane.Origin);

      if (!MoveAxis(t))
        return false;
      CurrentPosition = target;
      return true;
    }

    /// <summary>
    /// Applies a step transform to the moving parts only. Static meshes, zero-position meshes and
    /// the reference planes other than the robot root stay put. A type with no case does nothing
    /// and returns true.
    /// </summary>
    public bool MoveAxis(Transform xform)
    {
      switch (ExternalAxisType)
      {
        case EnumClass.RobotExternalAxisType.LinearTrack:

          foreach (var m in railGeometries.Where(o => o != null))
          {
            if (!m.Transform(xform))
              return false;
          }

          // For a track, the rail meshes are already transformed when a missing parent robot
          // causes the false return.
          if( parentRobot == null )
            return false;

          if( !robotRootPlane.Transform(xform) )
            return false;
          // The root is reset with zero offsets on the moved root plane, so the robot follows the
          // track.
          parentRobot.SetRobotRoot(0, 0, 0, 0, 0, 0, robotRootPlane);

          combinedMovingMesh.Transform(xform);
          break;

        case EnumClass.RobotExternalAxisType.Mandrel:
        case EnumClass.RobotExternalAxisType.HArm:
          {
            foreach (var m in railGeometries.Where(o => o != null))
            {
              if (!m.Transform(xform))
                return false;
            }

            combinedMovingMesh.Transform(xform);
            break;
          }

        default:
          break;
      }

      return true;
    }

    /// <summary>
    /// Creates or overwrites the file. Any exception is shown to the user and gives false. The ref
    /// argument is only read, never reassigned.
    /// </summary>
    public static bool SaveRobotExternalAxis(string path, ref RobotExternalAxis externalAxis)
    {
      try
      {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write);
        bf.Serialize(file, externalAxis);
        file.Close();
        return true;
      }
      catch (Exception e)
      {
        AddPath.ShowMessage(e.ToString(), "Save Robot External Axis");
        return false;
      }
    }

    /// <summary>
    /// Output stays null when the file cannot be opened or read. After loading, the runtime fields
    /// have default values, for example disabled, invalid, position 0 and no parent robot, until
    /// the caller sets them.
    /// </summary>
    public static void LoadRobotExternalAxis(string path, out RobotExternalAxis output)
    {
      output = null;
      try
      {
        BinaryFormatter bf = new BinaryFormatter();
        bf.Binder = new Robot.RobotFileBinder();
        FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read);
        output = (RobotExternalAxis)bf.Deserialize(file);
        file.Close();

        // Needed because display materials are not stored in the file. If this step throws, output
        // is still the loaded object even though an error is shown.
        output.GenerateDisplayMaterials();
      }
      catch (Exception e)
      {
        AddPath.ShowMessage(e.ToString(), "Load Robot External Axis");
      }
    }

    /// <summary>
    /// Gives the suffix used when displaying axis values. Units with no case give an empty string.
    /// </summary>
    public static string ExternalAxisUnitsToString(EnumClass.ExternalAxisUnits units)
    {
      switch (units)
      {
        case EnumClass.ExternalAxisUnits.mm:
          return "mm";
        case EnumClass.ExternalAxisUnits.deg:
          return "°";
        default:
          return "";
      }
    }
  }
}
