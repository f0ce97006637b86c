using System.Text;

namespace AddPathPostProcessor
{
    /// <summary>
    /// Writes the body of a KUKA KRL program (.src). The plug-in wraps it in DEF name() … END.
    /// </summary>
    public class KUKAPostProcessor
    {
        #region Properties
        /// <summary>
        /// Revision of the KUKA writer, shown in the plug-in's About tab
        /// </summary>
        public static string Revision { get; } = "1.0";
        #endregion

        #region Methods
        /// <summary>
        /// Returns the KRL program body: initialisation (tool, base, speeds, accelerations), then for each
        /// unsuppressed layup, ply and pass the motions to its robot frames.
        /// </summary>
        /// <param name="addPath">The plug-in's TalveLix.AddPath</param>
        /// <param name="toolNo">TOOL_DATA number (0: $NULLFRAME)</param>
        /// <param name="baseNo">BASE_DATA number (0: $NULLFRAME, positions relative to the robot root)</param>
        /// <returns>The lines between DEF and END</returns>
        public static string GenerateRobotProgram(dynamic addPath, int toolNo, int baseNo)
        {
            RobotProgramPlan plan = RobotProgramPlan.Read(addPath, toolNo, baseNo);
            var sb = new StringBuilder();

            // Declarations (before any statement)
            sb.Append("DECL INT AXIS_NO\n");
            sb.Append("; AddPath OLP post-processor (KUKA) revision " + Revision + "\n");

            // Initialisation: tool, base, Cartesian interpolation and approximation distance
            sb.Append(";FOLD INI\n");
            // Tool 0 is written as $NULLFRAME, and base 0 below works the same way.
            sb.Append(plan.ToolNo > 0 ? "$TOOL=TOOL_DATA[" + plan.ToolNo + "]\n" : "$TOOL=$NULLFRAME\n");
            sb.Append(plan.BaseNo > 0 ? "$BASE=BASE_DATA[" + plan.BaseNo + "]\n" : "$BASE=$NULLFRAME\n");
            sb.Append("$IPO_MODE=#BASE\n");
            // This sets the C_DIS approximation distance of 1 mm used by the LIN motions below.
            sb.Append("$APO.CDIS=1.0\n");
            if (plan.HasE1)
                sb.Append("$VEL_EXTAX[1]=" + Text.Num(plan.E1Speed, "0") + "\n$ACC_EXTAX[1]=" + Text.Num(plan.E1Acceleration, "0") + "\n");
            if (plan.HasE2)
                sb.Append("$VEL_EXTAX[2]=" + Text.Num(plan.E2Speed, "0") + "\n$ACC_EXTAX[2]=" + Text.Num(plan.E2Acceleration, "0") + "\n");
            sb.Append(";ENDFOLD\n");

            // The -1 values make the first motion write every setting that applies to it.
            double ptpPercent = -1, velCp = -1, accCp = -1, velOri = -1, accOri = -1;
            bool first = true;
            foreach (RobotMotion motion in plan.Motions)
            {
                if (motion.Comment != null)
                    sb.Append("; " + motion.Comment + "\n");

                // The first motion of a KRL program must be PTP (block coincidence)
                bool ptp = motion.IsPtp || first;
                first = false;

                // Speeds and accelerations, written when they change: joint speed in percent,
                // path in m/s and m/s², orientation in deg/s and deg/s²
                if (ptp && motion.PtpPercent != ptpPercent)
                {
                    ptpPercent = motion.PtpPercent;
                    sb.Append("FOR AXIS_NO=1 TO 6\n");
                    // The same percent is used for both axis speed and axis acceleration.
                    sb.Append("  $VEL_AXIS[AXIS_NO]=" + Text.Num(ptpPercent, "0") + "\n");
                    sb.Append("  $ACC_AXIS[AXIS_NO]=" + Text.Num(ptpPercent, "0") + "\n");
                    sb.Append("ENDFOR\n");
                }
                if (motion.Acceleration != accCp)
                {
                    accCp = motion.Acceleration;
                    // The value is converted from mm/s² to m/s². For example, 2500 becomes "2.5".
                    sb.Append("$ACC.CP=" + Text.Num(accCp / 1000.0, "0.0###") + "\n");
                }
                if (motion.OrientationSpeed != velOri)
                {
                    velOri = motion.OrientationSpeed;
                    sb.Append("$VEL.ORI1=" + Text.Num(velOri, "0.0##") + "\n$VEL.ORI2=" + Text.Num(velOri, "0.0##") + "\n");
                }
                if (motion.OrientationAcceleration != accOri)
                {
                    accOri = motion.OrientationAcceleration;
                    sb.Append("$ACC.ORI1=" + Text.Num(accOri, "0.0##") + "\n$ACC.ORI2=" + Text.Num(accOri, "0.0##") + "\n");
                }
                if (!ptp && motion.Speed != velCp)
                {
                    velCp = motion.Speed;
                    // The value is converted from mm/s to m/s. For example, 150 becomes "0.15".
                    sb.Append("$VEL.CP=" + Text.Num(velCp / 1000.0, "0.0###") + "\n");
                }

                // The motion: PTP/LIN to the E6POS, approximated (C_PTP/C_DIS) unless it must stop there
                sb.Append(ptp ? "PTP " : "LIN ");
                sb.Append("{X " + Text.Num(motion.X) + ", Y " + Text.Num(motion.Y) + ", Z " + Text.Num(motion.Z));
                sb.Append(", A " + Text.Num(motion.A) + ", B " + Text.Num(motion.B) + ", C " + Text.Num(motion.C));
                if (motion.E1.HasValue)
                    sb.Append(", E1 " + Text.Num(motion.E1.Value));
                if (motion.E2.HasValue)
                    sb.Append(", E2 " + Text.Num(motion.E2.Value));
                sb.Append("}");
                if (!motion.ExactStop)
                    sb.Append(ptp ? " C_PTP" : " C_DIS");
                // The frame type is written after ";" as a KRL comment.
                sb.Append(" ; " + motion.FrameType + "\n");
            }

            return sb.ToString();
        }
        #endregion
    }
}
