using Rhino.Collections;
using System;
using System.Threading;
using System.IO;
using System.Linq;
using Rhino.Geometry;
using Rhino.DocObjects;
using AddPathPostProcessor;


namespace TalveLix
{
    /// <summary>
    /// Stores user properties for Rrogram generation.
    /// Methods on generation of files.
    /// </summary>
    public class Program
    {
        #region Properties
        /// <summary>
        /// Reference to the main Layup of this Program.
        /// </summary>
        private Layup parentLayup;
        public Layup ParentLayup { get => parentLayup; set => parentLayup = value; }

        /// <summary>
        /// User Input Value for the port to which Cutter is connected in Compactor/FPP
        /// Optional parameter in program file. Used for Fanuc thinta
        /// </summary>
        private int cutterOut;
        public int CutterOut { get => cutterOut; set => cutterOut = value; }

        /// <summary>
        /// User Input Value for the port to which Pinch Roller is connected in Compactor/FPP
        /// Optional parameter in program file. Used for Fanuc thinta
        /// </summary>
        private int pinchRollerOut;
        public int PinchRollerOut { get => pinchRollerOut; set => pinchRollerOut = value; }

        /// <summary>
        /// User Input Value for the port to which Pump A is connected in Compactor/FPP
        /// Optional parameter in program file. Used for Fanuc and ABB
        /// </summary>
        private int pumpAOut;
        public int PumpAOut { get => pumpAOut; set => pumpAOut = value; }

        /// <summary>
        /// User Input Value for the port to which Pump B is connected in Compactor/FPP
        /// Optional parameter in program file. Used for Fanuc and ABB
        /// </summary>
        private int pumpBOut;
        public int PumpBOut { get => pumpBOut; set => pumpBOut = value; }

        /// <summary>
        /// User Input value for the tool number 
        /// Used in program generation and simulation
        /// Default value -1
        /// </summary>
        private int toolNo;
        public int ToolNo { get => toolNo; set => toolNo = value; }

        /// <summary>
        /// User Input value for the base number 
        /// Used in program generation and simulation 
        /// Default value -1
        /// </summary>
        private int baseNo;
        public int BaseNo { get => baseNo; set => baseNo = value; }

        /// <summary>
        /// User Input value for Dry run
        /// Does't program to extrusiuon unit. 
        /// Used in program generation and simulation
        /// </summary>
        private bool dryRun;
        public bool DryRun { get => dryRun; set => dryRun = value; }


        /// <summary>
        /// User Input value for Feed Motor
        /// Th19 Motor number to actuate
        /// </summary>
        private int feedMotor;
        public int FeedMotor { get => feedMotor; set => feedMotor = value; }

        /// <summary>
        /// Defaults to -1 like the other actuator numbers.
        /// </summary>
        private int compactionRoller;
        public int CompactionRoller { get => compactionRoller; set => compactionRoller = value; }

        /// <summary>
        /// User Input value for Heater
        /// Thinta Module To Address
        /// </summary>
        private int heaterNo;
        public int HeaterNo { get => heaterNo; set => heaterNo = value; }

        /// <summary>
        /// Name of the program/Module to be generated
        /// </summary>
        private string name;
        public string Name { get => name; set => name = value; }

        /// <summary>
        /// File path where the program file should be saved 
        /// </summary>
        private string filePath;
        public string FilePath { get => filePath; set => filePath = value; }

        /// <summary>
        /// List of robot frames belonging to each pass in the layer of each layup.
        /// Merges the frame parameters for each pass and offsets the points along the local Z by compaction stroke
        /// </summary>
        private RhinoList<Frame> mergedRobotFrameLists;
        /// <summary>
        /// This list is rebuilt on every file generation and mixes offset copies with the pass's
        /// own approach and retract frames.
        /// </summary>
        public RhinoList<Frame> MergedRobotFrameLists { get => mergedRobotFrameLists; set => mergedRobotFrameLists = value; }

        private string header;

        public string Header { get => header; set => header = value; }
        #endregion

