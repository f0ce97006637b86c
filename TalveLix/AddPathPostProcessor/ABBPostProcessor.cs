using System.Text;

namespace AddPathPostProcessor
{
    /// <summary>
    /// Writes the body of an ABB RAPID module (.mod), which the plug-in wraps in MODULE name … ENDMODULE,
    /// and the program file (.pgf) that lists the module.
    /// </summary>
    public class ABBPostProcessor
    {
        #region Properties
        /// <summary>
        /// Revision of the ABB writer, shown in the plug-in's About tab
        /// </summary>
        public static string Revision { get; } = "1.0";
        #endregion

        #region Methods
        /// <summary>
        /// Returns the module body: PROC main() with, for each unsuppressed layup, ply and pass, the motions to its
        /// robot frames (inline robtargets with quaternions).
        /// The tool (tool0 or toolN) and the work object (wobj0 or wobjN) are the controller's.
        /// </summary>
        /// <param name="addPath">The plug-in's TalveLix.AddPath</param>
        /// <param name="toolNo">tool number: tooldata toolN (0: tool0)</param>
        /// <param name="baseNo">base number: wobjdata wobjN (0: wobj0, positions relative to the robot root)</param>
        /// <returns>The lines between MODULE and ENDMODULE</returns>
        public static string GenerateRobotProgram(dynamic addPath, int toolNo, int baseNo)
        {
            // Read clamps negative numbers to 0, so the names come from the plan rather than from
            // the arguments. For example, toolNo -3 gives tool0.
            RobotProgramPlan plan = RobotProgramPlan.Read(addPath, toolNo, baseNo);
            string tool = "tool" + plan.ToolNo;
            string wobj = "wobj" + plan.BaseNo;
            var sb = new StringBuilder();

            sb.Append("    ! AddPath OLP post-processor (ABB) revision " + Revision + "\n");
            sb.Append("    PROC main()\n");

            // Initialisation: no configuration monitoring (the targets carry no arm configuration)
            sb.Append("        ConfJ\\Off;\n");
            sb.Append("        ConfL\\Off;\n");

            // This starts at -1 so that the first motion writes PathAccLim unless its acceleration
            // is exactly -1.
            double acceleration = -1;
            foreach (RobotMotion motion in plan.Motions)
            {
                if (motion.Comment != null)
                    sb.Append("        ! " + motion.Comment + "\n");

                // Path acceleration limit in m/s² (RAPID's minimum 0.1), written when it changes
                if (motion.Acceleration != acceleration)
                {
                    acceleration = motion.Acceleration;
                    // The plan's acceleration is in mm/s² and RAPID wants m/s². For example, 2500
                    // becomes 2.5, and 50 becomes 0.05, which is raised to 0.1.
                    string limit = Text.Num(System.Math.Max(0.1, acceleration / 1000.0), "0.0##");
                    sb.Append("        PathAccLim TRUE\\AccMax:=" + limit + ", TRUE\\DecelMax:=" + limit + ";\n");
                }

                // The motion: MoveJ/MoveL to [[x,y,z],[q1,q2,q3,q4],[cf1,cf4,cf6,cfx],[eax_a..eax_f]],
                // speed [v_tcp, v_ori, v_leax, v_reax], zone z1 unless it must stop there (fine)
                sb.Append("        " + (motion.IsPtp ? "MoveJ " : "MoveL "));
                sb.Append("[[" + Text.Num(motion.X) + "," + Text.Num(motion.Y) + "," + Text.Num(motion.Z) + "],");
                sb.Append("[" + Text.Num(motion.Q1, "0.000000") + "," + Text.Num(motion.Q2, "0.000000") + "," +
                    Text.Num(motion.Q3, "0.000000") + "," + Text.Num(motion.Q4, "0.000000") + "],");
                // The arm configuration is all zeros; ConfJ\Off and ConfL\Off above let the
                // controller pick its own configuration.
                sb.Append("[0,0,0,0],");
                // 9E+09 marks an external axis as unused. Axes c to f are always unused, and a and
                // b are used only when the plan carries E1/E2.
                sb.Append("[" + (motion.E1.HasValue ? Text.Num(motion.E1.Value) : "9E+09") + "," +
                    (motion.E2.HasValue ? Text.Num(motion.E2.Value) : "9E+09") + ",9E+09,9E+09,9E+09,9E+09]], ");
                // v_tcp in mm/s and v_ori in deg/s come from the motion. The external axis speeds
                // 5000 and 1000 are fixed.
                sb.Append("[" + Text.Num(motion.Speed, "0.0##") + "," + Text.Num(motion.OrientationSpeed, "0.0##") + ",5000,1000], ");
                // ExactStop is set only at home moves and on the last motion
                // (RobotProgramPlan.MarkExactStops), so every other motion is approximated.
                sb.Append(motion.ExactStop ? "fine, " : "z1, ");
                sb.Append(tool + "\\WObj:=" + wobj + "; ! " + motion.FrameType + "\n");
            }

            sb.Append("    ENDPROC\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the text of the program file (.pgf) that loads the module name.mod
        /// </summary>
        /// <param name="name">Module (and program) name</param>
        public static string MakePGFFile(string name)
        {
            var sb = new StringBuilder();
            // The declared encoding is ISO-8859-1, so a module name outside that character set
            // would not load as written.
            sb.Append("<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>\n");
            sb.Append("<Program>\n");
            sb.Append("\t<Module>" + name + ".mod</Module>\n");
            sb.Append("</Program>\n");
            return sb.ToString();
        }
        #endregion
    }
}
