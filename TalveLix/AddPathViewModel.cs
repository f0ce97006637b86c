using System;
using System.Linq;
using System.Threading;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Rhino;
using Rhino.Geometry;
using Rhino.Collections;
using Rhino.FileIO;

namespace TalveLix
{
  /// <summary>
  /// Specifies the ViewModel of the Base ViewModel Class. All Design time properties that need to be surfaced to the user should be declared in this class.
  /// </summary>
  public partial class AddPathViewModel : BaseViewModel
  {
    ObservableCollection<LayupItem> items;
    Rhino.Collections.RhinoList<string> robotConfiguration = new Rhino.Collections.RhinoList<string>();
    string poseConfig = "";

    /// <summary>
    /// A no-op thread that is never started here, so PlanningThread is not null before a real
    /// thread is assigned.
    /// </summary>
    Thread planningThread = new Thread(() => { return; });
    Thread analysisThread = new Thread(() => { return; });
    Thread animationThread = new Thread(() => { return; });
    /// <summary>
    /// Evaluated once when the view model is built. It is empty when no robot is loaded then, and
    /// LoadRobot later sets it through RobotName.
    /// </summary>
    string robotName = AddPath.Instance.WorkSpace.IsRobotLoaded ? AddPath.Instance.WorkSpace.Robot.Manufacturer + " " +
                      AddPath.Instance.WorkSpace.Robot.ModelName : string.Empty;

    Visibility e1BiasAngleVisibility = Visibility.Collapsed;

    Visibility e1IKRangeVisibility;

    bool planningOn;
    bool programGenerationOn;

    bool analysisOn;
    bool isCartesianJogging;

    private double a1Degrees;
    private double a2Degrees;
    private double a3Degrees;
    private double a4Degrees;
    private double a5Degrees;
    private double a6Degrees;
    private double a1MinDegrees;
    private double a2MinDegrees;
    private double a3MinDegrees;
    private double a4MinDegrees;
    private double a5MinDegrees;
    private double a6MinDegrees;
    private double a1MaxDegrees;
    private double a2MaxDegrees;
    private double a3MaxDegrees;
    private double a4MaxDegrees;
    private double a5MaxDegrees;
    private double a6MaxDegrees;

    private double e1Position;
    private double e2Position;
    private double e1MinPosition;
    private double e2MinPosition;
    private double e1MaxPosition;
    private double e2MaxPosition;
    private double e1RangeSliderMin;
    private double e1RangeSliderMax;
    RobotPose currentRobotPose;

    int seletedConfigurationIndex;


    bool jogYSelected;
    bool jogZSelected = false;
    private bool jogASelected = false;
    private bool jogBSelected = false;
    private bool jogCSelected = false;
    /// <summary>
    /// Index into the reference-plane switch used by the TCP getters and JogToPosition. 0 is the
    /// base, 1 the robot root, 2 the world axis and 3 the custom plane, so the default reports the
    /// TCP relative to the robot root.
    /// </summary>
    int tcpPositionReference = 1;
    /// <summary>
    /// Index into the increment table in Jog. The default of 6 selects a step of 10.00.
    /// </summary>
    int jogIncreament = 6;
    bool jogXSelected = true;
    private double tcpXmm = 0;
    private double tcpYmm = 0;
    private double tcpZmm = 0;
    private double tcpADeg = 0;
    private double tcpBDeg = 0;
    private double tcpCDeg = 0;
    bool animationOn;
    private double animationSpeed = 1.0;

    int currentPose;
    int roboMaxFrames;

    /// <summary> ObservableCollection of LayupItems to be shown in rhino layup hierarchy tree</summary>
    public ObservableCollection<LayupItem> Items
    {
      get { return items; }
      set
      {
        // For collections Equals compares references, so assigning a different collection with the
        // same items still notifies.
        if (Equals(Items, value)) return;
        items = value;
        OnPropertyChanged(nameof(Items));
      }
    }

    public Thread PlanningThread
    {
      get { return planningThread; }
      set
      {
        if (Equals(planningThread, value)) return;
        planningThread = value;
        OnPropertyChanged(nameof(PlanningThread));
      }
    }

    public Thread AnalysisThread
    {
      get { return analysisThread; }
      set
      {
        if (Equals(analysisThread, value)) return;
        analysisThread = value;
        OnPropertyChanged(nameof(AnalysisThread));
      }
    }

