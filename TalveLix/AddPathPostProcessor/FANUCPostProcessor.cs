using System;
using System.Collections.Generic;
using System.Text;

namespace AddPathPostProcessor
{
    /// <summary>
    /// Writes the body of a FANUC TP program in ASCII form (.ls). The plug-in wraps it in /PROG name … /END.
    /// </summary>
    public class FANUCPostProcessor
    {
        #region Properties
        /// <summary>
        /// Revision of the FANUC writer, shown in the plug-in's About tab
        /// </summary>
        public static string Revision { get; } = "1.0";
        #endregion

        #region Methods
        /// <summary>
        /// Returns the /ATTR, /MN and /POS sections: the frames and tool selection, then for each unsuppressed
        /// layup, ply and pass the motions to its robot frames (positions P[n] in /POS).
        /// </summary>
        /// <param name="addPath">The plug-in's TalveLix.AddPath</param>
        /// <param name="toolNo">UTOOL number</param>
        /// <param name="baseNo">UFRAME number (0: positions relative to the robot root)</param>
        /// <returns>The sections between /PROG and /END</returns>
        public static string GenerateRobotProgram(dynamic addPath, int toolNo, int baseNo)
        {
            RobotProgramPlan plan = RobotProgramPlan.Read(addPath, toolNo, baseNo);
            var lines = new List<string>();
            var positions = new StringBuilder();

            // Program start: comment, user frame and user tool
            lines.Add("! AddPath OLP (FANUC) rev " + Revision + " ;");
            // BaseNo and ToolNo are already clamped to 0 or more by RobotProgramPlan.Read.
            lines.Add("UFRAME_NUM=" + plan.BaseNo + " ;");
            lines.Add("UTOOL_NUM=" + plan.ToolNo + " ;");

            // Only motions advance the point number and comments do not, so P[n] in /MN and /POS
            // match one to one, starting at 1.
            int pointNo = 0;
            foreach (RobotMotion motion in plan.Motions)
            {
                if (motion.Comment != null)
                    lines.Add("! " + Truncate(motion.Comment, 32) + " ;");

                // The motion: J in percent or L in mm/sec, CNT100 unless it must stop there (FINE)
                pointNo++;
                string termination = motion.ExactStop ? "FINE" : "CNT100";
                if (motion.IsPtp)
                    lines.Add("J P[" + pointNo + "] " + Text.Num(motion.PtpPercent, "0") + "% " + termination + " ;");
                else
                    lines.Add("L P[" + pointNo + "] " + Text.Num(Math.Max(1, Math.Round(motion.Speed)), "0") + "mm/sec " + termination + " ;");

                AppendPosition(positions, pointNo, motion, plan);
            }

            var sb = new StringBuilder();

            // Attributes: the controller needs them to load the ASCII program
            sb.Append("/ATTR\n");
            sb.Append("OWNER\t\t= MNEDITOR;\n");
            sb.Append("COMMENT\t\t= \"AddPath OLP\";\n");
            sb.Append("PROG_SIZE\t= 0;\n");
            sb.Append("FILE_NAME\t= ;\n");
            sb.Append("VERSION\t\t= 0;\n");
            // LINE_COUNT must equal the number of /MN lines, which is why the lines are collected
            // before the header is written.
            sb.Append("LINE_COUNT\t= " + lines.Count + ";\n");
            sb.Append("MEMORY_SIZE\t= 0;\n");
            sb.Append("PROTECT\t\t= READ_WRITE;\n");
            sb.Append("TCD:  STACK_SIZE\t= 0,\n");
            sb.Append("      TASK_PRIORITY\t= 50,\n");
            sb.Append("      TIME_SLICE\t= 0,\n");
            sb.Append("      BUSY_LAMP_OFF\t= 0,\n");
            sb.Append("      ABORT_REQUEST\t= 0,\n");
            sb.Append("      PAUSE_REQUEST\t= 0;\n");
            sb.Append("DEFAULT_GROUP\t= 1,*,*,*,*;\n");
            sb.Append("CONTROL_CODE\t= 00000000 00000000;\n");

            // Main: numbered instruction lines
            sb.Append("/MN\n");
            for (int i = 0; i < lines.Count; i++)
                sb.Append((i + 1).ToString().PadLeft(4) + ":  " + lines[i] + "\n");

            // Positions: Cartesian P[n] in the user frame and tool
            sb.Append("/POS\n");
            sb.Append(positions);
            return sb.ToString();
        }

        /// <summary>
        /// P[n]{ GP1: UF, UT, CONFIG, X Y Z W P R (W about X = C, P about Y = B, R about Z = A), E1/E2 }
        /// </summary>
        private static void AppendPosition(StringBuilder sb, int pointNo, RobotMotion motion, RobotProgramPlan plan)
        {
            sb.Append("P[" + pointNo + "]{\n");
            sb.Append("   GP1:\n");
            // The configuration is fixed at 'N U T, 0, 0, 0' for every point.
            sb.Append("\tUF : " + plan.BaseNo + ", UT : " + plan.ToolNo + ",\t\tCONFIG : 'N U T, 0, 0, 0',\n");
            sb.Append("\tX = " + Value(motion.X) + "  mm,\tY = " + Value(motion.Y) + "  mm,\tZ = " + Value(motion.Z) + "  mm,\n");
            // This is the same ZYX set as KUKA, with W taken from C, P from B and R from A.
            sb.Append("\tW = " + Value(motion.C) + " deg,\tP = " + Value(motion.B) + " deg,\tR = " + Value(motion.A) + " deg");
            if (motion.E1.HasValue)
                sb.Append(",\n\tE1= " + Value(motion.E1.Value) + " " + Unit(plan.E1Units));
            if (motion.E2.HasValue)
                sb.Append(",\tE2= " + Value(motion.E2.Value) + " " + Unit(plan.E2Units));
            sb.Append("\n};\n");
        }

        private static string Value(double value)
        {
            // Numbers are padded on the left to nine characters so the columns line up.
            return Text.Num(value).PadLeft(9);
        }

        private static string Unit(string units)
        {
            // Any unit other than "deg" is written as mm; the leading space gives both units three
            // characters.
            return units == "deg" ? "deg" : " mm";
        }

        private static string Truncate(string text, int length)
        {
            return text.Length <= length ? text : text.Substring(0, length);
        }
        #endregion
    }
}