        /// <summary>
        /// A value of -1 marks an unset port, motor, tool or base. HeaterNo is not set here and
        /// keeps 0.
        /// </summary>
        public Program()
        {
            ParentLayup = null;
            CutterOut = -1;
            PinchRollerOut = -1;
            PumpAOut = -1;
            PumpBOut = -1;
            FeedMotor = -1;
            CompactionRoller = -1;
            ToolNo = -1;
            BaseNo = -1;
            DryRun = false;
            name = string.Empty;
            filePath = string.Empty;
            header = string.Empty;
            MergedRobotFrameLists = new RhinoList<Frame>();
        }

        /// <summary>
        /// Writes the robot program file for the loaded robot and offers to open it
        /// </summary>
        public void GenerateProgramFile()
        {
            // The .pgf file is placed in the program file's folder and named after Name.
            if (AddPath.Instance.WorkSpace.IsRobotLoaded &&  AddPath.Instance.WorkSpace.Robot.Manufacturer.ToLower() == "abb")
            {
                StreamWriter pgf = new StreamWriter(Path.GetDirectoryName(FilePath) + @"//" + Name + ".pgf");
                pgf.Write(ABBPostProcessor.MakePGFFile(Name));
                pgf.Close();
                
            }

            // Declining returns before the StreamWriter is created, so the existing file is left
            // untouched.
            if (File.Exists(FilePath) == true && AddPath.ShowMessage("File Already Exists.\nOverwrite existing file?", "Overwrite", Rhino.UI.ShowMessageButton.YesNo, Rhino.UI.ShowMessageIcon.Question) == Rhino.UI.ShowMessageResult.No)
                return;
            // Opening the writer creates or truncates the file at once, so the empty-layup exit
            // below leaves an empty file behind.
            StreamWriter sw = new StreamWriter(FilePath);
            try
            {
                // Must run before the count check, which tests the merged list rather than the
                // layups.
                MergeAndOffsetFrameLists();

                // Zero frames when every layup, layer or pass is suppressed or when the passes
                // hold no frames.
                if (MergedRobotFrameLists.Count <= 0)
                {
                    sw.Close();
                    EnumClass.DisplayProgramErrors( EnumClass.ProgramGenerationError.EmptyLayupError); // Empty layup
                    return;
                }
                string file = "";
                // Each header line is prefixed with ";", so "A\nB" is written as ";A\n;B".
                if (Header != string.Empty)
                {
                    string commentedHeader = ";" + Header.Replace("\n", "\n;");
                    sw.WriteLine(commentedHeader);
                }
                // With no robot loaded the KUKA format is used. An unrecognised manufacturer also
                // falls back to KUKA below.
                if (!AddPath.Instance.WorkSpace.IsRobotLoaded) // Default Kuka
                {
                    file += GenerateKUKAProgram();
                }
                else // based on manufacturer
                {
                    // Lower-cased so that "ABB" and "abb" select the same branch.
                    switch (AddPath.Instance.WorkSpace.Robot.Manufacturer.ToLower())
                    {
                        case "kuka":
                            file += GenerateKUKAProgram();
                            break;
                        case "fanuc":
                            file += GenerateFanucProgram();
                            break;
                        case "abb":
                            file += GenerateABBProgram();
                            break;
                        default:
                            file += GenerateKUKAProgram();
                            break;
                    }
                }
                // The header is already in the file, and the whole body was built in memory before
                // this single write.
                sw.Write(file);
                sw.Close();
                if (AddPath.ShowMessage(Name + " program created. Open File?", "Program generation successful", Rhino.UI.ShowMessageButton.YesNo, Rhino.UI.ShowMessageIcon.Question) == Rhino.UI.ShowMessageResult.No)
                    return;

                System.Diagnostics.Process.Start("rundll32.exe", "shell32.dll, OpenAs_RunDLL " + FilePath); // starts the mid sized "open with windows" dialog box
                
            }
            catch (Exception e)
            {
                Rhino.RhinoApp.SetCommandPrompt("");
                // Releases the file handle so the partly written file is not left open.
                sw.Close();
                // A thread abort is closed without a message. The runtime rethrows it at the end
                // of the catch block anyway.
                if (e.GetType() != typeof(ThreadAbortException))
                {
                    AddPath.ShowMessage(e.ToString(), "Runtime Error Occured");
                    EnumClass.DisplayProgramErrors(EnumClass.ProgramGenerationError.ProgramFileWriteError);
                }
            }
            
        }