    public Thread AnimationThread
    {
      get { return animationThread; }
      set
      {
        if (Equals(animationThread, value)) return;
        animationThread = value;
        OnPropertyChanged(nameof(AnimationThread));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's Home Reference Type </summary>
    public int HomeReferenceType
    {
      // No backing field. The value lives on the workspace, so the binding always shows what the
      // workspace holds.
      get { return AddPath.Instance.WorkSpace.HomeReferenceType; }
      set
      {
        if (HomeReferenceType == value) return;
        AddPath.Instance.WorkSpace.HomeReferenceType = value;
        OnPropertyChanged(nameof(HomeReferenceType));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's Plate Reference Type </summary>
    public int PlateReferenceType
    {
      get { return AddPath.Instance.WorkSpace.PlateReferenceType; }
      set
      {
        if (PlateReferenceType == value) return;
        AddPath.Instance.WorkSpace.PlateReferenceType = value;
        OnPropertyChanged(nameof(PlateReferenceType));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's Custom Axis Reference Type </summary>
    public int CustomAxisReferenceType
    {
      get { return AddPath.Instance.WorkSpace.CustomAxisReferenceType; }
      set
      {
        if (CustomAxisReferenceType == value) return;
        AddPath.Instance.WorkSpace.CustomAxisReferenceType = value;
        OnPropertyChanged(nameof(CustomAxisReferenceType));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's Planning On status </summary>
    public bool PlanningOn
    {
      get { return planningOn; }
      set
      {
        if (planningOn == value) return;
        planningOn = value;
        OnPropertyChanged(nameof(PlanningOn));
      }
    }
    public bool IsCartesianJogging
    {
      get { return isCartesianJogging; }
      set
      {
        if (isCartesianJogging == value) return;
        isCartesianJogging = value;
        OnPropertyChanged(nameof(IsCartesianJogging));
      }
    }
    /// <summary> Property Binding to UI control to control the name of the loaded robot </summary>
    public string RobotName
    {
      get { return robotName; }
      set
      {
        if (robotName == value) return;
        robotName = value;
        OnPropertyChanged(nameof(RobotName));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's ShowRobot on status </summary>
    public bool ShowRobot
    {
      // Display flags are read from and written to the robot itself. The setter redraws because
      // only the viewports show the change.
      get { return AddPath.Instance.WorkSpace.Robot.ShowRobot; }
      set
      {
        if (ShowRobot == value) return;
        AddPath.Instance.WorkSpace.Robot.ShowRobot = value;
        AddPath.RedrawViews();
        OnPropertyChanged(nameof(ShowRobot));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's ShowRobotRoot status </summary>
    public bool ShowRobotRoot
    {
      get { return AddPath.Instance.WorkSpace.Robot.ShowRobotRoot; }
      set
      {
        if (ShowRobotRoot == value) return;
        AddPath.Instance.WorkSpace.Robot.ShowRobotRoot = value;
        AddPath.RedrawViews();
        OnPropertyChanged(nameof(ShowRobotRoot));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's ShowTool status </summary>
    public bool ShowTool
    {
      get { return AddPath.Instance.WorkSpace.Robot.RobotTool.ShowTool; }
      set
      {
        if (ShowTool == value) return;
        AddPath.Instance.WorkSpace.Robot.RobotTool.ShowTool = value;
        AddPath.RedrawViews();
        OnPropertyChanged(nameof(ShowTool));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's ShowToolTCP status </summary>
    public bool ShowToolTCP
    {
      get { return AddPath.Instance.WorkSpace.Robot.ShowToolTCP; }
      set
      {
        if (ShowToolTCP == value) return;
        AddPath.Instance.WorkSpace.Robot.ShowToolTCP = value;
        AddPath.RedrawViews();
        OnPropertyChanged(nameof(ShowToolTCP));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's ShowFlangeTCP status </summary>
    public bool ShowFlangeTCP
    {
      get { return AddPath.Instance.WorkSpace.Robot.ShowFlangeTCP; }
      set
      {
        if (ShowFlangeTCP == value) return;
        AddPath.Instance.WorkSpace.Robot.ShowFlangeTCP = value;
        AddPath.RedrawViews();
        OnPropertyChanged(nameof(ShowFlangeTCP));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's ShowRobotReach status </summary>
    public bool ShowRobotReach
    {
      get { return AddPath.Instance.WorkSpace.Robot.ShowRange; }
      set
      {
        if (ShowRobotReach == value) return;
        AddPath.Instance.WorkSpace.Robot.ShowRange = value;
        AddPath.RedrawViews();
        OnPropertyChanged(nameof(ShowRobotReach));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's ShowWorldAxis status </summary>
    public bool ShowWorldAxis
    {
      get { return AddPath.Instance.WorkSpace.WorldAxis.Visualization.IsVisible; }
      set
      {
        if (ShowWorldAxis == value) return;
        AddPath.Instance.WorkSpace.WorldAxis.Visualization.IsVisible = value;
        AddPath.RedrawViews();
        OnPropertyChanged(nameof(ShowWorldAxis));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's ShowWorkspaceBox status </summary>
    public bool ShowWorkspaceBox
    {
      get { return AddPath.Instance.WorkSpace.ShowWorkSpace; }
      set
      {
        if (ShowWorkspaceBox == value) return;
        AddPath.Instance.WorkSpace.ShowWorkSpace = value;
        AddPath.RedrawViews();
        OnPropertyChanged(nameof(ShowWorkspaceBox));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's ShowBase status </summary>
    public bool ShowBase
    {
      get { return AddPath.Instance.WorkSpace.Base.Visualization.IsVisible; }
      set
      {
        if (ShowBase == value) return;
        AddPath.Instance.WorkSpace.Base.Visualization.IsVisible = value;
        AddPath.RedrawViews();
        OnPropertyChanged(nameof(ShowBase));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's ShowHomePosition status </summary>
    public bool ShowHomePosition
    {
      get { return AddPath.Instance.WorkSpace.ShowHomePosition; }
      set
      {
        if (ShowHomePosition == value) return;
        AddPath.Instance.WorkSpace.ShowHomePosition = value;
        AddPath.RedrawViews();
        OnPropertyChanged(nameof(ShowHomePosition));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's PoseConfig status </summary>
    public string PoseConfig
    {
      get { return poseConfig; }
      set
      {
        // Ordinal comparison, so a change in letter case counts as a new value and notifies.
        if (string.Equals(poseConfig, value, StringComparison.Ordinal)) return;
        poseConfig = value;
        OnPropertyChanged(nameof(PoseConfig));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's RobotConfiguration status </summary>
    public RhinoList<string> RobotConfiguration
    {
      get { return robotConfiguration; }
      set
      {
        if (Equals(RobotConfiguration, value)) return;
        robotConfiguration = value;
        OnPropertyChanged(nameof(RobotConfiguration));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's SeletedConfigurationIndex status </summary>
    public int SeletedConfigurationIndex
    {
      get { return seletedConfigurationIndex; }
      set
      {
        if (seletedConfigurationIndex == value) return;
        seletedConfigurationIndex = value;
        OnPropertyChanged(nameof(SeletedConfigurationIndex));
      }
    }


    /// <summary> Property Binding to UI control to control the workspace's E1BiasAngleVisibility status </summary>
    public Visibility E1BiasAngleVisibility
    {
      get { return e1BiasAngleVisibility; }
      set
      {
        if (e1BiasAngleVisibility == value) return;
        e1BiasAngleVisibility = value;
        OnPropertyChanged(nameof(E1BiasAngleVisibility));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's E1IKRangeVisibility status </summary>
    public Visibility E1IKRangeVisibility
    {
      get { return e1IKRangeVisibility; }
      set
      {
        if (e1IKRangeVisibility == value) return;
        e1IKRangeVisibility = value;
        OnPropertyChanged(nameof(E1IKRangeVisibility));
      }
    }


    /// <summary> Property Binding to UI control to control the workspace's E1BiasAngle status </summary>
    public double E1BiasAngle
    {
      // Bias and IK range live on Axis7 and Axis8. When an axis file replaces them,
      // LoadExternalAxis raises the change notifications by hand.
      get { return AddPath.Instance.WorkSpace.Axis7.ZeroReferenceBias; }
      set
      {
        if (E1BiasAngle == value) return;
        AddPath.Instance.WorkSpace.Axis7.ZeroReferenceBias = value;
        OnPropertyChanged(nameof(E1BiasAngle));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's E2BiasAngle status </summary>
    public double E2BiasAngle
    {
      get { return AddPath.Instance.WorkSpace.Axis8.ZeroReferenceBias; }
      set
      {
        if (E2BiasAngle == value) return;
        AddPath.Instance.WorkSpace.Axis8.ZeroReferenceBias = value;
        OnPropertyChanged(nameof(E2BiasAngle));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's E1IKMin status </summary>
    public double E1IKMin
    {
      get { return AddPath.Instance.WorkSpace.Axis7.LinearIKRangeMin; }
      set
      {
        if (E1IKMin == value) return;
        AddPath.Instance.WorkSpace.Axis7.LinearIKRangeMin = value;
        OnPropertyChanged(nameof(E1IKMin));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's E1IKMax status </summary>
    public double E1IKMax
    {
      get { return AddPath.Instance.WorkSpace.Axis7.LinearIKRangeMax; }
      set
      {
        if (E1IKMax == value) return;
        AddPath.Instance.WorkSpace.Axis7.LinearIKRangeMax = value;
        OnPropertyChanged(nameof(E1IKMax));
      }
    }

    /// <summary> Property Binding to E1RangeSliderMin  </summary>
    public double E1RangeSliderMin
    {
      get { return e1RangeSliderMin; }
      set
      {
        if (e1RangeSliderMin == value) return;
        e1RangeSliderMin = value;
        OnPropertyChanged(nameof(E1RangeSliderMin));
      }
    }

    /// <summary> Property Binding to E1RangeSliderMax  </summary>
    public double E1RangeSliderMax
    {
      get { return e1RangeSliderMax; }
      set
      {
        if (e1RangeSliderMax == value) return;
        e1RangeSliderMax = value;
        OnPropertyChanged(nameof(E1RangeSliderMax));
      }
    }

    public double A1Degrees
    {
      get { return a1Degrees; }
      set
      {
        if (a1Degrees == value) return;
        // Setting any joint property also moves the robot through JogAxis unless
        // IsCartesianJogging is true. Code that only mirrors the robot's angles must set that flag
        // first.
        SetA1Value(value);
        OnPropertyChanged(nameof(A1Degrees));
      }
    }

    public double A2Degrees
    {
      get { return a2Degrees; }
      set
      {
        if (a2Degrees == value) return;
        SetA2Value(value);
        OnPropertyChanged(nameof(A2Degrees));
      }
    }

    public double A3Degrees
    {
      get { return a3Degrees; }
      set
      {
        if (a3Degrees == value) return;
        SetA3Value(value);
        OnPropertyChanged(nameof(A3Degrees));
      }
    }

    public double A4Degrees
    {
      get { return a4Degrees; }
      set
      {
        if (a4Degrees == value) return;
        SetA4Value(value);
        OnPropertyChanged(nameof(A4Degrees));
      }
    }

    public double A5Degrees
    {
      get { return a5Degrees; }
      set
      {
        if (a5Degrees == value) return;
        SetA5Value(value);
        OnPropertyChanged(nameof(A5Degrees));
      }
    }

    public double A6Degrees
    {
      get { return a6Degrees; }
      set
      {
        if (a6Degrees == value) return;
        SetA6Value(value);
        OnPropertyChanged(nameof(A6Degrees));
      }
    }

    public double E1Position
    {
      get { return e1Position; }
      set
      {
        if (e1Position == value) return;
        // E1 and E2 drive the external axes through JogExternalAxis under the same
        // IsCartesianJogging rule as the joint angles.
        SetE1Value(value);
        OnPropertyChanged(nameof(E1Position));
      }
    }

    public double E2Position
    {
      get { return e2Position; }
      set
      {
        if (e2Position == value) return;
        SetE2Value(value);
        OnPropertyChanged(nameof(E2Position));
      }
    }

    /// <summary> Property Binding to UI control </summary>
    public double A1MinDegrees
    {
      get { return a1MinDegrees; }
      set
      {
        if (a1MinDegrees == value) return;
        a1MinDegrees = value;
        OnPropertyChanged(nameof(A1MinDegrees));
      }
    }

    /// <summary> Property Binding to UI control </summary>
    public double A2MinDegrees
    {
      get { return a2MinDegrees; }
      set
      {
        if (a2MinDegrees == value) return;
        a2MinDegrees = value;
        OnPropertyChanged(nameof(A2MinDegrees));
      }
    }

    /// <summary> Property Binding to UI control </summary>
    public double A3MinDegrees
    {
      get { return a3MinDegrees; }
      set
      {
        if (a3MinDegrees == value) return;
        a3MinDegrees = value;
        OnPropertyChanged(nameof(A3MinDegrees));
      }
    }

    /// <summary> Property Binding to UI control </summary>
    public double A4MinDegrees
    {
      get { return a4MinDegrees; }
      set
      {
        if (a4MinDegrees == value) return;
        a4MinDegrees = value;
        OnPropertyChanged(nameof(A4MinDegrees));
      }
    }

    /// <summary> Property Binding to UI control </summary>
    public double A5MinDegrees
    {
      get { return a5MinDegrees; }
      set
      {
        if (a5MinDegrees == value) return;
        a5MinDegrees = value;
        OnPropertyChanged(nameof(A5MinDegrees));
      }
    }

    /// <summary> Property Binding to UI control </summary>
    public double A6MinDegrees
    {
      get { return a6MinDegrees; }
      set
      {
        if (a6MinDegrees == value) return;
        a6MinDegrees = value;
        OnPropertyChanged(nameof(A6MinDegrees));
      }
    }

    /// <summary> Property Binding to UI control  </summary>
    public double E1MinPosition
    {
      get { return e1MinPosition; }
      set
      {
        if (e1MinPosition == value) return;
        e1MinPosition = value;
        OnPropertyChanged(nameof(E1MinPosition));
      }
    }

    public double E2MinPosition
    {
      get { return e2MinPosition; }
      set
      {
        if (e2MinPosition == value) return;
        e2MinPosition = value;
        OnPropertyChanged(nameof(E2MinPosition));
      }
    }

    public double A1MaxDegrees
    {
      get { return a1MaxDegrees; }
      set
      {
        if (a1MaxDegrees == value) return;
        a1MaxDegrees = value;
        OnPropertyChanged(nameof(A1MaxDegrees));
      }
    }

    public double A2MaxDegrees
    {
      get { return a2MaxDegrees; }
      set
      {
        if (a2MaxDegrees == value) return;
        a2MaxDegrees = value;
        OnPropertyChanged(nameof(A2MaxDegrees));
      }
    }

    public double A3MaxDegrees
    {
      get { return a3MaxDegrees; }
      set
      {
        if (a3MaxDegrees == value) return;
        a3MaxDegrees = value;
        OnPropertyChanged(nameof(A3MaxDegrees));
      }
    }

    public double A4MaxDegrees
    {
      get { return a4MaxDegrees; }
      set
      {
        if (a4MaxDegrees == value) return;
        a4MaxDegrees = value;
        OnPropertyChanged(nameof(A4MaxDegrees));
      }
    }

    public double A5MaxDegrees
    {
      get { return a5MaxDegrees; }
      set
      {
        if (a5MaxDegrees == value) return;
        a5MaxDegrees = value;
        OnPropertyChanged(nameof(A5MaxDegrees));
      }
    }

    public double A6MaxDegrees
    {
      get { return a6MaxDegrees; }
      set
      {
        if (a6MaxDegrees == value) return;
        a6MaxDegrees = value;
        OnPropertyChanged(nameof(A6MaxDegrees));
      }
    }

    /// <summary> Property Binding to UI control  </summary>
    public double E1MaxPosition
    {
      get { return e1MaxPosition; }
      set
      {
        if (e1MaxPosition == value) return;
        e1MaxPosition = value;
        OnPropertyChanged(nameof(E1MaxPosition));
      }
    }

    /// <summary> Property Binding to UI control  </summary>
    public double E2MaxPosition
    {
      get { return e2MaxPosition; }
      set
      {
        if (e2MaxPosition == value) return;
        e2MaxPosition = value;
        OnPropertyChanged(nameof(E2MaxPosition));
      }
    }

    string e1Units = RobotExternalAxis.ExternalAxisUnitsToString(EnumClass.ExternalAxisUnits.mm);
    string e2Units = RobotExternalAxis.ExternalAxisUnitsToString(EnumClass.ExternalAxisUnits.deg);

    /// <summary> Property Binding to UI control to control the workspace's E1Units  status </summary>
    public string E1Units
    {
      get { return e1Units; }
      set
      {
        if (string.Equals(e1Units, value, StringComparison.Ordinal)) return;
        e1Units = value;
        OnPropertyChanged(nameof(E1Units));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's E2Units status </summary>
    public string E2Units
    {
      get { return e2Units; }
      set
      {
        if (string.Equals(e2Units, value, StringComparison.Ordinal)) return;
        e2Units = value;
        OnPropertyChanged(nameof(E2Units));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's ShowDimLines status </summary>
    public bool ShowDimLines
    {
      get { return AddPath.Instance.WorkSpace.ShowDimLines; }
      set
      {
        if (ShowDimLines == value) return;
        AddPath.Instance.WorkSpace.ShowDimLines = value;
        OnPropertyChanged(nameof(ShowDimLines));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's TraceTCP status </summary>
    public bool TraceTCP
    {
      get { return AddPath.Instance.WorkSpace.TraceTCP; }
      set
      {
        if (TraceTCP == value) return;
        AddPath.Instance.WorkSpace.TraceTCP = value;
        OnPropertyChanged(nameof(TraceTCP));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's TCPPositionReference status </summary>
    public int TCPPositionReference
    {
      get { return tcpPositionReference; }
      set
      {
        if (tcpPositionReference == value) return;
        tcpPositionReference = value;
        OnPropertyChanged(nameof(TCPPositionReference));
        // Recomputed after the notification so the shown TCP coordinates switch to the newly
        // selected reference plane.
        CalculateTCPPosition();
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's JogIncreament status </summary>
    public int JogIncreament
    {
      get { return jogIncreament; }
      set
      {
        if (jogIncreament == value) return;
        jogIncreament = value;
        OnPropertyChanged(nameof(JogIncreament));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's JogXSelected status </summary>
    public bool JogXSelected
    {
      get { return jogXSelected; }
      set
      {
        if (jogXSelected == value) return;
        jogXSelected = value;
        OnPropertyChanged(nameof(JogXSelected));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's JogYSelected status </summary>
    public bool JogYSelected
    {
      get { return jogYSelected; }
      set
      {
        if (jogYSelected == value) return;
        jogYSelected = value;
        OnPropertyChanged(nameof(JogYSelected));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's JogZSelected status </summary>
    public bool JogZSelected
    {
      get { return jogZSelected; }
      set
      {
        if (jogZSelected == value) return;
        jogZSelected = value;
        OnPropertyChanged(nameof(JogZSelected));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's JogASelected status </summary>
    public bool JogASelected
    {
      get { return jogASelected; }
      set
      {
        if (jogASelected == value) return;
        jogASelected = value;
        OnPropertyChanged(nameof(JogASelected));
      }
    }
    /// <summary> Property Binding to UI control to control the workspace's JogBSelected status </summary>
    public bool JogBSelected
    {
      get { return jogBSelected; }
      set
      {
        if (jogBSelected == value) return;
        jogBSelected = value;
        OnPropertyChanged(nameof(JogBSelected));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's JogCSelected status </summary>
    public bool JogCSelected
    {
      get { return jogCSelected; }
      set
      {
        if (jogCSelected == value) return;
        jogCSelected = value;
        OnPropertyChanged(nameof(JogCSelected));
      }
    }
    /// <summary> Property Binding to UI control to control the workspace's TCPXmm status </summary>
    public double TCPXmm
    {
      get { return tcpXmm; }
      set
      {
        if (tcpXmm == value) return;
        tcpXmm = value;
        OnPropertyChanged(nameof(TCPXmm));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's TCPYmm status </summary>
    public double TCPYmm
    {
      get { return tcpYmm; }
      set
      {
        if (tcpYmm == value) return;
        tcpYmm = value;
        OnPropertyChanged(nameof(TCPYmm));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's TCPZmm status </summary>
    public double TCPZmm
    {
      get { return tcpZmm; }
      set
      {
        if (tcpZmm == value) return;
        tcpZmm = value;
        OnPropertyChanged(nameof(TCPZmm));
      }
    }
    /// <summary> Property Binding to UI control to control the workspace's TCPADeg status </summary>
    public double TCPADeg
    {
      get { return tcpADeg; }
      set
      {
        if (tcpADeg == value) return;
        tcpADeg = value;
        OnPropertyChanged(nameof(TCPADeg));
      }
    }
    /// <summary> Property Binding to UI control to control the workspace's TCPBDeg status </summary>
    public double TCPBDeg
    {
      get { return tcpBDeg; }
      set
      {
        if (tcpBDeg == value) return;
        tcpBDeg = value;
        OnPropertyChanged(nameof(TCPBDeg));
      }
    }
    /// <summary> Property Binding to UI control to control the workspace's TCPCDeg status </summary>
    public double TCPCDeg
    {
      get { return tcpCDeg; }
      set
      {
        if (tcpCDeg == value) return;
        tcpCDeg = value;
        OnPropertyChanged(nameof(TCPCDeg));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's AnimationOn status </summary>
    public bool AnimationOn
    {
      get { return animationOn; }
      set
      {
        if (animationOn == value) return;
        animationOn = value;
        OnPropertyChanged(nameof(AnimationOn));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's AnimationSpeed status </summary>
    public double AnimationSpeed
    {
      get { return animationSpeed; }
      set
      {
        if (animationSpeed == value) return;
        // Clamped to 0.1..10. Values above 1 are rounded up to whole numbers, so 2.3 becomes 3,
        // while 0.5 stays 0.5. The 0.1 floor bounds the step count in JogWithInterpolation, e.g. a
        // 25 degree move at 0.1 gives 250 steps.
        if (value < 0.1) value = 0.1;
        else if (value > 10.0) value = 10.0;
        else if (value > 1.0) value = Math.Ceiling(value);
        else if (value > 1.0) value = Math.Floor(value);
        animationSpeed = value;
        OnPropertyChanged(nameof(AnimationSpeed));
      }
    }

    public bool AnalysisOn
    {
      get { return analysisOn; }
      set
      {
        if (analysisOn == value) return;
        analysisOn = value;
        OnPropertyChanged(nameof(AnalysisOn));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's CurrentPose status </summary>
    public int CurrentPose
    {
      get { return currentPose; }
      set
      {
        if (currentPose == value) return;
        // SetCurrentPose stores the new index itself before it looks up the target.
        SetCurrentPose(value);
        OnPropertyChanged(nameof(CurrentPose));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's RoboMaxFrames status </summary>
    public int RoboMaxFrames
    {
      get { return roboMaxFrames; }
      set
      {
        if (roboMaxFrames == value) return;
        roboMaxFrames = value;
        OnPropertyChanged(nameof(RoboMaxFrames));
      }
    }

    /// <summary>
    /// Initialize the values when View is loaded
    /// </summary>
    public AddPathViewModel()
    {
      analysisOn = false;
      MouseEvent.Instance.Enabled = true;
      planningOn = false;
      programGenerationOn = false;
      animationOn = false;
      // currentPose is still 0 here, so the setter returns early and no pose is applied.
      CurrentPose = 0;
      isCartesianJogging = false;

      Items = new ObservableCollection<LayupItem>();

      // Only layup-level items are built here, with -1 for layer and pass. The tree expands and
      // checks them according to each layup's visualization state.
      foreach (var layup in AddPath.Instance.LayupList)
      {
        var li = new LayupItem(LayupItemType.Layup, layup.LayupNumber, -1, -1, layup.Visualization.IsExpanded,
          layup.Visualization.IsChecked);
        this.Items.Add(li);
      }

      var workspace = AddPath.Instance.WorkSpace;
      if (workspace.IsRobotLoaded)
      {
        // Limits are set before the angles so bound sliders already have their range when the
        // angles arrive.
        this.A1MaxDegrees = workspace.HardA1MaxLimit;
        this.A2MaxDegrees = workspace.HardA2MaxLimit;
        this.A3MaxDegrees = workspace.HardA3MaxLimit;
        this.A4MaxDegrees = workspace.HardA4MaxLimit;
        this.A5MaxDegrees = workspace.HardA5MaxLimit;
        this.A6MaxDegrees = workspace.HardA6MaxLimit;
        this.A1MinDegrees = workspace.HardA1MinLimit;
        this.A2MinDegrees = workspace.HardA2MinLimit;
        this.A3MinDegrees = workspace.HardA3MinLimit;
        this.A4MinDegrees = workspace.HardA4MinLimit;
        this.A5MinDegrees = workspace.HardA5MinLimit;
        this.A6MinDegrees = workspace.HardA6MinLimit;
        // isCartesianJogging is false at this point. Each angle that differs from the field's
        // default of 0 runs JogAxis, which re-applies the robot's own current angle and redraws.
        this.A1Degrees = workspace.Robot.A1.CurrentPosition;
        this.A2Degrees = workspace.Robot.A2.CurrentPosition;
        this.A3Degrees = workspace.Robot.A3.CurrentPosition;
        this.A4Degrees = workspace.Robot.A4.CurrentPosition;
        this.A5Degrees = workspace.Robot.A5.CurrentPosition;
        this.A6Degrees = workspace.Robot.A6.CurrentPosition;

        // External axis values are filled only when the axis has rail geometry. Otherwise E1 and
        // E2 stay at 0.
        if (workspace.Axis7.RailGeometries.Count > 0)
        {
          this.E1MaxPosition = workspace.Axis7.HardLimitMax;
          this.E1MinPosition = workspace.Axis7.HardLimitMin;
          this.E1Position = workspace.Axis7.CurrentPosition;
        }

        if (workspace.Axis8.RailGeometries.Count > 0)
        {
          this.E2MaxPosition = workspace.Axis8.HardLimitMax;
          this.E2MinPosition = workspace.Axis8.HardLimitMin;
          this.E2Position = workspace.Axis8.CurrentPosition;
        }
      }
    }

    public bool AnalyzeLayupSimulation()
    {
      var analysis = AddPath.Instance.WorkSpace.SimulationAnalysis;
      ViewModelStaticMethods.RobotTreeViewSelectionChanged(null, this);
      // This runs while analysisOn is still false, so pose 0 is reached by a direct JogToPosition,
      // not by interpolation.
      SetCurrentPose(0); //to take the robot to pos 0 first

      var robot = AddPath.Instance.WorkSpace.Robot;
      // The fields are written directly, so no PropertyChanged is raised for the analysis or
      // animation flags around DoAnalysis.
      analysisOn = true;
      animationOn = false;
      var res = AddPath.Instance.WorkSpace.SimulationAnalysis.DoAnalysis();

      analysisOn = false;

      return res;
    }

    public void LoadExistingSetup(string path)
    {
      var fileFram = File3dm.Read(path);
      // Files that cannot be read, or that hold no plug-in data, leave the current setup
      // untouched.
      if (fileFram == null || fileFram.PlugInData.Count == 0) return;
      // Only the first data block written by this plug-in's Id is loaded.
      var fac = fileFram.PlugInData.FirstOrDefault(f => f.PlugInId == TalveLixPlugIn.Instance.Id);
      if (fac == null) return;
      AddPath.LoadAddPathData(RhinoDoc.ActiveDoc, fac.CreateReader(), new FileReadOptions());
    }

    public string FindPostProcessorVersion()
    {
      // Returns an empty string when no robot is loaded.
      var postProcessor = "";

      if (!AddPath.Instance.WorkSpace.IsRobotLoaded)
        return postProcessor;

      // Matching is case-insensitive. A manufacturer other than kuka, fanuc or abb gets the KUKA
      // revision label.
      string manufacturer = AddPath.Instance.WorkSpace.Robot.Manufacturer.ToLower();
      switch (manufacturer)
      {
        case "kuka":
          postProcessor += "AFP-XS Revision " + AddPathPostProcessor.KUKAPostProcessor.Revision + " (KUKA)";
          break;
        case "fanuc":
          postProcessor += "AFP-XS Revision " + AddPathPostProcessor.FANUCPostProcessor.Revision + " (Fanuc)";
          break;
        case "abb":
          postProcessor += "AFP-XS Revision " + AddPathPostProcessor.ABBPostProcessor.Revision + " (ABB)";
          break;
        default:
          postProcessor += "AFP-XS Revision " + AddPathPostProcessor.KUKAPostProcessor.Revision + " (KUKA)";
          break;
      }

      return postProcessor;
    }

    public void ResetRobotToZero()
    {
      if (AddPath.Instance.WorkSpace.IsRobotLoaded)
      {
        var robot = AddPath.Instance.WorkSpace.Robot;
        double t1 = 0, t2 = 0, t3 = 0, t4 = 0, t5 = 0, t6 = 0;
        var extAxis1 = AddPath.Instance.WorkSpace.Axis7.CurrentPosition;
        var extAxis2 = AddPath.Instance.WorkSpace.Axis8.CurrentPosition;

        // For KUKA the zero pose is A2 = -90 and A3 = 90. For every other manufacturer all six
        // joints are 0.
        if (robot.Manufacturer.ToLower() == "kuka")
        {
          t2 = -90.0;
          t3 = 90.0;
        }

        var pose = new RobotPose();
        // Eight entries per axis, the same count JogToPosition fills for E1 and E2. Every entry
        // holds the same value, so whichever index DoForwardKinematics returns gives the same
        // pose.
        for (int i = 0; i < 8; i++)
        {
          pose.A1.Add(t1);
          pose.A2.Add(t2);
          pose.A3.Add(t3);
          pose.A4.Add(t4);
          pose.A5.Add(t5);
          pose.A6.Add(t6);
          // The external axes keep their current positions. Only the robot joints are reset.
          pose.E1.Add(extAxis1);
          pose.E2.Add(extAxis2);
        }

        AddPath.Instance.WorkSpace.DoForwardKinematics(pose, out int index);

        //the above code will set robot to default 0 pose, 
        A1Degrees = robot.A1.CurrentPosition;
        // IsCartesianJogging is not set here, so each changed angle also runs JogAxis with the
        // value the robot already holds.
        A2Degrees = robot.A2.CurrentPosition;
        A3Degrees = robot.A3.CurrentPosition;
        A4Degrees = robot.A4.CurrentPosition;
        A5Degrees = robot.A5.CurrentPosition;
        A6Degrees = robot.A6.CurrentPosition;
        E1Position = AddPath.Instance.WorkSpace.Axis7.CurrentPosition;
        E2Position = AddPath.Instance.WorkSpace.Axis8.CurrentPosition;

        CalculateTCPPosition();
        AddPath.RedrawViews();
      }
    }

    public void DoForwardKinameticsExternalAxis(int axisNum, double targetPosition)
    {
      // Only axis numbers 7 and 8 act. Any other number does nothing, and the out values from the
      // axis kinematics are discarded.
      switch (axisNum)
      {
        case 7:
          AddPath.Instance.WorkSpace.Axis7.DoForwardKinematics(targetPosition, out var t1);
          E1Position = AddPath.Instance.WorkSpace.Axis7.CurrentPosition;
          break;
        case 8:
          AddPath.Instance.WorkSpace.Axis8.DoForwardKinematics(targetPosition, out var t2);
          E2Position = AddPath.Instance.WorkSpace.Axis8.CurrentPosition;
          break;
      }
    }

    /// <summary> Loads a robot file (*.addr) into the workspace, places it at the workspace robot position and takes its limits </summary>
    public void LoadRobot(string path)
    {
      // A file that fails to deserialize leaves the current robot and workspace unchanged.
      if (!Robot.LoadRobotSerialization(path, out var robot)) return;
      var workspace = AddPath.Instance.WorkSpace;
      workspace.Robot = robot;
      workspace.IsRobotLoaded = true;
      workspace.RobotLocation = path;
      // The root is placed before the limits are fetched and the TCP is computed, so both use the
      // new placement.
      robot.SetRobotRoot(workspace.RobotX, workspace.RobotY, workspace.RobotZ, workspace.RobotA, workspace.RobotB,
        workspace.RobotC, Plane.WorldXY);
      workspace.FetchLimits();
      RobotName = robot.Manufacturer + " " + robot.ModelName;
      CalculateTCPPosition();
      AddPath.RedrawViews();
    }

    /// <summary> Loads a tool file (*.addt) onto the loaded robot </summary>
    public void LoadTool(string path)
    {
      // A failed load yields a null tool and nothing changes.
      RobotTool.LoadTool(path, out var tool);
      if (tool == null) return;
      var workspace = AddPath.Instance.WorkSpace;
      workspace.Robot.RobotTool = tool;
      workspace.IsToolLoaded = true;
      workspace.ToolLocation = path;
      // Called after the tool is assigned to the robot, so it orients against the robot that now
      // carries it.
      tool.OrientOnRobot(workspace.Robot);
      AddPath.RedrawViews();
    }

    public void LoadExternalAxis(int axisNum, string path)
    {
      RobotExternalAxis.LoadRobotExternalAxis(path, out var tempAxis);
      if (tempAxis == null) return;
      // Any axis number other than 7 is treated as axis 8.
      if (axisNum == 7) //for linear track
      {
        tempAxis.AxisNumber = 7;
        var targetAxis = AddPath.Instance.WorkSpace.Axis7;
        // The loaded data is copied into the existing workspace axis object, so code holding Axis7
        // keeps a valid reference.
        targetAxis.CopyFrom(tempAxis);

        targetAxis.SetAxisLocation(targetAxis.PosX, targetAxis.PosY, targetAxis.PosZ, targetAxis.PosA,
          targetAxis.PosB, targetAxis.PosC, AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane, false);
        targetAxis.ParentRobot = AddPath.Instance.WorkSpace.Robot;

        //if the track is linear track, then the robot's root is same as track's root
        //if the track is clamp/arm, then the robot's root should be equal to worldplane
        if (tempAxis.ExternalAxisType == EnumClass.RobotExternalAxisType.LinearTrack)
        {
          // Zero offsets, so the robot root coincides with the track's RobotRootPlane.
          AddPath.Instance.WorkSpace.Robot.SetRobotRoot(0, 0, 0, 0, 0, 0, targetAxis.RobotRootPlane);
        }
        else
        {
          AddPath.Instance.WorkSpace.Robot.SetRobotRoot(0, 0, 0, 0, 0, 0,
            AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane);
        }

        // The meshes are rebuilt from scratch: rail geometry forms the moving mesh and base
        // geometry the static mesh.
        targetAxis.CombinedStaticMesh = new Mesh();
        targetAxis.CombinedMovingMesh = new Mesh();
        targetAxis.RailGeometries.ForEach(m => targetAxis.CombinedMovingMesh.Append(m));
        targetAxis.BaseGeometries.ForEach(m => targetAxis.CombinedStaticMesh.Append(m));

        targetAxis.IsValid = true;

        E1MaxPosition = targetAxis.HardLimitMax;
        E1MinPosition = targetAxis.HardLimitMin;
        E1Position = targetAxis.CurrentPosition;

        E1Units = RobotExternalAxis.ExternalAxisUnitsToString(targetAxis.AxisUnits);

        // CopyFrom changed these values behind the bindings, so the notifications are raised by
        // hand.
        OnPropertyChanged(nameof(E1BiasAngle));
        OnPropertyChanged(nameof(E1IKMin));
        OnPropertyChanged(nameof(E1IKMax));
        // The slider range sits one unit inside the soft limits. Soft limits of 0 and 3000 give a
        // slider from 1 to 2999.
        E1RangeSliderMin = targetAxis.SoftLimitMin + 1.0;
        E1RangeSliderMax = targetAxis.SoftLimitMax - 1.0;

        AddPath.Instance.WorkSpace.Axis7Location = path;
      }
      else //for Rotating mandrel and turn table
      {
        tempAxis.AxisNumber = 8;
        var targetAxis = AddPath.Instance.WorkSpace.Axis8;

        // This check runs before CopyFrom, so a rejected file leaves Axis8 as it was.
        if (tempAxis.ExternalAxisType == EnumClass.RobotExternalAxisType.LinearTrack)
        {
          AddPath.ShowMessage("Selected external axis is of type 'Linear Track'.\nAxis 8 can only be of type 'Rotating Mandrel' or 'Turn Table'",
            "Invalid type of external axis");
          return;
        }

        targetAxis.CopyFrom(tempAxis);
        targetAxis.SetAxisLocation(targetAxis.PosX, targetAxis.PosY, targetAxis.PosZ, targetAxis.PosA,
          targetAxis.PosB, targetAxis.PosC, AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane, false);
        targetAxis.ParentRobot = AddPath.Instance.WorkSpace.Robot;

        targetAxis.IsValid = true;
        targetAxis.CombinedStaticMesh = new Mesh();
        targetAxis.CombinedMovingMesh = new Mesh();
        targetAxis.RailGeometries.ForEach(m => targetAxis.CombinedMovingMesh.Append(m));
        targetAxis.BaseGeometries.ForEach(m => targetAxis.CombinedStaticMesh.Append(m));


        this.E2MaxPosition = targetAxis.HardLimitMax;
        this.E2MinPosition = targetAxis.HardLimitMin;
        this.E2Position = targetAxis.CurrentPosition;

        E2Units = RobotExternalAxis.ExternalAxisUnitsToString(targetAxis.AxisUnits);
        AddPath.Instance.WorkSpace.Axis8Location = path;
      }
      AddPath.RedrawViews();
    }

    private void CalculateTCPPosition()
    {
      TCPXmm = GetTCPX();
      TCPYmm = GetTCPY();
      TCPZmm = GetTCPZ();
      TCPADeg = GetTCPA();
      TCPBDeg = GetTCPB();
      TCPCDeg = GetTCPC();
    }

    private double GetTCPX()
    {
      Plane plane;
      // A reference outside 0..3 falls back to the world plane.
      switch (TCPPositionReference)
      {
        case 0:
          plane = AddPath.Instance.WorkSpace.Base.CPlane.Plane;
          break;
        case 1:
          plane = AddPath.Instance.WorkSpace.Robot.RobotRoot;
          break;
        case 2:
          plane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
          break;
        case 3:
          plane = AddPath.Instance.WorkSpace.CustomPositioningReferencePlane;
          break;
        default:
          plane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
          break;
      }

      // The TCP origin is expressed in the reference plane's coordinates, so X, Y and Z are
      // offsets along that plane's axes.
      plane.RemapToPlaneSpace(AddPath.Instance.WorkSpace.Robot.CurrentToolTCP.Origin, out var tcppos);

      return tcppos.X;
    }

    private double GetTCPY()
    {
      Plane plane;
      switch (TCPPositionReference)
      {
        case 0:
          plane = AddPath.Instance.WorkSpace.Base.CPlane.Plane;
          break;
        case 1:
          plane = AddPath.Instance.WorkSpace.Robot.RobotRoot;
          break;
        case 2:
          plane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
          break;
        case 3:
          plane = AddPath.Instance.WorkSpace.CustomPositioningReferencePlane;
          break;
        default:
          plane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
          break;
      }

      plane.RemapToPlaneSpace(AddPath.Instance.WorkSpace.Robot.CurrentToolTCP.Origin, out var tcppos);

      return tcppos.Y;
    }

    private double GetTCPZ()
    {
      Plane plane;
      switch (TCPPositionReference)
      {
        case 0:
          plane = AddPath.Instance.WorkSpace.Base.CPlane.Plane;
          break;
        case 1:
          plane = AddPath.Instance.WorkSpace.Robot.RobotRoot;
          break;
        case 2:
          plane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
          break;
        case 3:
          plane = AddPath.Instance.WorkSpace.CustomPositioningReferencePlane;
          break;
        default:
          plane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
          break;
      }

      plane.RemapToPlaneSpace(AddPath.Instance.WorkSpace.Robot.CurrentToolTCP.Origin, out var tcppos);

      return tcppos.Z;
    }

    private double GetTCPA()
    {
      Plane plane;

      switch (TCPPositionReference)
      {
        case 0:
          plane = AddPath.Instance.WorkSpace.Base.CPlane.Plane;
          break;
        case 1:
          plane = AddPath.Instance.WorkSpace.Robot.RobotRoot;
          break;
        case 2:
          plane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
          break;
        case 3:
          plane = AddPath.Instance.WorkSpace.CustomPositioningReferencePlane;
          break;
        default:
          plane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
          break;
      }

      // The three Euler angles come back as x, y and z. A takes z, B takes y and C takes x.
      AddPath.RobotFrameToEulerAngles(AddPath.Instance.WorkSpace.Robot.CurrentToolTCP, plane,
        out double x, out double y, out double z);

      return z;
    }

    private double GetTCPB()
    {
      Plane plane;
      switch (TCPPositionReference)
      {
        case 0:
          plane = AddPath.Instance.WorkSpace.Base.CPlane.Plane;
          break;
        case 1:
          plane = AddPath.Instance.WorkSpace.Robot.RobotRoot;
          break;
        case 2:
          plane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
          break;
        case 3:
          plane = AddPath.Instance.WorkSpace.CustomPositioningReferencePlane;
          break;
        default:
          plane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
          break;
      }

      AddPath.RobotFrameToEulerAngles(AddPath.Instance.WorkSpace.Robot.CurrentToolTCP, plane,
        out double x, out double y, out double z);

      return y;
    }

    private double GetTCPC()
    {
      Plane plane;
      switch (TCPPositionReference)
      {
        case 0:
          plane = AddPath.Instance.WorkSpace.Base.CPlane.Plane;
          break;
        case 1:
          plane = AddPath.Instance.WorkSpace.Robot.RobotRoot;
          break;
        case 2:
          plane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
          break;
        case 3:
          plane = AddPath.Instance.WorkSpace.CustomPositioningReferencePlane;
          break;
        default:
          plane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
          break;
      }

      AddPath.RobotFrameToEulerAngles(AddPath.Instance.WorkSpace.Robot.CurrentToolTCP, plane,
        out double x, out double y, out double z);

      return x;
    }

    public void Jog(int dir)
    {
      try
      {
        // Plane is a value type, so this is a copy and the robot's TCP is not changed until the
        // jog is applied.
        Plane target = AddPath.Instance.WorkSpace.Robot.CurrentToolTCP;
        double increment = 0;
        // Only indices 0 to 6 map to a step. Any other index leaves the increment at 0, so the jog
        // does not move.
        switch (JogIncreament)
        {
          case 0:
            increment = 0.01; break;
          case 1:
            increment = 0.05; break;
          case 2:
            increment = 0.10; break;
          case 3:
            increment = 0.50; break;
          case 4:
            increment = 1.00; break;
          case 5:
            increment = 5.00; break;
          case 6:
            increment = 10.00; break;
        }
        // The sign of dir sets the direction and its size scales the step. Every selected
        // component moves by the same amount.
        double x = this.JogXSelected ? (dir * increment) : 0.00;
        double y = this.JogYSelected ? (dir * increment) : 0.00;
        double z = this.JogZSelected ? (dir * increment) : 0.00;

        double a = this.JogASelected ? (dir * increment) : 0.00;
        double b = this.JogBSelected ? (dir * increment) : 0.00;
        double c = this.JogCSelected ? (dir * increment) : 0.00;

        // The translation is along the TCP's own axes, not the reference plane's.
        var newDesiredOrigin = target.PointAt(x, y, z);
        Plane newDesiredOriented = new Plane(target);
        newDesiredOriented.Origin = newDesiredOrigin;

        // Rotations are applied C about X, then B about Y, then A about Z. Each axis is read after
        // the previous rotation, so the order changes the result.
        newDesiredOriented.Rotate(RhinoMath.ToRadians(c), newDesiredOriented.XAxis);
        newDesiredOriented.Rotate(RhinoMath.ToRadians(b), newDesiredOriented.YAxis);
        newDesiredOriented.Rotate(RhinoMath.ToRadians(a), newDesiredOriented.ZAxis);

        this.JogToPosition(newDesiredOriented);
      }
      catch (Exception exc)
      {
        // Any failure is reported to the user and the robot stays where it was.
        AddPath.ShowMessage(exc.ToString(), "Runtime Error Occured");
      }
    }

    /// <summary> Update the view to specified robot pose location </summary>
    public void SetCurrentPose(int value)
    {
      try
      {
        var oldVal = currentPose;
        // The index is stored before the lookup, so it holds the new value even when the lookup
        // throws.
        currentPose = value;
        // ElementAt throws past the end of the list, and throws ArgumentNullException when
        // TargetPositions is null. The catch below handles the latter.
        var tp = AddPath.Instance.WorkSpace.Robot.TargetPositions.ElementAt(currentPose);
        if (tp == null)
        {
          tp = null;
        }
        RobotPose target = tp;
        if (target == null) return;
        // Animation and analysis interpolate to the pose. Otherwise the robot jumps there
        // directly.
        if (AnimationOn || AnalysisOn)
        {
          AnimateToNextPose(target);
        }
        else
        {
          JogToPosition(target, true, true, out var _);
        }
      }
      catch (Exception exc)
      {
        // A null target list is reported with a hint, and a thread abort is silent. Every other
        // exception is shown in full.
        if (exc.GetType() == typeof(System.ArgumentNullException))
        {
          AddPath.ShowMessage("Select different item and reselect the original item in the layup simulation list",
            "Newly loaded robot could not find target positions");
        }
        else
          if (exc.GetType() != typeof(System.Threading.ThreadAbortException))
          AddPath.ShowMessage(exc.ToString(), "");
        // Written on the field, so the animation loop stops without a PropertyChanged for
        // AnimationOn.
        animationOn = false;
      }
    }

    /// <summary> Interpolates the robot to next pose so that animation can be shown </summary>
    private void AnimateToNextPose(RobotPose targetPose)
    {
      try
      {
        //show the progress in rhino tree using animation colours and highlights
        int activeLayer = 0;
        int activeLayup = 0;
        int activePass = 0;

        LayupItem activeLayupItem = null;
        LayupItem activeLayerItem = null;
        LayupItem activePassItem = null;
        LayupItem activeVisibleLayerItem = null;

        // Tree highlighting happens only during animation. Analysis moves without touching the
        // tree.
        if (AnimationOn)
        {
          activeLayer = targetPose.CartesianPlane.ParentPass.ParentLayer.LayerNumber;
          activeLayup = targetPose.CartesianPlane.ParentPass.ParentLayer.ParentLayup.LayupNumber;
          activePass = targetPose.CartesianPlane.ParentPass.PassNumber;

          // First throws when no item has the number. The catch below then reports it, and the
          // move is skipped.
          activeLayupItem = AddPath.Instance.AddPathViewModel.Items.First(l => l.LayupNumber == activeLayup);
          activeLayerItem = activeLayupItem.Children.First(l => l.LayerNumber == activeLayer);
          activePassItem = activeLayerItem.Children.First(p => p.PassNumber == activePass);

          activeVisibleLayerItem = null;
          // The layer before the active one is kept so it can be hidden when the last layer is
          // reached.
          if (activeLayer > 0)
            activeVisibleLayerItem = activeLayupItem.Children.First(l => l.LayerNumber == activeLayer - 1);

          activeLayupItem.RobotSimBackColor = Brushes.LightGreen;
          activeLayupItem.IsExpanded = true;
          activeLayerItem.RobotSimBackColor = Brushes.LightGreen;
          activeLayerItem.IsExpanded = true;

          activePassItem.RobotSimBackColor = Brushes.LightGreen;
          activePassItem.IsRoboSelected = true;
          if (!activeLayerItem.Show)
            activeLayerItem.Show = true;
        }

        // The result and message are not checked here. Highlights are cleared whether or not the
        // move succeeded.
        JogWithInterpolation(targetPose, out var message, out var _);

        if (AnimationOn)
        {
          if (activeLayupItem != null)
            activeLayupItem.RobotSimBackColor = Brushes.Transparent;
          if (activeLayerItem != null)
            activeLayerItem.RobotSimBackColor = Brushes.Transparent;
          if (activePassItem != null)
            activePassItem.RobotSimBackColor = Brushes.Transparent;
          // The pass stays selected until its last frame has been shown.
          if (targetPose.CartesianPlane == targetPose.CartesianPlane.ParentPass.RobotFramesList.Last)
            if (activePassItem != null)
              activePassItem.IsRoboSelected = false;

          //if we are at last layer, then hide the previous layer
          if (activeLayer == activeLayupItem.Children.Last(l => !l.Supress).LayerNumber)
            if (activeVisibleLayerItem != null)
            {
              activeVisibleLayerItem.IsExpanded = false;
              activeVisibleLayerItem.Show = false;
            }
        }
      }
      catch (Exception e)
      {
        AddPath.ShowMessage(e.ToString(),"AnimateToNextPose()");
      }
    }

    /// <summary> Function loops through all the frames and shows the motion using animations </summary>
    public bool AnimateRobot()
    {
      // The frame count is read once, so changes to RoboMaxFrames during the run are not seen.
      int maxFrames = this.RoboMaxFrames;
      // A finished run restarts from pose 0.
      if (this.CurrentPose >= maxFrames)
      {
        this.CurrentPose = 0;
      }

      MouseEvent.Instance.Enabled = true;
      RhinoApp.SetCommandPrompt("Animation will pause when interacting with viewport");

      // The TCP trace is cleared at every start, so it only shows the current run.
      AddPath.Instance.WorkSpace.Robot.TcpTraceCurve = null;
      if (AddPath.Instance.WorkSpace.Robot.TcpTraceCurvePoints == null) AddPath.Instance.WorkSpace.Robot.TcpTraceCurvePoints = new RhinoList<Point3d>();
      AddPath.Instance.WorkSpace.Robot.TcpTraceCurvePoints.Clear();


      while (this.AnimationOn)
      {
        // While PauseAnimation is true, the loop keeps polling without advancing the pose.
        if (MouseEvent.Instance.PauseAnimation == false)
        {
          try
          {
            // The loop stops after setting pose maxFrames. Starting at 0 with maxFrames 3, poses
            // 1, 2 and 3 are visited.
            if (maxFrames <= 0 || currentPose >= maxFrames)
            {
              animationOn = false;
              break;
            }
            // SetCurrentPose catches its own errors and clears animationOn, which ends the loop on
            // the next check.
            this.CurrentPose++;
          }
          catch (Exception e)
          {
            AddPath.ShowMessage(e.ToString(),"Runtime Error Occured");
            animationOn = false;
            break;
          }
        }
      }
      RhinoApp.SetCommandPrompt("");
      // Always returns false.
      return false;
    }

    public void JogToPosition(double x, double y, double z, double a, double b, double c)
    {
      IsCartesianJogging = true;
      Plane target;
      // A reference outside 0..3 uses the base plane here.
      switch (TCPPositionReference)
      {
        case 0:
          target = new Plane(AddPath.Instance.WorkSpace.Base.CPlane.Plane);
          break;
        case 1:
          target = new Plane(AddPath.Instance.WorkSpace.Robot.RobotRoot);
          break;
        case 2:
          target = new Plane(AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane);
          break;
        case 3:
          target = new Plane(AddPath.Instance.WorkSpace.CustomPositioningReferencePlane);
          break;
        default:
          target = new Plane(AddPath.Instance.WorkSpace.Base.CPlane.Plane);
          break;
      }

      // x, y and z are absolute coordinates in the reference plane, not offsets from the current
      // TCP.
      var newDesiredOrigin = target.PointAt(x, y, z);
      Plane newDesiredOriented = new Plane(target);
      newDesiredOriented.Origin = newDesiredOrigin;
      // Rotations run A about Z, then B about Y, then C about X, each about the axes left by the
      // previous rotation.
      newDesiredOriented.Rotate(RhinoMath.ToRadians(a), newDesiredOriented.ZAxis);
      newDesiredOriented.Rotate(RhinoMath.ToRadians(b), newDesiredOriented.YAxis);
      newDesiredOriented.Rotate(RhinoMath.ToRadians(c), newDesiredOriented.XAxis);
      JogToPosition(newDesiredOriented);
    }

    public void JogToPosition(Plane target)
    {
      // An unset or invalid plane clears the jogging flag and leaves the robot unmoved.
      if (target == Plane.Unset || !target.IsValid) { IsCartesianJogging = false; return; }
      // Kept true while the pose is applied, so the angle setters mirror the robot instead of
      // driving it again through JogAxis.
      IsCartesianJogging = true;

      // A cartesian jog is always solved as a PTP move.
      Frame f = new Frame
      {
        MotionType = EnumClass.MotionType.PTP
      };
      f.CPlane.Plane = new Plane(target);
      RobotPose pose = new RobotPose
      {
        CartesianPlane = f
      };
      JogToPosition(pose, true, true, out var _);
      IsCartesianJogging = false;
    }

    public bool JogToPosition(RobotPose pose, bool verbose, bool refreshView, out string robotUpdateMessage)
    {
      robotUpdateMessage = "";
      // LIN and PTP are solved differently. Any other motion type skips inverse kinematics and
      // uses the pose as it is.
      switch (pose.CartesianPlane.MotionType)
      {
        case EnumClass.MotionType.LIN:
          if (!AddPath.Instance.WorkSpace.DoInverseKinematics(pose, out var _))
          {
            //if no such position exists within the range of robot
            if (verbose)
            {
              AddPath.ShowMessage("Cannot go to this position since it is out of robot range", "Can't reach here");
            }
            return false;
          }
          break;
        case EnumClass.MotionType.PTP:
          bool result = false;
          //we use this stage trick to get the robot axes angles for this point. this way we get exact angles for linear track position, for which we can calculate robot angles
          if (AddPath.Instance.WorkSpace.Axis7.ExternalAxisType == EnumClass.RobotExternalAxisType.LinearTrack)
          {
            // On a linear track, the axis solves a stage pose first, and the robot's angles are
            // solved relative to that stage.
            AddPath.Instance.WorkSpace.Axis7.DoInverseKinematics(pose.CartesianPlane.CPlane.Plane, pose, out var stagePose, out var dummy);
            result = AddPath.Instance.WorkSpace.Robot.DoInverseKinematics(stagePose, pose);
          }
          else
          {
            //for rotating platform, there is no virtual stage, we rotate plane with option to go around
            result = AddPath.Instance.WorkSpace.Robot.DoInverseKinematics(pose.CartesianPlane.CPlane.Plane, pose);
          }
          if (!result)
          {
            if (verbose)
            {
              AddPath.ShowMessage("Cannot go to this position since it is out of robot range",
                "Can't reach here");
            }
            return false;
          }
          break;
      }

      // Empty external axis lists get eight copies of the current position, so any solution index
      // from DoForwardKinematics finds a value.
      if (pose.E1.Count == 0)
      {
        for (int i = 0; i < 8; i++)
          pose.E1.Add(AddPath.Instance.WorkSpace.Axis7.CurrentPosition);
      }

      if (pose.E2.Count == 0)
      {
        for (int i = 0; i < 8; i++)
          pose.E2.Add(AddPath.Instance.WorkSpace.Axis8.CurrentPosition);
      }

      AddPath.Instance.WorkSpace.DoForwardKinematics(pose, out var index);

      //we need to call this because we are not rebuilding the same robot from scratch, cuz we are not using linear move function
      //which would rebuild the robot with new parameter with each tool change. there is a better way of doing it but might take
      //bit of time so we have to do it her, if user uses a jog function
      if (!refreshView)
        AddPath.Instance.WorkSpace.UpdateRobotState(out robotUpdateMessage);

      // index is the solution DoForwardKinematics applied. The same index selects the
      // configuration shown in the list.
      A1Degrees = pose.A1[index];
      A2Degrees = pose.A2[index];
      A3Degrees = pose.A3[index];
      A4Degrees = pose.A4[index];
      A5Degrees = pose.A5[index];
      A6Degrees = pose.A6[index];
      E1Position = pose.E1[index];
      E2Position = pose.E2[index];

      CalculateTCPPosition();

      RobotConfiguration = AddPath.Instance.WorkSpace.Robot.GetRobotConfiguration(pose);
      SeletedConfigurationIndex = index;
      CurrentRobotPose = pose;

      if (refreshView)
      {
        AddPath.RedrawViews();
      }

      // The early returns above leave IsCartesianJogging unchanged. The Plane overload clears it
      // after this call.
      IsCartesianJogging = false;
      return true;
    }

    /// <summary>
    /// Moves the robot and the external axes to the target pose, in steps of AnimationSpeed degrees while animating,
    /// and checks the robot state there as the simulation analysis options ask
    /// </summary>
    /// <param name="target">Target pose; its joint values are solved by inverse kinematics</param>
    /// <param name="message">Limit, workspace and collision report, empty when there is none</param>
    /// <param name="tcp">Transform of the tool TCP from its start to the target</param>
    /// <returns>false when the target is out of reach or the robot could not be moved</returns>
    public bool JogWithInterpolation(RobotPose target, out string message, out Rhino.Geometry.Transform tcp)
    {
      message = "";
      tcp = Rhino.Geometry.Transform.Identity;
      var workspace = AddPath.Instance.WorkSpace;
      var robot = workspace.Robot;
      Plane startTCP = robot.CurrentToolTCP;

      if (!workspace.DoInverseKinematics(target, out var _))
      {
        robot.RobotState = EnumClass.RobotState.OutOfReach;
        message = "Error: Target is out of robot reach";
        return false;
      }

      int index = robot.PickOptimumIKSolution(target);
      RhinoList<double>[] goal = { target.A1, target.A2, target.A3, target.A4, target.A5, target.A6, target.E1, target.E2 };
      double[] start = { robot.A1.CurrentPosition, robot.A2.CurrentPosition, robot.A3.CurrentPosition, robot.A4.CurrentPosition,
        robot.A5.CurrentPosition, robot.A6.CurrentPosition, workspace.Axis7.CurrentPosition, workspace.Axis8.CurrentPosition };
      // Step count is set by the largest of the six joint moves only. The external axes are
      // interpolated over the same steps.
      double largestMove = Enumerable.Range(0, 6).Max(i => Math.Abs(goal[i][index] - start[i]));
      // Moves are split into steps of at most AnimationSpeed. A 25 degree move at speed 10 takes 3
      // steps of about 8.33 degrees. Outside animation it is one step.
      int steps = AnimationOn ? Math.Max(1, (int)Math.Ceiling(largestMove / AnimationSpeed)) : 1;

      for (int step = 1; step <= steps; step++)
      {
        var pose = new RobotPose();
        RhinoList<double>[] values = { pose.A1, pose.A2, pose.A3, pose.A4, pose.A5, pose.A6, pose.E1, pose.E2 };
        for (int i = 0; i < values.Length; i++)
          values[i].Add(start[i] + (goal[i][index] - start[i]) * step / steps);

        var error = workspace.DoForwardKinematics(pose, out var _);
        if (error != EnumClass.RobotSimulationError.None)
        {
          message = "Error: Robot could not be moved, " + error;
          return false;
        }

        if (workspace.TraceTCP)
        {
          robot.TcpTraceCurvePoints.Add(robot.CurrentToolTCP.Origin);
          // A curve needs at least two points, so it is built from the second point on.
          if (robot.TcpTraceCurvePoints.Count > 1)
            robot.TcpTraceCurve = new PolylineCurve(robot.TcpTraceCurvePoints);
        }

        if (AnimationOn)
          AddPath.RedrawViews();
      }

      // Set so the angle setters below only mirror the robot's state and do not move it again.
      IsCartesianJogging = true;
      A1Degrees = robot.A1.CurrentPosition;
      A2Degrees = robot.A2.CurrentPosition;
      A3Degrees = robot.A3.CurrentPosition;
      A4Degrees = robot.A4.CurrentPosition;
      A5Degrees = robot.A5.CurrentPosition;
      A6Degrees = robot.A6.CurrentPosition;
      E1Position = workspace.Axis7.CurrentPosition;
      E2Position = workspace.Axis8.CurrentPosition;
      IsCartesianJogging = false;
      CalculateTCPPosition();
      CurrentRobotPose = target;
      tcp = Rhino.Geometry.Transform.PlaneToPlane(startTCP, robot.CurrentToolTCP);

      workspace.UpdateRobotState(out string stateMessage);
      var analysis = workspace.SimulationAnalysis;
      // Only states whose check is enabled in the analysis options are reported. Others leave the
      // message empty.
      if ((robot.RobotState == EnumClass.RobotState.AxisHardLimitHit && analysis.CheckHardLimits)
          || (robot.RobotState == EnumClass.RobotState.WorkSpaceViolation && analysis.CheckWorkspace)
          || (robot.RobotState == EnumClass.RobotState.AxisSoftLimitHit && analysis.CheckSoftLimits))
        message = stateMessage;
      if (analysis.CheckCollision && robot.CheckForSelfCollision())
        message += (message != "" ? "\n" : "") + "Error: Robot collides with itself";
      // Returns true even when a limit, workspace or collision message was produced. Only reach
      // and movement failures return false.
      return true;
    }

    /// <summary> Moves one robot axis (0 to 5 for A1 to A6) to the angle by forward kinematics, unless the robot is jogged in cartesian space </summary>
    private void JogAxis(int axisIndex, double angle)
    {
      // Skipped during cartesian jogging, when the angle properties only mirror a move already
      // made.
      if (IsCartesianJogging) return;
      var robot = AddPath.Instance.WorkSpace.Robot;
      // The other five joints keep their current angles, and only axisIndex (0 to 5) changes.
      double[] angles = { robot.A1.CurrentPosition, robot.A2.CurrentPosition, robot.A3.CurrentPosition,
        robot.A4.CurrentPosition, robot.A5.CurrentPosition, robot.A6.CurrentPosition };
      angles[axisIndex] = angle;
      var pose = new RobotPose();
      RhinoList<double>[] values = { pose.A1, pose.A2, pose.A3, pose.A4, pose.A5, pose.A6 };
      for (int i = 0; i < values.Length; i++)
        values[i].Add(angles[i]);
      // Uses the robot's own forward kinematics, so the external axes are not touched.
      robot.DoForwardKinematics(pose, out var _);
      CalculateTCPPosition();
      AddPath.RedrawViews();
    }

    /// <summary> Moves an external axis (7 or 8) to the position, unless the robot is jogged in cartesian space </summary>
    private void JogExternalAxis(int axisNum, double position)
    {
      // Skipped during cartesian jogging for the same reason as JogAxis.
      if (IsCartesianJogging) return;
      DoForwardKinameticsExternalAxis(axisNum, position);
      CalculateTCPPosition();
      AddPath.RedrawViews();
    }

    private void SetA1Value(double value)
    {
      // The field is set before jogging, so a skipped jog still shows the new value.
      a1Degrees = value;
      JogAxis(0, value);
    }

    private void SetA2Value(double value)
    {
      a2Degrees = value;
      JogAxis(1, value);
    }

    private void SetA3Value(double value)
    {
      a3Degrees = value;
      JogAxis(2, value);
    }

    private void SetA4Value(double value)
    {
      a4Degrees = value;
      JogAxis(3, value);
    }

    private void SetA5Value(double value)
    {
      a5Degrees = value;
      JogAxis(4, value);
    }

    private void SetA6Value(double value)
    {
      a6Degrees = value;
      JogAxis(5, value);
    }

    private void SetE1Value(double value)
    {
      e1Position = value;
      JogExternalAxis(7, value);
    }

    private void SetE2Value(double value)
    {
      e2Position = value;
      JogExternalAxis(8, value);
    }


    /// <summary> Property Binding to UI control to control the workspace's OverrideTCP status </summary>
    public bool OverrideTCP
    {
      get { return AddPath.Instance.WorkSpace.OverrideTCP; }
      set
      {
        if (OverrideTCP == value) return;
        AddPath.Instance.WorkSpace.OverrideTCP = value;
        OnPropertyChanged(nameof(OverrideTCP));
      }
    }

    /// <summary> Property Binding to UI control to control the workspace's OverrideBase status </summary>
    public bool OverrideBase
    {
      get { return AddPath.Instance.WorkSpace.OverrideBase; }
      set
      {
        if (OverrideBase == value) return;
        AddPath.Instance.WorkSpace.OverrideBase = value;
        OnPropertyChanged(nameof(OverrideBase));
      }
    }
    
    /// <summary> Property Binding to UI control to control the workspace's PostProcessorVersion status </summary>
    public string PostProcessorVersion
    {
      get { return AddPath.Instance.WorkSpace.PostProcessorVersion; }
      set
      {
        if (string.Equals(PostProcessorVersion, value, StringComparison.Ordinal)) return;
        AddPath.Instance.WorkSpace.PostProcessorVersion = value;
        OnPropertyChanged(nameof(PostProcessorVersion));
      }
    }

    public RobotPose CurrentRobotPose
    {
      get { return currentRobotPose; }
      set
      {
        if (Equals(currentRobotPose, value)) return;

        currentRobotPose = value;
        OnPropertyChanged(nameof(CurrentRobotPose));
      }
    }

    public bool ProgramGenerationOn
    {
      get { return programGenerationOn; }
      set
      {
        if (programGenerationOn == value) return;
        programGenerationOn = value;
        OnPropertyChanged(nameof(ProgramGenerationOn));
      }
    }
  }
}
