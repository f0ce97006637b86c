using System;
using Rhino.Geometry;
using Rhino.Collections;

namespace TalveLix
{
    /// <summary>
    /// Holds one robot pose as separate lists per joint (A1 to A6, E1, E2) plus config entries.
    /// Both constructors start every list empty, so none is null until a setter assigns null.
    /// </summary>
    public class RobotPose
    {
        //Fields
        private Rhino.Geometry.Plane endPlane;  //Cartesian Plane at Robot TCP
        private Frame cartesianPlane;           //Cartesion Plane at User Frame
        /// <summary>
        /// The getters return these lists themselves, not copies, so a caller that adds to A1
        /// changes this pose. A setter replaces the list outright.
        /// </summary>
        private RhinoList<double> a1;
        private RhinoList<double> a2;
        private RhinoList<double> a3;
        private RhinoList<double> a4;
        private RhinoList<double> a5;
        private RhinoList<double> a6;
        private RhinoList<double> e1;
        private RhinoList<double> e2;
        private RhinoList<EnumClass.RobotPoseConfig> config;
        private EnumClass.PoseStatus poseError;
        
        //Properties

        /// <summary>
        /// Plane object representing TCP Plane
        /// </summary>
        public Rhino.Geometry.Plane EndPlane
        {
            get { return endPlane; }
            set { endPlane = value; }
        }

        /// <summary>
        /// Joint A1 value in Degrees
        /// </summary>
        public RhinoList<Double> A1
        {
            get { return a1; }
            set { a1 = value; }
        }

        /// <summary>
        /// Joint A2 value in Degrees
        /// </summary>
        public RhinoList<Double> A2
        {
            get { return a2; }
            set { a2 = value; }
        }

        /// <summary>
        /// Joint A3 value in Degrees
        /// </summary>
        public RhinoList<Double> A3
        {
            get { return a3; }
            set { a3 = value; }
        }

        /// <summary>
        /// Joint A4 value in Degrees
        /// </summary>
        public RhinoList<Double> A4
        {
            get { return a4; }
            set { a4 = value; }
        }

        /// <summary>
        /// Joint A5 value in Degrees
        /// </summary>
        public RhinoList<Double> A5
        {
            get { return a5; }
            set { a5 = value; }
        }

        /// <summary>
        /// Joint A6 value in Degrees
        /// </summary>
        public RhinoList<Double> A6
        {
            get { return a6; }
            set { a6 = value; }
        }

        /// <summary>
        /// Joint E1 value in millimeters (Linear Rail Position)
        /// </summary>
        public RhinoList<Double> E1
        {
            get { return e1; }
            set { e1 = value; }
        }

        /// <summary>
        /// Joint E2 value in degrees (Elvow Position for YuMi Dual Arm)
        /// </summary>
        public RhinoList<Double> E2
        {
            get { return e2; }
            set { e2 = value; }
        }

        /// <summary>
        /// Pose Status Error Code
        /// </summary>
        public EnumClass.PoseStatus PoseError
        {
            get { return poseError; }
            set { poseError = value; }
        }

        /// <summary>
        /// Cartesian Plane for current User Frame.
        /// </summary>
        public Frame CartesianPlane
        {
            get { return cartesianPlane; }
            set { cartesianPlane = value; }
        }

        /// <summary>
        /// Config Data for Robot Pose as per ABB Robot Studio / Kawasaki 6-digit configuration.
        /// </summary>
        public RhinoList<EnumClass.RobotPoseConfig> Config
        {
            get { return config; }
            set { config = value; }
        }

        /// <summary>
        /// Default Constructor for RobotPose Calss.
        /// </summary>
        public RobotPose()
        {
            a1 = new RhinoList<double>();
            a2 = new RhinoList<double>();
            a3 = new RhinoList<double>();
            a4 = new RhinoList<double>();
            a5 = new RhinoList<double>();
            a6 = new RhinoList<double>();
            e1 = new RhinoList<double>();
            e2 = new RhinoList<double>();
            config = new RhinoList<EnumClass.RobotPoseConfig>();
            // The Frame has to exist before the overload below writes into its CPlane.Plane.
            this.CartesianPlane = new Frame();
            // Every new pose starts with PoseStatus.None; nothing in this class changes it later.
            this.poseError = EnumClass.PoseStatus.None;
        }

        /// <summary>
        /// Constructor for Rhino.Geometry.Plane Object.
        /// </summary>
        /// <param name="target">Current User Frame Plane.</param>
        public RobotPose(Plane target)
        {
            a1 = new RhinoList<double>();
            a2 = new RhinoList<double>();
            a3 = new RhinoList<double>();
            a4 = new RhinoList<double>();
            a5 = new RhinoList<double>();
            a6 = new RhinoList<double>();
            e1 = new RhinoList<double>();
            e2 = new RhinoList<double>();
            config = new RhinoList<EnumClass.RobotPoseConfig>();
            this.CartesianPlane = new Frame();
            // The plane is written after the Frame is built. Apart from this line, the two
            // constructors are identical.
            this.CartesianPlane.CPlane.Plane = target;
            this.poseError = EnumClass.PoseStatus.None;
        }

    }
}