        /// <summary>
        /// Generates the program header and body for selected robot as fanuc
        /// </summary>
        /// <returns></returns>
        private string GenerateFanucProgram()
        {
            string file = string.Empty;
            // Name becomes the Fanuc program identifier, so it has to be valid in that language.
            file += @"/PROG " + Name + "\n";
            file += FANUCPostProcessor.GenerateRobotProgram(AddPath.Instance, ToolNo, BaseNo);
            file += @"/END" + "\n";
            return file;
        }

        /// <summary>
        /// Generates the program header and body for selected robot as kuka
        /// </summary>
        /// <returns></returns>
        private string GenerateKUKAProgram()
        {
            string file = string.Empty;
            // Name becomes the KUKA routine name declared by DEF.
            file += @"DEF " + Name + "()\n";
            file += KUKAPostProcessor.GenerateRobotProgram(AddPath.Instance, ToolNo, BaseNo);
            file += @"END" + "\n";
            return file;
        }

        /// <summary>
        /// Generates the program header and body for selected robot as ABB
        /// </summary>
        /// <returns></returns>
        private string GenerateABBProgram()
        {
            string file = string.Empty;
            // Name becomes the ABB module name and matches the module referenced by the .pgf file.
            file += @"MODULE " + Name + "\n";
            file += ABBPostProcessor.GenerateRobotProgram(AddPath.Instance, ToolNo, BaseNo);
            file += @"ENDMODULE" + "\n";
            return file;
        }

        /// <summary>
        /// Merges all the robot frame lists of all passes in all layups.
        /// This helps in consitent file generation
        /// Offsets points which are not approach and retract points, to layup compaction stroke distance along Z axis by layup
        /// This helps in simulation with mutiple layups.
        /// </summary>
        private void MergeAndOffsetFrameLists()
        {
            // Cleared first so that generating again does not append the frames a second time.
            MergedRobotFrameLists.Clear();
            // A suppressed layup, layer or pass drops everything under it. Frames keep layup,
            // layer, pass and frame order.
            foreach (Layup layup in AddPath.Instance.LayupList.Where(lp => lp.SupressLayup == false))
            {
                foreach (Layer layer in layup.LayerList.Where(l => l.SupressLayer == false))
                {
                    foreach (Pass pass in layer.PassList.Where(p => p.SupressPass == false))
                    {
                        foreach (Frame frame in pass.RobotFramesList)
                        {
                            if (frame.FrameType != EnumClass.RobotFrameType.Approach && frame.FrameType != EnumClass.RobotFrameType.Retract)
                            {
                                // A new ConstructionPlane and a copied Plane keep the offset from
                                // reaching the frame stored in the pass.
                                ConstructionPlane planecopy = new ConstructionPlane()
                                {
                                    Plane = new Plane(frame.CPlane.Plane)
                                };
                                Frame framecopy = new Frame()
                                {
                                    CPlane = planecopy,
                                    FrameNumber = frame.FrameNumber,
                                    FrameType = frame.FrameType,
                                    ParentPass = frame.ParentPass,
                                    Visualization = frame.Visualization
                                };
                                Plane copyPlane = framecopy.CPlane.Plane;
                                // Plane is a struct, so the origin is moved on a local copy and
                                // must be assigned back on the next line. The point moves opposite
                                // the local Z axis; with a compaction stroke of 5 it sits 5 units
                                // below the pass frame.
                                copyPlane.Origin = copyPlane.PointAt(0, 0, -layup.CompactionStroke);//this previes will mess up the actual frame plane
                                framecopy.CPlane.Plane = copyPlane;
                                MergedRobotFrameLists.Add(framecopy);
                            }
                            else
                            {
                                // Approach and retract frames are added as the same instances held
                                // by the pass and are not offset.
                                MergedRobotFrameLists.Add(frame);
                            }
                        }
                    }
                }
            }
        }
    }
}
