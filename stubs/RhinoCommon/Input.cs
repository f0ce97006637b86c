// Stand-in for Rhino's RhinoCommon (the host's API), written from the plug-in's calls:
// user input (Rhino.Input, Rhino.Input.Custom). With no one at the keyboard, every Get*
// answers like a user who cancels, unless a test has queued the input (GetBaseClass.QueuedInput).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Input
{
    public enum GetResult
    {
        NoResult = 0,
        Cancel = 1,
        Nothing = 2,
        Point = 3,
        Point2d = 4,
        Object = 5,
        ExitRhino = 6,
    }
}

namespace Rhino.Input.Custom
{
    using Rhino.Input;

    [Flags]
    public enum GeometryAttributeFilter
    {
        OpenCurve = 1,
    }

    public enum GetLineMode
    {
        TwoPoint = 0,
    }

    /// <summary>Base of the pickers. Holds the test hook for all user input.</summary>
    public abstract class GetBaseClass : IDisposable
    {
        /// <summary>
        /// Test hook: the input the next Get* calls receive, in order (shared by GetPoint, GetLine, GetObject).
        /// GetPoint.Get takes a Point3d; GetLine.Get takes a Line; GetObject.GetMultiple takes an ObjRef, a Guid or a
        /// GeometryBase (one, or an IEnumerable of them; geometry not yet in the document is added to it, as if drawn
        /// before being picked); a GetResult is returned as it is (e.g. GetResult.Nothing for a bare Enter).
        /// When the queue is empty the user cancels.
        /// </summary>
        public static Queue<object> QueuedInput { get; } = new Queue<object>();

        private Point3d point = Point3d.Unset;
        private Result commandResult = Result.Cancel;

        public void SetCommandPrompt(string prompt)
        {
            RhinoApp.SetCommandPrompt(prompt);
        }

        public Point3d Point()
        {
            return point;
        }

        public Result CommandResult()
        {
            return commandResult;
        }

        public void Dispose()
        {
        }

        /// <summary>Takes the next queued input; null when the user cancels.</summary>
        internal static object NextInput()
        {
            lock (QueuedInput)
                return QueuedInput.Count > 0 ? QueuedInput.Dequeue() : null;
        }

        internal static Exception WrongInput(object input, string getter)
        {
            return new InvalidOperationException($"The queued input {input} ({input.GetType().Name}) does not answer {getter}.");
        }

        private protected GetResult Finish(GetResult result, Point3d picked)
        {
            point = picked;
            commandResult = result == GetResult.Cancel || result == GetResult.NoResult || result == GetResult.ExitRhino
                ? Result.Cancel
                : Result.Success;
            return result;
        }
    }

    public class GetPoint : GetBaseClass
    {
        public GetResult Get()
        {
            object input = NextInput();
            switch (input)
            {
                case null:
                    return Finish(GetResult.Cancel, Point3d.Unset);
                case Point3d p:
                    return Finish(GetResult.Point, p);
                case GetResult r:
                    return Finish(r, Point3d.Unset);
                default:
                    throw WrongInput(input, "GetPoint.Get");
            }
        }

        /// <summary>The curve the point was snapped to: none here (no snapping).</summary>
        public Curve PointOnCurve(out double t)
        {
            t = 0.0;
            return null;
        }

        public void DrawLineFromPoint(Point3d startPoint, bool showDistanceInStatusBar)
        {
        }
    }

    public class GetObject : GetBaseClass
    {
        private ObjRef[] picked = new ObjRef[0];

        public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;
        public GeometryAttributeFilter GeometryAttributeFilter { get; set; }
        public bool GroupSelect { get; set; }
        public bool SubObjectSelect { get; set; } = true;
        public bool DeselectAllBeforePostSelect { get; set; } = true;
        public int ObjectCount => picked.Length;

        /// <summary>The GetObject waiting for input in a document: none, as every Get returns at once here.</summary>
        public static GetObject ActiveGetObject(RhinoDoc doc)
        {
            return null;
        }

        public void EnableClearObjectsOnEntry(bool enable)
        {
        }

        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            picked = new ObjRef[0];
            object input = NextInput();
            if (input == null)
                return Finish(GetResult.Cancel, Point3d.Unset);
            if (input is GetResult r)
                return Finish(r, Point3d.Unset);

            var refs = new List<ObjRef>();
            IEnumerable items = input is IEnumerable list && !(input is string) ? list : new[] { input };
            foreach (object item in items)
            {
                switch (item)
                {
                    case ObjRef objRef:
                        refs.Add(objRef);
                        break;
                    case Guid id:
                        refs.Add(new ObjRef(id));
                        break;
                    case GeometryBase geometry:
                        refs.Add(new ObjRef(RhinoDoc.ActiveDoc.Objects.Add(geometry, null)));
                        break;
                    default:
                        throw WrongInput(input, "GetObject.GetMultiple");
                }
            }
            picked = refs.ToArray();
            return Finish(picked.Length > 0 ? GetResult.Object : GetResult.Nothing, Point3d.Unset);
        }

        public ObjRef Object(int index)
        {
            return picked[index];
        }

        public ObjRef[] Objects()
        {
            return (ObjRef[])picked.Clone();
        }
    }

    /// <summary>Asks for a line (two points); takes a queued Line from GetBaseClass.QueuedInput.</summary>
    public class GetLine : IDisposable
    {
        public Color FeedbackColor { get; set; }
        public GetLineMode GetLineMode { get; set; }
        public bool AcceptZeroLengthLine { get; set; }
        public string FirstPointPrompt { get; set; }
        public string SecondPointPrompt { get; set; }

        public void SetFirstPoint(Point3d point)
        {
        }

        public Result Get(out Line line)
        {
            RhinoApp.SetCommandPrompt(SecondPointPrompt ?? FirstPointPrompt ?? "Line");
            object input = GetBaseClass.NextInput();
            switch (input)
            {
                case null:
                case GetResult _:
                    line = default(Line);
                    return Result.Cancel;
                case Line l:
                    line = l;
                    return Result.Success;
                default:
                    throw GetBaseClass.WrongInput(input, "GetLine.Get");
            }
        }

        public void Dispose()
        {
        }
    }
}
