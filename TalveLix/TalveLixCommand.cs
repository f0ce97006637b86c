using System;
using System.Linq;

using Rhino;
using Rhino.Commands;

namespace TalveLix
{
    /// <summary>
    /// Rhino command that shows the AddPathPanel, docked beside a panel that is already open when
    /// there is one.
    /// </summary>
    public class TalveLixCommand : Command
    {
        static TalveLixCommand _instance;

        /// <summary>
        /// Each construction overwrites the static field, so Instance returns the most recently
        /// created command, or null before the first one.
        /// </summary>
        public TalveLixCommand()
        {
            _instance = this;
        }

        ///<summary>The only instance of the TalveLixCommand command.</summary>
        public static TalveLixCommand Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "TalveLix"; }
        }

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            //First grab the type of the panel, whose GUID identifies it
            Type panelType = typeof(TalveLix.AddPathPanel);

            //Collect the IDs of all currently open panels
            var visiblePanels = from p in Rhino.UI.Panels.GetOpenPanelIds()
                                where true
                                select p;

            //If any panel is currently open, open it as sibling, else open it specifically.
            if (visiblePanels.Count() > 0)
            {
                // Opening as a sibling puts the panel in the tab group of the first open panel.
                Rhino.UI.Panels.OpenPanelAsSibling(panelType.GUID, visiblePanels.First(), true);
            }
            else
            {
                Rhino.UI.Panels.OpenPanel(panelType, true);
            }

            return Rhino.Commands.Result.Success;
        }
    }


}
