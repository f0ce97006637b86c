/// <summary>Interaction logic for NewRobotWindow.xaml</summary>
using System;
using System.Windows;
using Rhino;
using Rhino.Commands;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System.Drawing;
using System.Globalization;
using System.Windows.Controls;
using BelvaRia = TalveLix.AddPath;

namespace TalveLix
{
    public partial class NewRobotWindow : Window
    {
        public Robot newRobot;
        
        /// <summary>
        /// Starts with all four reference points at Point3d.Unset so SaveAs_Click can tell which
        /// points were never picked or applied. The robot world plane starts as the world XY plane.
        /// </summary>
        public NewRobotWindow()
        {
            InitializeComponent();
            newRobot = new Robot();
            newRobot.DefaultP1 = Point3d.Unset;
            newRobot.DefaultP2 = Point3d.Unset;
            newRobot.DefaultP3 = Point3d.Unset;
            newRobot.DefaultP4 = Point3d.Unset;
            newRobot.DefaultRobotWorld = Plane.WorldXY;
            // Handlers that later replace newRobot push its values into the text boxes through
            // PopulateFields.
            this.DataContext = newRobot;
        }

        /// <summary>
        /// Lets the user pick reference point 1 in a Rhino viewport. On success the point is stored
        /// on newRobot and its coordinates are written into the three P1 text boxes; on cancel or
        /// any other result nothing changes.
        /// </summary>
        private void SelectP1_Click(object sender, RoutedEventArgs e)
        {
            // The window is hidden so the viewport can be reached while the pick runs, and both
            // branches below show it again.
            Hide();
            GetPoint getPoint = new GetPoint();
            // Get blocks until the user picks, cancels or the get ends some other way. A 2D pick
            // is accepted too and still yields a Point3d from Point().
            var res = getPoint.Get();
            if (res == GetResult.Point || res == GetResult.Point2d)
            {
                Point3d item = getPoint.Point();
                newRobot.DefaultP1 = item;
                // Coordinates are written in the current culture, the same culture ApplyP1_Click
                // and FetchRobotParameters parse with, so the text round-trips; e.g. X = 12.5
                // shows as "12.5" in en-US and as "12,5" in de-DE.
                P1X.Text = item.X.ToString();
                P1Y.Text = item.Y.ToString();
                P1Z.Text = item.Z.ToString();
                Show();
                getPoint.Dispose();
            }
            else
            {
                Show();
                getPoint.Dispose();
            }
        }

        /// <summary>
        /// Same pick flow as SelectP1_Click, storing the point as DefaultP2 and in the P2 text
        /// boxes.
        /// </summary>
        private void SelectP2_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            GetPoint getPoint = new GetPoint();
            var res = getPoint.Get();
            if (res == GetResult.Point || res == GetResult.Point2d)
            {
                Point3d item = getPoint.Point();
                newRobot.DefaultP2 = item;
                P2X.Text = item.X.ToString();
                P2Y.Text = item.Y.ToString();
                P2Z.Text = item.Z.ToString();
                Show();
                getPoint.Dispose();
            }
            else
            {
                Show();
                getPoint.Dispose();
            }
        }

