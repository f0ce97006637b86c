/*
 * Shows and edits the robot, tool (TCP), base and home-position setup held in the shared
 * AddPath.Instance.WorkSpace. Fields are filled from that workspace when the tab is built. Each
 * group is written back through its apply handler, either by a button or on every key release
 * while one of its boxes has focus. The robot and tool load and clear handlers switch the related
 * buttons and the simulate tab's robot controls on or off, and push axis limits into the parent
 * panel's view model. Geometry changes end with AddPath.RedrawViews so the viewports show the new
 * state.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace TalveLix
{
  /// <summary>
  /// Interaction logic for SetupTab.xaml
  /// </summary>
  public partial class SetupTab : UserControl
  {
    /// <summary>
    /// Owning panel, used to reach its shared ViewModel and its simulateTab when robot state
    /// changes.
    /// </summary>
    private readonly AddPathPanel parentPanel;
    public SetupTab(AddPathPanel parent)
    {
      this.parentPanel = parent;
      // Must run before the two calls below, because they read and write the named XAML controls
      // that InitializeComponent creates.
      InitializeComponent();
      InitializeTCPBaseHomeData();
      CheckIfRobotAndToolLoaded();

    }

    /// <summary>
    /// Only enables controls and never disables them, so it reflects load state at construction
    /// time; the clear handlers do the disabling later.
    /// </summary>
    private void CheckIfRobotAndToolLoaded()
    {
      if (AddPath.Instance.WorkSpace.IsRobotLoaded)
      {
        EditRobotDetails.IsEnabled = true;
      }
      if (AddPath.Instance.WorkSpace.IsToolLoaded)
      {
        ImportToolDefaultsButton.IsEnabled = true;
      }
    }

    private void InitializeTCPBaseHomeData()
    {
      workSpaceBase.Items.Clear();
      workSpaceTool.Items.Clear();
      // Adds 33 entries, the integers 0 through 32, so each entry's index equals its value;
      // ApplyBaseButton_Click and workSpaceBase_SelectionChanged rely on this when they pass
      // SelectedIndex as the base number.
      for (int i = 0; i <= 32; i++)
      {
        workSpaceBase.Items.Add(i);
        workSpaceTool.Items.Add(i);

      }
      workSpaceBase.SelectedIndex = 0;
      workSpaceTool.SelectedIndex = 0;

      BaseX.Text = AddPath.Instance.WorkSpace.BaseX.ToString();
      BaseY.Text = AddPath.Instance.WorkSpace.BaseY.ToString();
      BaseZ.Text = AddPath.Instance.WorkSpace.BaseZ.ToString();
      BaseA.Text = AddPath.Instance.WorkSpace.BaseA.ToString();
      BaseB.Text = AddPath.Instance.WorkSpace.BaseB.ToString();
      BaseC.Text = AddPath.Instance.WorkSpace.BaseC.ToString();
      BaseName.Text = AddPath.Instance.WorkSpace.BaseName;

      TCPX.Text = AddPath.Instance.WorkSpace.TcpX.ToString();
      TCPY.Text = AddPath.Instance.WorkSpace.TcpY.ToString();
      TCPZ.Text = AddPath.Instance.WorkSpace.TcpZ.ToString();
      TCPA.Text = AddPath.Instance.WorkSpace.TcpA.ToString();
      TCPB.Text = AddPath.Instance.WorkSpace.TcpB.ToString();
      TCPC.Text = AddPath.Instance.WorkSpace.TcpC.ToString();
      ToolName.Text = AddPath.Instance.WorkSpace.ToolName;

      RobotX.Text = AddPath.Instance.WorkSpace.RobotX.ToString();
      RobotY.Text = AddPath.Instance.WorkSpace.RobotY.ToString();
      RobotZ.Text = AddPath.Instance.WorkSpace.RobotZ.ToString();
      RobotA.Text = AddPath.Instance.WorkSpace.RobotA.ToString();
      RobotB.Text = AddPath.Instance.WorkSpace.RobotB.ToString();
      RobotC.Text = AddPath.Instance.WorkSpace.RobotC.ToString();

      GetHomePositionData();

      // Binds SelectedValue to WorkSpace.ToolNo in both directions. With no SelectedValuePath, the
      // selected value is the int item itself, so a ToolNo of 5 selects the entry 5, and picking 7
      // in the list writes 7 back at once.
      Binding toolCBBinding = new Binding
      {
        Source = AddPath.Instance.WorkSpace,
        Path = new PropertyPath("ToolNo"),
        Mode = BindingMode.TwoWay,
        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
      };
      BindingOperations.SetBinding(workSpaceTool, ComboBox.SelectedValueProperty, toolCBBinding);

      // Same two-way binding for the base list against WorkSpace.BaseNo. Because it is set after
      // SelectedIndex = 0, the bound source value replaces that default selection when it matches
      // an entry.
      Binding baseCBBinding = new Binding
      {
        Source = AddPath.Instance.WorkSpace,
        Path = new PropertyPath("BaseNo"),
        Mode = BindingMode.TwoWay,
        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
      };
      BindingOperations.SetBinding(workSpaceBase, ComboBox.SelectedValueProperty, baseCBBinding);


    }

    /// <summary>
    /// Fills the six Home boxes with the home plane expressed relative to the reference plane
    /// chosen in HomeReference, or with "N/A" when there is nothing to show.
    /// </summary>
    private void GetHomePositionData()
    {
      try
      {
        // HomeReference can be null while the XAML is still being built, since its
        // SelectionChanged handler calls back into this method; an unset or invalid home plane
        // also has no meaningful components.
        if (HomeReference == null || AddPath.Instance.WorkSpace.HomePosition == Plane.Unset ||
            !AddPath.Instance.WorkSpace.HomePosition.IsValid)
        {
          HomeX.Text = "N/A";
          HomeY.Text = "N/A";
          HomeZ.Text = "N/A";
          HomeC.Text = "N/A";
          HomeB.Text = "N/A";
          HomeA.Text = "N/A";
          return;
        }

        Plane measuredFromPlane;
        // Must stay in step with the identical switch in SetHomePositionButton_Click; otherwise
        // values displayed here and values parsed back there would be measured from different
        // planes. Index 1 falls back to the world plane when no robot is loaded, and -1 (no
        // selection) takes the default branch.
        switch (HomeReference.SelectedIndex)
        {
          case 0:
            measuredFromPlane = AddPath.Instance.WorkSpace.Base.CPlane.Plane;
            break;
          case 1:
            measuredFromPlane = AddPath.Instance.WorkSpace.IsRobotLoaded
                ? AddPath.Instance.WorkSpace.Robot.RobotRoot
                : AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
            break;
          case 2:
            measuredFromPlane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
            break;
          case 3:
            measuredFromPlane = AddPath.Instance.WorkSpace.CustomPositioningReferencePlane;
            break;
          default:
            measuredFromPlane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
            break;
        }

        AddPath.PlaneToPlaneTransformComponents(measuredFromPlane, AddPath.Instance.WorkSpace.HomePosition,
            out double[] homePoint,
            out double[] homeRotation);
        // The rotation array is written in reverse onto the boxes: element 0 goes to C, element 1
        // to B and element 2 to A.
        HomeX.Text = homePoint[0].ToString();
        HomeY.Text = homePoint[1].ToString();
        HomeZ.Text = homePoint[2].ToString();
        HomeC.Text = homeRotation[0].ToString();
        HomeB.Text = homeRotation[1].ToString();
        HomeA.Text = homeRotation[2].ToString();
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Clears only the tool: a fresh RobotTool replaces the one on the current robot, and the
    /// stored tool path is emptied so the next tool dialog opens in the Personal folder.
    /// </summary>
    private void ClearLoadedTool_Click(object sender, RoutedEventArgs e)
    {
      AddPath.Instance.WorkSpace.Robot.RobotTool = new RobotTool();
      AddPath.Instance.WorkSpace.IsToolLoaded = false;
      AddPath.Instance.WorkSpace.ToolLocation = string.Empty;
      ImportToolDefaultsButton.IsEnabled = false;
      AddPath.RedrawViews();
    }

    /// <summary>
    /// Replacing the Robot object also discards the tool stored on it, which is why IsToolLoaded is
    /// cleared here along with IsRobotLoaded.
    /// </summary>
    private void ClearLoadedRobot_Click(object sender, RoutedEventArgs e)
    {
      AddPath.Instance.WorkSpace.Robot = new Robot();
      EditRobotDetails.IsEnabled = false;
      parentPanel.simulateTab.RobotControlsPanel.IsEnabled = false;
      AddPath.Instance.WorkSpace.IsRobotLoaded = false;
      AddPath.Instance.WorkSpace.IsToolLoaded = false;
      parentPanel.ViewModel.RobotName = string.Empty;
      AddPath.Instance.WorkSpace.RobotLocation = string.Empty;
      ImportToolDefaultsButton.IsEnabled = false;
      AddPath.RedrawViews();
    }

    /// <summary>
    /// Opens an .addr file, starting in the folder of the last loaded robot when that folder still
    /// exists, otherwise in the user's Personal folder.
    /// </summary>
    private void LoadRobot_Click(object sender, RoutedEventArgs e)
    {
      OpenFileDialog ofd = new OpenFileDialog
      {
        Filter = "AddPath Robot (*.addr) | *.addr",
        Title = "Load Robot",
        MultiSelect = false,
        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
      };
      if (AddPath.Instance.WorkSpace.RobotLocation != string.Empty && Directory.Exists(Path.GetDirectoryName(AddPath.Instance.WorkSpace.RobotLocation)))
      {
        ofd.InitialDirectory = Path.GetDirectoryName(AddPath.Instance.WorkSpace.RobotLocation);
      }
      if (ofd.ShowOpenDialog() && !string.IsNullOrEmpty(ofd.FileName))
      {
        try
        {
          // Only after LoadRobot returns without throwing are the six axes' hard limits and
          // current angles copied into the view model, so a failed load leaves the previous values
          // and the disabled controls as they were.
          parentPanel.ViewModel.LoadRobot(ofd.FileName);
          parentPanel.ViewModel.A1MinDegrees = AddPath.Instance.WorkSpace.Robot.A1.HardLimitMin;
          parentPanel.ViewModel.A1MaxDegrees = AddPath.Instance.WorkSpace.Robot.A1.HardLimitMax;
          parentPanel.ViewModel.A1Degrees = AddPath.Instance.WorkSpace.Robot.A1.CurrentPosition;

          parentPanel.ViewModel.A2MinDegrees = AddPath.Instance.WorkSpace.Robot.A2.HardLimitMin;
          parentPanel.ViewModel.A2MaxDegrees = AddPath.Instance.WorkSpace.Robot.A2.HardLimitMax;
          parentPanel.ViewModel.A2Degrees = AddPath.Instance.WorkSpace.Robot.A2.CurrentPosition;

          parentPanel.ViewModel.A3MinDegrees = AddPath.Instance.WorkSpace.Robot.A3.HardLimitMin;
          parentPanel.ViewModel.A3MaxDegrees = AddPath.Instance.WorkSpace.Robot.A3.HardLimitMax;
          parentPanel.ViewModel.A3Degrees = AddPath.Instance.WorkSpace.Robot.A3.CurrentPosition;

          parentPanel.ViewModel.A4MinDegrees = AddPath.Instance.WorkSpace.Robot.A4.HardLimitMin;
          parentPanel.ViewModel.A4MaxDegrees = AddPath.Instance.WorkSpace.Robot.A4.HardLimitMax;
          parentPanel.ViewModel.A4Degrees = AddPath.Instance.WorkSpace.Robot.A4.CurrentPosition;

          parentPanel.ViewModel.A5MinDegrees = AddPath.Instance.WorkSpace.Robot.A5.HardLimitMin;
          parentPanel.ViewModel.A5MaxDegrees = AddPath.Instance.WorkSpace.Robot.A5.HardLimitMax;
          parentPanel.ViewModel.A5Degrees = AddPath.Instance.WorkSpace.Robot.A5.CurrentPosition;

          parentPanel.ViewModel.A6MinDegrees = AddPath.Instance.WorkSpace.Robot.A6.HardLimitMin;
          parentPanel.ViewModel.A6MaxDegrees = AddPath.Instance.WorkSpace.Robot.A6.HardLimitMax;
          parentPanel.ViewModel.A6Degrees = AddPath.Instance.WorkSpace.Robot.A6.CurrentPosition;

          parentPanel.simulateTab.RobotControlsPanel.IsEnabled = true;
          EditRobotDetails.IsEnabled = true;
          LoadToolButton.IsEnabled = true;
          parentPanel.ViewModel.ShowRobot = true;
        }
        catch (Exception ex)
        {
          // Any load failure is reported with the exception's full text, stack trace included.
          AddPath.ShowMessage(ex.ToString(), "Runtime Error Occured");

        }
      }
    }

    /// <summary>
    /// Keeps at most one "More Robot Options" window open, found by its title in
    /// AddPath.Instance.OpenWindows.
    /// </summary>
    private void EditRobotDetails_Click(object sender, RoutedEventArgs e)
    {
      MoreRobotOptions form = new MoreRobotOptions(parentPanel.ViewModel, 0);
      Window window = new Window
      {
        Content = form,
        ResizeMode = ResizeMode.NoResize,
        ShowActivated = true,
        Topmost = true,
        SizeToContent = SizeToContent.WidthAndHeight,
        Title = "More Robot Options"
      };
      // If a window with the same title is already listed, it is restored from minimized and the
      // newly built window and form are dropped without being shown.
      foreach (Window openWindow in AddPath.Instance.OpenWindows)
      {
        if (openWindow.Title != window.Title)
        { //Not same
          continue;
        }
        //Already Open
        openWindow.WindowState = WindowState.Normal;
        openWindow.ShowActivated = true;
        return;
      }
      // The form's Closing handler is attached before Show, and the window is recorded in
      // OpenWindows so a later click finds it instead of opening a second copy.
      window.Closing += form.MoreRobotOptions_Closing;
      window.Show();
      AddPath.Instance.OpenWindows.Add(window);
    }

    /// <summary>
    /// All six robot fields must parse as doubles; if any fails, for example a half-typed "-"
    /// during live key-up edits, nothing is changed.
    /// </summary>
    private void SetRobot_Click(object sender, RoutedEventArgs e)
    {
      bool xz = double.TryParse(RobotX.Text, out double x);
      bool yz = double.TryParse(RobotY.Text, out double y);
      bool zz = double.TryParse(RobotZ.Text, out double z);
      bool az = double.TryParse(RobotA.Text, out double a);
      bool bz = double.TryParse(RobotB.Text, out double b);
      bool cz = double.TryParse(RobotC.Text, out double c);
      if (xz && yz && zz && az && bz && cz)
      {
        AddPath.Instance.WorkSpace.RobotX = x;
        AddPath.Instance.WorkSpace.RobotY = y;
        AddPath.Instance.WorkSpace.RobotZ = z;
        AddPath.Instance.WorkSpace.RobotA = a;
        AddPath.Instance.WorkSpace.RobotB = b;
        AddPath.Instance.WorkSpace.RobotC = c;
        // The root is placed relative to world XY using the six values, and the tool is then
        // reoriented against the robot as just updated.
        AddPath.Instance.WorkSpace.Robot.SetRobotRoot(x, y, z, a, b, c, Plane.WorldXY);
        AddPath.Instance.WorkSpace.Robot.RobotTool.OrientOnRobot(AddPath.Instance.WorkSpace.Robot);
        AddPath.RedrawViews();
      }
    }


    private void ApplyBaseButton_Click(object sender, RoutedEventArgs e)
    {
      double x = 0;
      double y = 0;
      double z = 0;
      double a = 0;
      double b = 0;
      double c = 0;

      // Evaluation stops at the first field that fails to parse, and the handler returns with the
      // base left unchanged.
      if (!double.TryParse(BaseX.Text, out x) || !double.TryParse(BaseY.Text, out y) ||
          !double.TryParse(BaseZ.Text, out z) ||
          !double.TryParse(BaseA.Text, out a) || !double.TryParse(BaseB.Text, out b) ||
          !double.TryParse(BaseC.Text, out c))
      {
        return;
      }
      // SelectedIndex serves as the base number because the list items are 0 to 32 in order; the
      // base name is saved with the frame.
      AddPath.Instance.WorkSpace.SetBaseAxis(x, y, z, a, b, c, workSpaceBase.SelectedIndex, BaseName.Text);
      AddPath.RedrawViews();
    }

    private void LoadToolButton_Click(object sender, RoutedEventArgs e)
    {
      // A tool is only loaded once a robot is loaded. After ClearLoadedRobot_Click this check
      // applies even though LoadToolButton may still be enabled.
      if (!AddPath.Instance.WorkSpace.IsRobotLoaded)
      {
        AddPath.ShowMessage("Please load a valid robot first", "Robot not loaded");
        return;
      }
      OpenFileDialog ofd = new OpenFileDialog
      {
        Filter = "AddPath Tool (*.addt) | *.addt",
        Title = "Load Tool",
        MultiSelect = false,
        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
      };
      if (AddPath.Instance.WorkSpace.ToolLocation != string.Empty && Directory.Exists(Path.GetDirectoryName(AddPath.Instance.WorkSpace.ToolLocation)))
      {
        ofd.InitialDirectory = Path.GetDirectoryName(AddPath.Instance.WorkSpace.ToolLocation);
      }
      if (ofd.ShowOpenDialog() && !string.IsNullOrEmpty(ofd.FileName))
      {
        // Exceptions from LoadTool are not caught here, unlike in the robot load handler.
        parentPanel.ViewModel.LoadTool(ofd.FileName);
        ImportToolDefaultsButton.IsEnabled = true;
      }
    }

    /// <summary>
    /// Writes the values returned by SetTCPFromToolDefaults into the TCP boxes and turns tool
    /// display on. SetTCPButton_Click, run by its button or by a key release in those boxes, is
    /// what pushes box values to the robot's TCP.
    /// </summary>
    private void ImportToolDefaultsButton_Click(object sender, RoutedEventArgs e)
    {
      AddPath.Instance.WorkSpace.SetTCPFromToolDefaults(out double x, out double y, out double z,
          out double a, out double b, out double c);
      TCPX.Text = x.ToString();
      TCPY.Text = y.ToString();
      TCPZ.Text = z.ToString();
      TCPA.Text = a.ToString();
      TCPB.Text = b.ToString();
      TCPC.Text = c.ToString();
      parentPanel.ViewModel.ShowTool = true;
      AddPath.RedrawViews();
    }

    /// <summary>
    /// Same all-or-nothing parse as SetRobot_Click. The tool name is saved only when all six
    /// numbers are valid.
    /// </summary>
    private void SetTCPButton_Click(object sender, RoutedEventArgs e)
    {
      bool xz = double.TryParse(TCPX.Text, out double x);
      bool yz = double.TryParse(TCPY.Text, out double y);
      bool zz = double.TryParse(TCPZ.Text, out double z);
      bool az = double.TryParse(TCPA.Text, out double a);
      bool bz = double.TryParse(TCPB.Text, out double b);
      bool cz = double.TryParse(TCPC.Text, out double c);
      if (xz && yz && zz && az && bz && cz)
      {
        AddPath.Instance.WorkSpace.TcpX = x;
        AddPath.Instance.WorkSpace.TcpY = y;
        AddPath.Instance.WorkSpace.TcpZ = z;
        AddPath.Instance.WorkSpace.TcpA = a;
        AddPath.Instance.WorkSpace.TcpB = b;
        AddPath.Instance.WorkSpace.TcpC = c;
        AddPath.Instance.WorkSpace.ToolName = ToolName.Text;
        // The TCP is set on the robot first and the tool is reoriented afterwards, so the tool is
        // placed using the new TCP.
        AddPath.Instance.WorkSpace.Robot.SetZeroToolTCP(x, y, z, a, b, c);
        AddPath.Instance.WorkSpace.Robot.RobotTool.OrientOnRobot(AddPath.Instance.WorkSpace.Robot);
        AddPath.RedrawViews();
      }
    }

    private void ImportRobotCell_Click(object sender, RoutedEventArgs e)
    {
      // Runs Rhino's own Import command on the active document; the leading underscore selects the
      // command by its English name.
      RhinoApp.ExecuteCommand(RhinoDoc.ActiveDoc, "_Import");
    }

    /// <summary>
    /// Turns the six Home boxes back into a plane in the chosen reference frame; it inverts what
    /// GetHomePositionData displays.
    /// </summary>
    private void SetHomePositionButton_Click(object sender, RoutedEventArgs e)
    {
      Plane measuredFromPlane;
      switch (HomeReference.SelectedIndex)
      {
        case 0:
          measuredFromPlane = AddPath.Instance.WorkSpace.Base.CPlane.Plane;
          break;
        case 1:
          measuredFromPlane = AddPath.Instance.WorkSpace.IsRobotLoaded
              ? AddPath.Instance.WorkSpace.Robot.RobotRoot
              : AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
          break;
        case 2:
          measuredFromPlane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
          break;
        case 3:
          measuredFromPlane = AddPath.Instance.WorkSpace.CustomPositioningReferencePlane;
          break;
        default:
          measuredFromPlane = AddPath.Instance.WorkSpace.WorldAxis.CPlane.Plane;
          break;
      }

      // The plane is a copy of the reference plane, so moving and rotating it leaves the workspace
      // plane untouched.
      var plane = new Plane(measuredFromPlane);
      // Boxes showing "N/A" fail to parse, so pressing Set while no home is defined does nothing.
      if (!double.TryParse(HomeX.Text, out double x) || !double.TryParse(HomeY.Text, out double y) ||
          !double.TryParse(HomeZ.Text, out double z) ||
          !double.TryParse(HomeA.Text, out double a) || !double.TryParse(HomeB.Text, out double b) ||
          !double.TryParse(HomeC.Text, out double c))
      {
        return;
      }

      // The offset is taken along the reference plane's own axes: against world XY, x=100, y=0,
      // z=50 gives an origin at (100, 0, 50).
      plane.Origin = plane.PointAt(x, y, z);
      // Rotations are applied A about Z, then B about Y, then C about X. Each one reads the axis
      // from the plane as already rotated, so after A = 90 on world XY the Y axis used for B
      // points along world -X.
      plane.Rotate(RhinoMath.ToRadians(a), plane.ZAxis);
      plane.Rotate(RhinoMath.ToRadians(b), plane.YAxis);
      plane.Rotate(RhinoMath.ToRadians(c), plane.XAxis);
      AddPath.Instance.WorkSpace.HomePosition = plane;
      AddPath.RedrawViews();
    }

    /// <summary>
    /// Only the displayed numbers change with the reference; the stored home plane stays the same.
    /// </summary>
    private void HomeReference_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      GetHomePositionData();
    }

    private void UnsetHomePosButton_Click(object sender, RoutedEventArgs e)
    {
      // Plane.Unset makes GetHomePositionData show "N/A" in every Home box.
      AddPath.Instance.WorkSpace.HomePosition = Plane.Unset;
      GetHomePositionData();
      AddPath.RedrawViews();
    }

    /// <summary>
    /// Applies edits live: a key release in any box of a group reruns that group's apply handler.
    /// Only one control can have focus, so at most one group runs, and unparsable text in that
    /// group is ignored.
    /// </summary>
    private void UserControl_KeyUp(object sender, KeyEventArgs e)
    {
      if (RobotX.IsFocused || RobotY.IsFocused || RobotZ.IsFocused || RobotA.IsFocused ||
          RobotB.IsFocused || RobotC.IsFocused)
      {
        //SetRobot Location
        SetRobot_Click(sender, e);
      }

      // The tool and base name boxes are part of their groups, so renaming reapplies the whole TCP
      // or base.
      if (TCPX.IsFocused || TCPY.IsFocused || TCPZ.IsFocused || TCPA.IsFocused ||
          TCPB.IsFocused || TCPC.IsFocused || ToolName.IsFocused)
      {
        SetTCPButton_Click(sender, e);
      }

      if (BaseX.IsFocused || BaseY.IsFocused || BaseZ.IsFocused || BaseA.IsFocused ||
          BaseB.IsFocused || BaseC.IsFocused || BaseName.IsFocused)
      {
        ApplyBaseButton_Click(sender, e);
      }

      if (HomeX.IsFocused || HomeY.IsFocused || HomeZ.IsFocused || HomeA.IsFocused ||
          HomeB.IsFocused || HomeC.IsFocused)
      {
        SetHomePositionButton_Click(sender, e);
      }

    }

    private void UserControl_KeyDown(object sender, KeyEventArgs e)
    {
    }

    /// <summary>
    /// Selects all text in a focused TextBox so typing replaces the old value; other sources are
    /// ignored by the as-cast.
    /// </summary>
    void AxisTextBox_GotFocus(object sender, RoutedEventArgs e)
    {
      try
      {
        TextBox textBox = e.Source as TextBox;
        textBox?.SelectAll();
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Changing the selected base loads that base's stored frame into the workspace and refreshes
    /// the base boxes from it.
    /// </summary>
    private void workSpaceBase_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        int x = workSpaceBase.SelectedIndex;
        // SelectedIndex is -1 when nothing is selected, as after Items.Clear, and there is no base
        // to load.
        if (x < 0)
        {
          return;
        }
        AddPath.Instance.WorkSpace.SetBaseAxis(x);
        BaseX.Text = AddPath.Instance.WorkSpace.BaseX.ToString();
        BaseY.Text = AddPath.Instance.WorkSpace.BaseY.ToString();
        BaseZ.Text = AddPath.Instance.WorkSpace.BaseZ.ToString();
        BaseA.Text = AddPath.Instance.WorkSpace.BaseA.ToString();
        BaseB.Text = AddPath.Instance.WorkSpace.BaseB.ToString();
        BaseC.Text = AddPath.Instance.WorkSpace.BaseC.ToString();
        BaseName.Text = AddPath.Instance.WorkSpace.BaseName;
        AddPath.RedrawViews();
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Opens a .3dm file, starting in the last robot's folder when it exists, and hands it to the
    /// AddPath view model held on AddPath.Instance rather than the panel's ViewModel.
    /// </summary>
    private void ImportSetupFromFile_Click(object sender, RoutedEventArgs e)
    {
      OpenFileDialog fileDialog = new OpenFileDialog
      {
        Filter = "Rhino 3dm files (*.3dm) | *.3dm",
        Title = "Load AddPath Setup from Existing File",
        MultiSelect = false,
        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
      };
      if (AddPath.Instance.WorkSpace.RobotLocation != string.Empty && Directory.Exists(Path.GetDirectoryName(AddPath.Instance.WorkSpace.RobotLocation)))
      {
        fileDialog.InitialDirectory = Path.GetDirectoryName(AddPath.Instance.WorkSpace.RobotLocation);
      }
      if (fileDialog.ShowOpenDialog() && !string.IsNullOrEmpty(fileDialog.FileName))
      {
        try
        {
          AddPath.Instance.AddPathViewModel.LoadExistingSetup(fileDialog.FileName);
        }
        catch (Exception ex)
        {
        }
      }
    }

    /// <summary>
    /// Overloads that accept mouse and keyboard-focus events and pass them on to the same
    /// select-all handler; both event argument types derive from RoutedEventArgs.
    /// </summary>
    private void AxisTextBox_GotFocus(object sender, MouseEventArgs e)
    {
      AxisTextBox_GotFocus(sender, (RoutedEventArgs)e);
    }

    private void AxisTextBox_GotFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      AxisTextBox_GotFocus(sender, (RoutedEventArgs)e);
    }
  }
}