        /// <summary>
        /// Same pick flow as SelectP1_Click, storing the point as DefaultP3 and in the P3 text
        /// boxes.
        /// </summary>
        private void SelectP3_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            GetPoint getPoint = new GetPoint();
            var res = getPoint.Get();
            if (res == GetResult.Point || res == GetResult.Point2d)
            {
                Point3d item = getPoint.Point();
                newRobot.DefaultP3 = item;
                P3X.Text = item.X.ToString();
                P3Y.Text = item.Y.ToString();
                P3Z.Text = item.Z.ToString();
                Show();
                getPoint.Dispose();
            }
            else
            {
                Show();
                getPoint.Dispose();
            }
        }

        /// <summary>
        /// Same pick flow as SelectP1_Click, storing the point as DefaultP4 and in the P4 text
        /// boxes.
        /// </summary>
        private void SelectP4_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            GetPoint getPoint = new GetPoint();
            var res = getPoint.Get();
            if (res == GetResult.Point || res == GetResult.Point2d)
            {
                Point3d item = getPoint.Point();
                newRobot.DefaultP4 = item;
                P4X.Text = item.X.ToString();
                P4Y.Text = item.Y.ToString();
                P4Z.Text = item.Z.ToString();
                Show();
                getPoint.Dispose();
            }
            else
            {
                Show();
                getPoint.Dispose();
            }
        }

        /// <summary>
        /// Collects the meshes that make up the robot base and stores them with their display
        /// colors. A selection that ends with Nothing, Cancel or NoResult leaves the base as it
        /// was.
        /// </summary>
        private void RobotBaseSelectButton_Click(object sender, RoutedEventArgs e)
        {
            // If a Rhino object get is still pending, focus moves to the main Rhino window and "!"
            // is sent as a keystroke, so that pending get ends before a new one starts.
            if (GetObject.ActiveGetObject(RhinoDoc.ActiveDoc) != null)
            {
                RhinoApp.SetFocusToMainWindow();
                RhinoApp.SendKeystrokes("!", false);
            }
            GetObject getMesh = new GetObject();
            getMesh.GeometryFilter = ObjectType.Mesh;
            getMesh.GroupSelect = true;
            getMesh.DeselectAllBeforePostSelect = true;
            // GetMultiple(0, 0) lets the user select any number of objects and finish the
            // selection.
            var res = getMesh.GetMultiple(0, 0);
            // Nothing, Cancel and NoResult all mean there is no usable selection, so only other
            // results update the base.
            if (!(res == GetResult.Nothing || res == GetResult.Cancel || res == GetResult.NoResult))
            {
                RhinoList<Mesh> jointMeshes = new RhinoList<Mesh>();
                RhinoList<Color> jointMeshColors = new RhinoList<Color>();
                for (int i = 0; i < getMesh.ObjectCount; i++)
                {
                    // Objects whose Mesh() returns null are skipped. A mesh and its color are
                    // added together, so both lists share one index per mesh; e.g. three picked
                    // objects with one null mesh give two meshes and two colors.
                    if (getMesh.Object(i).Mesh() != null) {
                        jointMeshes.Add(getMesh.Object(i).Mesh());
                        // DrawColor resolves the color the object is actually drawn with in the
                        // active document, so an object colored by its layer gets its layer's
                        // color.
                        jointMeshColors.Add(getMesh.Object(i).Object().Attributes.DrawColor(RhinoDoc.ActiveDoc));
                    }
                        
                }
                // The new lists replace the previous ones entirely. If every picked object had a
                // null mesh, both lists end up empty and MeshCount is 0, which SaveAs_Click later
                // rejects.
                newRobot.DefaultRobotBase.JointMeshes = jointMeshes;
                newRobot.DefaultRobotBase.MeshColor = jointMeshColors;
                // MeshCount comes from the filtered list, not from ObjectCount, so it always
                // matches the number of entries in JointMeshes and MeshColor.
                newRobot.DefaultRobotBase.MeshCount = jointMeshes.Count;
                getMesh.Dispose();
            }
        }

        /// <summary>
        /// Same mesh and color selection as RobotBaseSelectButton_Click, stored on axis A1.
        /// </summary>
        private void J1SelectButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetObject.ActiveGetObject(RhinoDoc.ActiveDoc) != null)
            {
                RhinoApp.SetFocusToMainWindow();
                RhinoApp.SendKeystrokes("!", false);
            }
            GetObject getMesh = new GetObject();
            getMesh.GeometryFilter = ObjectType.Mesh;
            getMesh.GroupSelect = true;
            getMesh.DeselectAllBeforePostSelect = true;
            var res = getMesh.GetMultiple(0, 0);
            if (!(res == GetResult.Nothing || res == GetResult.Cancel || res == GetResult.NoResult))
            {
                RhinoList<Mesh> jointMeshes = new RhinoList<Mesh>();
                RhinoList<Color> jointMeshColors = new RhinoList<Color>();
                for (int i = 0; i < getMesh.ObjectCount; i++)
                {
                    if (getMesh.Object(i).Mesh() != null) {
                        jointMeshes.Add(getMesh.Object(i).Mesh());
                        jointMeshColors.Add(getMesh.Object(i).Object().Attributes.DrawColor(RhinoDoc.ActiveDoc));
                    }
                }
                newRobot.DefaultA1.JointMeshes = jointMeshes;
                newRobot.DefaultA1.MeshColor = jointMeshColors;
                newRobot.DefaultA1.MeshCount = jointMeshes.Count;
                getMesh.Dispose();
            }
        }

        /// <summary>
        /// Same mesh and color selection as RobotBaseSelectButton_Click, stored on axis A2.
        /// </summary>
        private void J2SelectButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetObject.ActiveGetObject(RhinoDoc.ActiveDoc) != null)
            {
                RhinoApp.SetFocusToMainWindow();
                RhinoApp.SendKeystrokes("!", false);
            }
            GetObject getMesh = new GetObject();
            getMesh.GeometryFilter = ObjectType.Mesh;
            getMesh.GroupSelect = true;
            getMesh.DeselectAllBeforePostSelect = true;
            var res = getMesh.GetMultiple(0, 0);
            if (!(res == GetResult.Nothing || res == GetResult.Cancel || res == GetResult.NoResult))
            {
                RhinoList<Mesh> jointMeshes = new RhinoList<Mesh>();
                RhinoList<Color> jointMeshColors = new RhinoList<Color>();
                for (int i = 0; i < getMesh.ObjectCount; i++)
                {
                    if(getMesh.Object(i).Mesh() != null)
                    {
                        jointMeshes.Add(getMesh.Object(i).Mesh());
                        jointMeshColors.Add(getMesh.Object(i).Object().Attributes.DrawColor(RhinoDoc.ActiveDoc));
                    }
                    
                }
                newRobot.DefaultA2.JointMeshes = jointMeshes;
                newRobot.DefaultA2.MeshColor = jointMeshColors;
                newRobot.DefaultA2.MeshCount = jointMeshes.Count;
                getMesh.Dispose();
            }
        }

        /// <summary>
        /// Same mesh and color selection as RobotBaseSelectButton_Click, stored on axis A3.
        /// </summary>
        private void J3SelectButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetObject.ActiveGetObject(RhinoDoc.ActiveDoc) != null)
            {
                RhinoApp.SetFocusToMainWindow();
                RhinoApp.SendKeystrokes("!", false);
            }
            GetObject getMesh = new GetObject();
            getMesh.GeometryFilter = ObjectType.Mesh;
            getMesh.GroupSelect = true;
            getMesh.DeselectAllBeforePostSelect = true;
            var res = getMesh.GetMultiple(0, 0);
            if (!(res == GetResult.Nothing || res == GetResult.Cancel || res == GetResult.NoResult))
            {
                RhinoList<Mesh> jointMeshes = new RhinoList<Mesh>();
                RhinoList<Color> jointMeshColors = new RhinoList<Color>();
                for (int i = 0; i < getMesh.ObjectCount; i++)
                {
                    if (getMesh.Object(i).Mesh() != null) {
                        jointMeshes.Add(getMesh.Object(i).Mesh());
                        jointMeshColors.Add(getMesh.Object(i).Object().Attributes.DrawColor(RhinoDoc.ActiveDoc));
                    }
                        
                }
                newRobot.DefaultA3.JointMeshes = jointMeshes;
                newRobot.DefaultA3.MeshColor = jointMeshColors;
                newRobot.DefaultA3.MeshCount = jointMeshes.Count;
                getMesh.Dispose();
            }
        }

        /// <summary>
        /// Same mesh and color selection as RobotBaseSelectButton_Click, stored on axis A4.
        /// </summary>
        private void J4SelectButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetObject.ActiveGetObject(RhinoDoc.ActiveDoc) != null)
            {
                RhinoApp.SetFocusToMainWindow();
                RhinoApp.SendKeystrokes("!", false);
            }
            GetObject getMesh = new GetObject();
            getMesh.GeometryFilter = ObjectType.Mesh;
            getMesh.GroupSelect = true;
            getMesh.DeselectAllBeforePostSelect = true;
            var res = getMesh.GetMultiple(0, 0);
            if (!(res == GetResult.Nothing || res == GetResult.Cancel || res == GetResult.NoResult))
            {
                RhinoList<Mesh> jointMeshes = new RhinoList<Mesh>();
                RhinoList<Color> jointMeshColors = new RhinoList<Color>();
                for (int i = 0; i < getMesh.ObjectCount; i++)
                {
                    if(getMesh.Object(i).Mesh() != null)
                    {
                        jointMeshes.Add(getMesh.Object(i).Mesh());
                        jointMeshColors.Add(getMesh.Object(i).Object().Attributes.DrawColor(RhinoDoc.ActiveDoc));
                    }
                }
                newRobot.DefaultA4.JointMeshes = jointMeshes;
                newRobot.DefaultA4.MeshColor = jointMeshColors;
                newRobot.DefaultA4.MeshCount = jointMeshes.Count;
                getMesh.Dispose();
            }
        }

        /// <summary>
        /// Same mesh and color selection as RobotBaseSelectButton_Click, stored on axis A5.
        /// </summary>
        private void J5SelectButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetObject.ActiveGetObject(RhinoDoc.ActiveDoc) != null)
            {
                RhinoApp.SetFocusToMainWindow();
                RhinoApp.SendKeystrokes("!", false);
            }
            GetObject getMesh = new GetObject();
            getMesh.GeometryFilter = ObjectType.Mesh;
            getMesh.GroupSelect = true;
            getMesh.DeselectAllBeforePostSelect = true;
            var res = getMesh.GetMultiple(0, 0);
            if (!(res == GetResult.Nothing || res == GetResult.Cancel || res == GetResult.NoResult))
            {
                RhinoList<Mesh> jointMeshes = new RhinoList<Mesh>();
                RhinoList<Color> jointMeshColors = new RhinoList<Color>();
                for (int i = 0; i < getMesh.ObjectCount; i++)
                {
                    if (getMesh.Object(i).Mesh() != null) {
                        jointMeshes.Add(getMesh.Object(i).Mesh());
                        jointMeshColors.Add(getMesh.Object(i).Object().Attributes.DrawColor(RhinoDoc.ActiveDoc));
                    }
                        
                }
                newRobot.DefaultA5.JointMeshes = jointMeshes;
                newRobot.DefaultA5.MeshColor = jointMeshColors;
                newRobot.DefaultA5.MeshCount = jointMeshes.Count;
                getMesh.Dispose();
            }
        }

        /// <summary>
        /// Same mesh and color selection for axis A6, started directly with a new GetObject.
        /// </summary>
        private void J6SelectButton_Click(object sender, RoutedEventArgs e)
        {
            GetObject getMesh = new GetObject();
            getMesh.GeometryFilter = ObjectType.Mesh;
            getMesh.GroupSelect = true;
            getMesh.DeselectAllBeforePostSelect = true;
            var res = getMesh.GetMultiple(0, 0);
            if (!(res == GetResult.Nothing || res == GetResult.Cancel || res == GetResult.NoResult))
            {
                RhinoList<Mesh> jointMeshes = new RhinoList<Mesh>();
                RhinoList<Color> jointMeshColors = new RhinoList<Color>();
                for (int i = 0; i < getMesh.ObjectCount; i++)
                {
                    if (getMesh.Object(i).Mesh() != null) {
                        jointMeshes.Add(getMesh.Object(i).Mesh());
                        jointMeshColors.Add(getMesh.Object(i).Object().Attributes.DrawColor(RhinoDoc.ActiveDoc));
                    }
                        
                }
                newRobot.DefaultA6.JointMeshes = jointMeshes;
                newRobot.DefaultA6.MeshColor = jointMeshColors;
                newRobot.DefaultA6.MeshCount = jointMeshes.Count;
                getMesh.Dispose();
            }
        }

        /// <summary>
        /// Asks in two steps for the outer front range of the wrist point, then the inner one, as
        /// breps. A failed first prompt returns before the second is shown, leaving both front
        /// ranges unchanged. A failed second prompt keeps the outer range that was already stored.
        /// </summary>
        private void WristRangeFrontButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetObject.ActiveGetObject(RhinoDoc.ActiveDoc) != null)
            {
                RhinoApp.SetFocusToMainWindow();
                RhinoApp.SendKeystrokes("!", false);
            }
            GetObject getBrep = new GetObject();
            // One GetObject serves both prompts; only its prompt text changes between them.
            getBrep.GeometryFilter = ObjectType.Brep;
            getBrep.GroupSelect = true;
            getBrep.DeselectAllBeforePostSelect = true;
            getBrep.SetCommandPrompt("Outer Front Range of Wrist Point");
            var res = getBrep.GetMultiple(0, 0);
            if (res == GetResult.Nothing || res == GetResult.Cancel || res == GetResult.NoResult)
            {
                return;
            }
            else
            {
                Brep wristRangeBrep = new Brep();
                // When more than one brep is selected, the pieces are merged into one brep using
                // the document's absolute tolerance. A single selection is used as it is.
                if (getBrep.ObjectCount > 1)
                {
                    RhinoList<Brep> breps = new RhinoList<Brep>();
                    for (int i = 0; i < getBrep.ObjectCount; i++)
                    {
                        breps.Add(getBrep.Object(i).Brep());
                    }
                    wristRangeBrep = Brep.MergeBreps(breps, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                }
                else
                {
                    wristRangeBrep = getBrep.Object(0).Brep();
                }
                // The outer range is stored before the inner prompt starts, so it stays set even
                // if the user cancels the second step.
                newRobot.DefaultWristOuterRangeFront = wristRangeBrep;
                wristRangeBrep.Dispose();
            }

            // The same filter and group settings carry over from the first prompt.
            getBrep.SetCommandPrompt("Inner Front Range of the Wrist Point");
            res = getBrep.GetMultiple(0, 0);
            if (res == GetResult.Nothing || res == GetResult.Cancel || res == GetResult.NoResult)
            {
                return;
            }
            else
            {
                Brep wristRangeBrep = new Brep();
                if (getBrep.ObjectCount > 1)
                {
                    RhinoList<Brep> breps = new RhinoList<Brep>();
                    for (int i = 0; i < getBrep.ObjectCount; i++)
                    {
                        breps.Add(getBrep.Object(i).Brep());
                    }
                    wristRangeBrep = Brep.MergeBreps(breps, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                }
                else
                {
                    wristRangeBrep = getBrep.Object(0).Brep();
                }
                newRobot.DefaultWristInnerRangeFront = wristRangeBrep;
                wristRangeBrep.Dispose();
                getBrep.Dispose();
            }
        }

        /// <summary>
        /// Same two-step selection as WristRangeFrontButton_Click, first the outer and then the
        /// inner range, stored as the back ranges of the wrist point.
        /// </summary>
        private void WristRangeBackButton_Click(object sender, RoutedEventArgs e)
        {
            GetObject getBrep = new GetObject();
            getBrep.GeometryFilter = ObjectType.Brep;
            getBrep.GroupSelect = true;
            getBrep.DeselectAllBeforePostSelect = true;
            getBrep.SetCommandPrompt("Outer Back Range of Wrist Point");
            var res = getBrep.GetMultiple(0, 0);
            if (res == GetResult.Nothing || res == GetResult.Cancel || res == GetResult.NoResult)
            {
                return;
            }
            else
            {
                Brep wristRangeBrep = new Brep();
                // Multiple selected breps are merged at the document's absolute tolerance, as for
                // the front ranges.
                if(getBrep.ObjectCount >1)
                {
                    RhinoList<Brep> breps = new RhinoList<Brep>();
                    for (int i = 0; i < getBrep.ObjectCount; i++)
                    {
                        breps.Add(getBrep.Object(i).Brep());
                    }
                    wristRangeBrep = Brep.MergeBreps(breps, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                }
                else
                {
                    wristRangeBrep = getBrep.Object(0).Brep();
                }
                // Stored before the inner back prompt, so cancelling that prompt keeps this value.
                newRobot.DefaultWristOuterRangeBack = wristRangeBrep;
                wristRangeBrep.Dispose();
            }

            // Reuses the same GetObject with a new prompt for the inner back range.
            getBrep.SetCommandPrompt("Inner Back Range of the Wrist Point");
            res = getBrep.GetMultiple(0, 0);
            if (res == GetResult.Nothing || res == GetResult.Cancel || res == GetResult.NoResult)
            {
                return;
            }
            else
            {
                Brep wristRangeBrep = new Brep();
                if(getBrep.ObjectCount > 1)
                {
                    RhinoList<Brep> breps = new RhinoList<Brep>();
                    for (int i = 0; i < getBrep.ObjectCount; i++)
                    {
                        breps.Add(getBrep.Object(i).Brep());
                    }
                    wristRangeBrep = Brep.MergeBreps(breps, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                }
                else
                {
                    wristRangeBrep = getBrep.Object(0).Brep();
                }
                newRobot.DefaultWristInnerRangeBack = wristRangeBrep;
                getBrep.Dispose();
                wristRangeBrep.Dispose();
            }
        }

        /// <summary>
        /// Applies hand-typed coordinates for P1. Empty boxes stop with a message; otherwise all
        /// three boxes must parse before DefaultP1 changes, so the point is never partly updated.
        /// </summary>
        private void ApplyP1_Click(object sender, RoutedEventArgs e)
        {
            // Only a truly empty box is caught here. A box holding only spaces falls through and
            // fails parsing below, which shows the invalid coordinate message instead.
            if (P1X.Text == string.Empty || P1Y.Text == string.Empty || P1Z.Text == string.Empty)
            {
                Popup popup = new Popup("One or more textbox empty", "Invalid input");
                popup.ShowDialog();
                return;
            }
            // The && chain stops at the first failure, and X, Y and Z are used only when all three
            // parse in the current culture; e.g. "1", "2", "x" leaves DefaultP1 unchanged and
            // shows the message.
            if (double.TryParse(P1X.Text, out double X) && double.TryParse(P1Y.Text, out double Y) && double.TryParse(P1Z.Text, out double Z))
            {
                Point3d p1 = new Point3d(X, Y, Z);
                newRobot.DefaultP1 = p1;
            }
            else
            {
                Popup popup = new Popup("Invalid cordinate value", "Invalid input");
                popup.ShowDialog();
            }
        }

        /// <summary>
        /// Same empty check and all-or-nothing parse as ApplyP1_Click, applied to the P2 boxes and
        /// DefaultP2.
        /// </summary>
        private void ApplyP2_Click(object sender, RoutedEventArgs e)
        {
            if (P2X.Text == string.Empty || P2Y.Text == string.Empty || P2Z.Text == string.Empty)
            {
                Popup popup = new Popup("One or more textbox empty", "Invalid input");
                popup.ShowDialog();
                return;
            }
            if (double.TryParse(P2X.Text, out double X) && double.TryParse(P2Y.Text, out double Y) && double.TryParse(P2Z.Text, out double Z))
            {
                Point3d p2 = new Point3d(X, Y, Z);
                newRobot.DefaultP2 = p2;
            }
            else
            {
                Popup popup = new Popup("Invalid cordinate value", "Invalid input");
                popup.ShowDialog();
            }
        }

        /// <summary>
        /// Same empty check and all-or-nothing parse as ApplyP1_Click, applied to the P3 boxes and
        /// DefaultP3.
        /// </summary>
        private void ApplyP3_Click(object sender, RoutedEventArgs e)
        {
            if (P3X.Text == string.Empty || P3Y.Text == string.Empty || P3Z.Text == string.Empty)
            {
                Popup popup = new Popup("One or more textbox empty", "Invalid input");
                popup.ShowDialog();
                return;
            }
            if (double.TryParse(P3X.Text, out double X) && double.TryParse(P3Y.Text, out double Y) && double.TryParse(P3Z.Text, out double Z))
            {
                Point3d p3 = new Point3d(X, Y, Z);
                newRobot.DefaultP3 = p3;
            }
            else
            {
                Popup popup = new Popup("Invalid cordinate value", "Invalid input");
                popup.ShowDialog();
            }
        }

        /// <summary>
        /// Same empty check and all-or-nothing parse as ApplyP1_Click, applied to the P4 boxes and
        /// DefaultP4.
        /// </summary>
        private void ApplyP4_Click(object sender, RoutedEventArgs e)
        {
            if (P4X.Text == string.Empty || P4Y.Text == string.Empty || P4Z.Text == string.Empty)
            {
                Popup popup = new Popup("One or more textbox empty", "Invalid input");
                popup.ShowDialog();
                return;
            }
            if (double.TryParse(P4X.Text, out double X) && double.TryParse(P4Y.Text, out double Y) && double.TryParse(P4Z.Text, out double Z))
            {
                Point3d p4 = new Point3d(X, Y, Z);
                newRobot.DefaultP4 = p4;
            }
            else
            {
                Popup popup = new Popup("Invalid cordinate value", "Invalid input");
                popup.ShowDialog();
            }
        }
    
        /// <summary>
        /// Validates the robot and saves it to disk. It reads every text box into newRobot, checks
        /// that each of the seven joints has at least one mesh and that no reference point is
        /// Unset, then asks for a file path and serializes.
        /// </summary>
        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Values read before a failing box stay on newRobot; e.g. if the A3 box does not
                // parse, the four points and the A1 and A2 positions have already been replaced.
                FetchRobotParameters();
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                // Only format and overflow errors become this message. Any other exception thrown
                // while reading the boxes leaves this handler.
                Popup popup = new Popup("One or more textbox empty or invalid", "Invalid input");
                popup.ShowDialog();
                return;
            }

            // This local refers to the same object as newRobot and is the variable passed by ref
            // to the serializer.
            Robot robot = newRobot;

            // The base and all six axes each need at least one mesh. Meshes only come from the
            // Select buttons or from a loaded or imported robot, never from the text boxes.
            if (robot.DefaultRobotBase.JointMeshes.Count == 0 || robot.DefaultA1.JointMeshes.Count == 0
                    || robot.DefaultA2.JointMeshes.Count == 0 || robot.DefaultA3.JointMeshes.Count == 0
                    || robot.DefaultA4.JointMeshes.Count == 0 || robot.DefaultA5.JointMeshes.Count == 0
                    || robot.DefaultA6.JointMeshes.Count == 0)
            {
                Popup popup = new Popup("One of more robot joint meshes are invalid", "Invalid input");
                popup.ShowDialog();
                return;
            }

            // The points now hold the values just parsed from the text boxes, so this compares
            // those parsed values with Point3d.Unset.
            if (robot.DefaultP1 == Point3d.Unset || robot.DefaultP2 == Point3d.Unset || robot.DefaultP3 == Point3d.Unset || robot.DefaultP4 == Point3d.Unset)
            {
                Popup popup = new Popup("One of more robot joint points are invalid", "Invalid input");
                popup.ShowDialog();
                return;
            }

            try
            {
                // The dialog suggests the .addr extension and opens in the user's Personal folder.
                // A cancelled dialog or an empty path saves nothing.
                Rhino.UI.SaveFileDialog saveFileDialog = new Rhino.UI.SaveFileDialog();
                saveFileDialog.DefaultExt = ".addr";
                saveFileDialog.Filter = "BelvaRia Robot (*.addr) | *.addr";
                saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                if (saveFileDialog.ShowSaveDialog() && !string.IsNullOrEmpty(saveFileDialog.FileName))
                {
                    Robot.SaveRobotSerialization(saveFileDialog.FileName, ref robot);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the dialog or the serializer is shown with its full text,
                // including the stack trace, instead of propagating.
                BelvaRia.ShowMessage(ex.ToString(), "Runtime Error Occured");
            }
        }

        /// <summary>
        /// Reads every text box into newRobot in a fixed order: the four points, then the A1 to A6
        /// current positions, hard minimums, hard maximums, soft minimums and soft maximums, and
        /// finally the two name strings. Each Parse throws on bad input, so the first failing box
        /// stops the method and every value after it keeps its old content.
        /// </summary>
        private void FetchRobotParameters()
        {
            // Point coordinates use double.Parse's default style in the current culture, which
            // accepts a sign, a decimal separator, an exponent and thousands separators; e.g.
            // "1,250.5" gives 1250.5 in en-US.
            double X = double.Parse(P1X.Text);
            double Y = double.Parse(P1Y.Text);
            double Z = double.Parse(P1Z.Text);
            newRobot.DefaultP1 = new Point3d(X, Y, Z);
            X = double.Parse(P2X.Text);
            Y = double.Parse(P2Y.Text);
            Z = double.Parse(P2Z.Text);
            newRobot.DefaultP2 = new Point3d(X, Y, Z);
            X = double.Parse(P3X.Text);
            Y = double.Parse(P3Y.Text);
            Z = double.Parse(P3Z.Text);
            newRobot.DefaultP3 = new Point3d(X, Y, Z);
            X = double.Parse(P4X.Text);
            Y = double.Parse(P4Y.Text);
            Z = double.Parse(P4Z.Text);
            newRobot.DefaultP4 = new Point3d(X, Y, Z);
            // Axis values use NumberStyles.Any, which also allows currency symbols and
            // parentheses, so "(30)" parses to -30 here while the point boxes would reject that
            // text.
            newRobot.DefaultA1.CurrentPosition = double.Parse(A1.Text, NumberStyles.Any);
            newRobot.DefaultA2.CurrentPosition = double.Parse(A2.Text, NumberStyles.Any);
            newRobot.DefaultA3.CurrentPosition = double.Parse(A3.Text, NumberStyles.Any);
            newRobot.DefaultA4.CurrentPosition = double.Parse(A4.Text, NumberStyles.Any);
            newRobot.DefaultA5.CurrentPosition = double.Parse(A5.Text, NumberStyles.Any);
            newRobot.DefaultA6.CurrentPosition = double.Parse(A6.Text, NumberStyles.Any);
            newRobot.DefaultA1.HardLimitMin = double.Parse(HardLimitA1Min.Text, NumberStyles.Any);
            newRobot.DefaultA2.HardLimitMin = double.Parse(HardLimitA2Min.Text, NumberStyles.Any);
            newRobot.DefaultA3.HardLimitMin = double.Parse(HardLimitA3Min.Text, NumberStyles.Any);
            newRobot.DefaultA4.HardLimitMin = double.Parse(HardLimitA4Min.Text, NumberStyles.Any);
            newRobot.DefaultA5.HardLimitMin = double.Parse(HardLimitA5Min.Text, NumberStyles.Any);
            newRobot.DefaultA6.HardLimitMin = double.Parse(HardLimitA6Min.Text, NumberStyles.Any);
            newRobot.DefaultA1.HardLimitMax = double.Parse(HardLimitA1Max.Text, NumberStyles.Any);
            newRobot.DefaultA2.HardLimitMax = double.Parse(HardLimitA2Max.Text, NumberStyles.Any);
            newRobot.DefaultA3.HardLimitMax = double.Parse(HardLimitA3Max.Text, NumberStyles.Any);
            newRobot.DefaultA4.HardLimitMax = double.Parse(HardLimitA4Max.Text, NumberStyles.Any);
            newRobot.DefaultA5.HardLimitMax = double.Parse(HardLimitA5Max.Text, NumberStyles.Any);
            newRobot.DefaultA6.HardLimitMax = double.Parse(HardLimitA6Max.Text, NumberStyles.Any);
            newRobot.DefaultA1.SoftLimitMin = double.Parse(SoftLimitA1Min.Text, NumberStyles.Any);
            newRobot.DefaultA2.SoftLimitMin = double.Parse(SoftLimitA2Min.Text, NumberStyles.Any);
            newRobot.DefaultA3.SoftLimitMin = double.Parse(SoftLimitA3Min.Text, NumberStyles.Any);
            newRobot.DefaultA4.SoftLimitMin = double.Parse(SoftLimitA4Min.Text, NumberStyles.Any);
            newRobot.DefaultA5.SoftLimitMin = double.Parse(SoftLimitA5Min.Text, NumberStyles.Any);
            newRobot.DefaultA6.SoftLimitMin = double.Parse(SoftLimitA6Min.Text, NumberStyles.Any);
            newRobot.DefaultA1.SoftLimitMax = double.Parse(SoftLimitA1Max.Text, NumberStyles.Any);
            newRobot.DefaultA2.SoftLimitMax = double.Parse(SoftLimitA2Max.Text, NumberStyles.Any);
            newRobot.DefaultA3.SoftLimitMax = double.Parse(SoftLimitA3Max.Text, NumberStyles.Any);
            newRobot.DefaultA4.SoftLimitMax = double.Parse(SoftLimitA4Max.Text, NumberStyles.Any);
            newRobot.DefaultA5.SoftLimitMax = double.Parse(SoftLimitA5Max.Text, NumberStyles.Any);
            newRobot.DefaultA6.SoftLimitMax = double.Parse(SoftLimitA6Max.Text, NumberStyles.Any);
            // The names are copied as typed, without checks, and only after every numeric box has
            // parsed.
            newRobot.Manufacturer = Manufacturer.Text;
            newRobot.ModelName = ModelName.Text;
        }
        /// <summary>
        /// Replaces newRobot with a robot read from a chosen .addr file and refreshes the text
        /// boxes. A cancelled dialog, a null result or an exception leaves the current robot in
        /// place.
        /// </summary>
        private void LoadFrom_Click(object sender, RoutedEventArgs e)
        {
            Rhino.UI.OpenFileDialog openFileDialog = new Rhino.UI.OpenFileDialog
            {
                Filter = "BelvaRia Robot (*.addr) | *.addr",
                Title = "Load Robot",
                MultiSelect = false,
                InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };
            // Only a confirmed dialog with a non-empty path reads anything; MultiSelect is off, so
            // there is a single file name.
            if (openFileDialog.ShowOpenDialog() && !string.IsNullOrEmpty(openFileDialog.FileName))
            {
                try
                {
                    // A null robot means nothing usable was read, so the window keeps its current
                    // robot and field contents.
                    Robot.LoadRobotSerialization(openFileDialog.FileName, out Robot robot);
                    if (robot == null)
                    {
                        return;
                    }
                    // The whole object is replaced, including any data that has no text box, such
                    // as joint meshes and wrist ranges.
                    newRobot = robot;
                    PopulateFields();
                }
                catch(Exception ex)
                {
                    // Load errors are shown with their full text and an empty title.
                    BelvaRia.ShowMessage(ex.ToString(), "");
                }
            }
        }

        /// <summary>
        /// Takes the robot currently held by the workspace as the one to edit. newRobot now refers
        /// to that same object, so later Select, Apply and Fetch steps in this window write into
        /// the workspace's robot.
        /// </summary>
        private void ImportCurrent_Click(object sender, RoutedEventArgs e)
        {
            newRobot = BelvaRia.Instance.WorkSpace.Robot;
            PopulateFields();
        }

        /// <summary>
        /// Writes newRobot's values back into the text boxes in the current culture, so
        /// FetchRobotParameters can parse them again. Null names leave the existing name text
        /// untouched, while every numeric box is always overwritten.
        /// </summary>
        private void PopulateFields()
        {
            if (newRobot.Manufacturer != null)
                Manufacturer.Text = newRobot.Manufacturer;
            if (newRobot.ModelName != null)
                ModelName.Text = newRobot.ModelName;
            // An Unset point is written out as Unset's coordinate values, not as empty boxes.
            P1X.Text = newRobot.DefaultP1.X.ToString();
            P1Y.Text = newRobot.DefaultP1.Y.ToString();
            P1Z.Text = newRobot.DefaultP1.Z.ToString();
            P2X.Text = newRobot.DefaultP2.X.ToString();
            P2Y.Text = newRobot.DefaultP2.Y.ToString();
            P2Z.Text = newRobot.DefaultP2.Z.ToString();
            P3X.Text = newRobot.DefaultP3.X.ToString();
            P3Y.Text = newRobot.DefaultP3.Y.ToString();
            P3Z.Text = newRobot.DefaultP3.Z.ToString();
            P4X.Text = newRobot.DefaultP4.X.ToString();
            P4Y.Text = newRobot.DefaultP4.Y.ToString();
            P4Z.Text = newRobot.DefaultP4.Z.ToString();
            // Only current positions and limits are shown. Meshes, colors and wrist ranges stay on
            // newRobot without any field.
            A1.Text = newRobot.DefaultA1.CurrentPosition.ToString();
            A2.Text = newRobot.DefaultA2.CurrentPosition.ToString();
            A3.Text = newRobot.DefaultA3.CurrentPosition.ToString();
            A4.Text = newRobot.DefaultA4.CurrentPosition.ToString();
            A5.Text = newRobot.DefaultA5.CurrentPosition.ToString();
            A6.Text = newRobot.DefaultA6.CurrentPosition.ToString();
            SoftLimitA1Min.Text = newRobot.DefaultA1.SoftLimitMin.ToString();
            SoftLimitA2Min.Text = newRobot.DefaultA2.SoftLimitMin.ToString();
            SoftLimitA3Min.Text = newRobot.DefaultA3.SoftLimitMin.ToString();
            SoftLimitA4Min.Text = newRobot.DefaultA4.SoftLimitMin.ToString();
            SoftLimitA5Min.Text = newRobot.DefaultA5.SoftLimitMin.ToString();
            SoftLimitA6Min.Text = newRobot.DefaultA6.SoftLimitMin.ToString();
            SoftLimitA1Max.Text = newRobot.DefaultA1.SoftLimitMax.ToString();
            SoftLimitA2Max.Text = newRobot.DefaultA2.SoftLimitMax.ToString();
            SoftLimitA3Max.Text = newRobot.DefaultA3.SoftLimitMax.ToString();
            SoftLimitA4Max.Text = newRobot.DefaultA4.SoftLimitMax.ToString();
            SoftLimitA5Max.Text = newRobot.DefaultA5.SoftLimitMax.ToString();
            SoftLimitA6Max.Text = newRobot.DefaultA6.SoftLimitMax.ToString();
            HardLimitA1Min.Text = newRobot.DefaultA1.HardLimitMin.ToString();
            HardLimitA2Min.Text = newRobot.DefaultA2.HardLimitMin.ToString();
            HardLimitA3Min.Text = newRobot.DefaultA3.HardLimitMin.ToString();
            HardLimitA4Min.Text = newRobot.DefaultA4.HardLimitMin.ToString();
            HardLimitA5Min.Text = newRobot.DefaultA5.HardLimitMin.ToString();
            HardLimitA6Min.Text = newRobot.DefaultA6.HardLimitMin.ToString();
            HardLimitA1Max.Text = newRobot.DefaultA1.HardLimitMax.ToString();
            HardLimitA2Max.Text = newRobot.DefaultA2.HardLimitMax.ToString();
            HardLimitA3Max.Text = newRobot.DefaultA3.HardLimitMax.ToString();
            HardLimitA4Max.Text = newRobot.DefaultA4.HardLimitMax.ToString();
            HardLimitA5Max.Text = newRobot.DefaultA5.HardLimitMax.ToString();
            HardLimitA6Max.Text = newRobot.DefaultA6.HardLimitMax.ToString();
        }

        /// <summary>
        /// Same load as LoadFrom_Click. When the file yields a non-null robot, it replaces newRobot
        /// and the fields are refreshed; errors are shown with their full text and an empty title.
        /// </summary>
        private void LoadFromNew_Click(object sender, RoutedEventArgs e)
        {
            Rhino.UI.OpenFileDialog openFileDialog = new Rhino.UI.OpenFileDialog
            {
                Filter = "BelvaRia Robot (*.addr) | *.addr",
                Title = "Load Robot",
                MultiSelect = false,
                InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };
            if (openFileDialog.ShowOpenDialog() && !string.IsNullOrEmpty(openFileDialog.FileName))
            {
                try
                {
                    Robot.LoadRobotSerialization(openFileDialog.FileName, out Robot robot);
                    // A null result skips the replacement, so the current robot and fields remain
                    // as they were.
                    if(robot != null)
                    {
                        newRobot = robot;
                        PopulateFields();
                    }
                }
                catch (Exception ex)
                {
                    BelvaRia.ShowMessage(ex.ToString(), "");
                }
            }
        }
    }
}
