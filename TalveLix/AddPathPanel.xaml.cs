using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace TalveLix
{
    /// <summary>
    /// Interaction logic for AddPathPanel.xaml
    /// The AddPath OLP panel of Rhino (registered by TalveLixPlugIn, opened by the TalveLix command).
    /// It holds the tabs Setup, Plan, View/Edit Layup, Simulate, Program, About and Developer.
    /// </summary>
    [Guid("f764602b-2655-4357-93c0-f5a582a9df1e")]
    public partial class AddPathPanel : UserControl
    {
        #region Tabs

        internal readonly SetupTab setupTab;
        private readonly PlanTab planTab;
        private readonly ViewEditLayupTab viewEditLayupTab;
        internal readonly SimulateTab simulateTab;
        private readonly ProgramTab programTab;
        private readonly AboutTab aboutTab;
        private readonly DeveloperTab developerTab;

        #endregion

        /// <summary>
        /// The view model shown by the panel, the same one AddPath.Instance holds
        /// </summary>
        public AddPathViewModel ViewModel { get; set; }

        /// <summary>
        /// Called by Rhino when the panel is opened for a document
        /// </summary>
        public AddPathPanel()
        {
            InitializeComponent();

            // Make the view model from the layups of the document, so that the layup tree shows them
            AddPath.Instance.AddPathViewModel = new AddPathViewModel();
            // The panel and AddPath.Instance hold the same view model, and it is set before
            // DataContext so that the panel's bindings resolve against it.
            ViewModel = AddPath.Instance.AddPathViewModel;
            DataContext = ViewModel;

            // The Simulate tab reaches the Setup tab when it is made, so the Setup tab comes first
            setupTab = new SetupTab(this);
            planTab = new PlanTab(this);
            viewEditLayupTab = new ViewEditLayupTab(this);
            simulateTab = new SimulateTab(this);
            programTab = new ProgramTab(this);
            aboutTab = new AboutTab(this);
            developerTab = new DeveloperTab(this);

            // Each tab is placed only after all seven are made, so no tab item shows a partly
            // built set.
            WorkSpaceTabItem.Content = setupTab;
            PlanLayupTab.Content = planTab;
            LayupTreeTab.Content = viewEditLayupTab;
            RobotSimTab.Content = simulateTab;
            GenerateProgramTab.Content = programTab;
            AboutTabItem.Content = aboutTab;
            DeveloperTabItem.Content = developerTab;

            // This reads simulateTab and developerTab, so it must run after they are made; calling
            // it earlier would hit null fields.
            DoLicenseSpecificActions();
        }

        /// <summary>
        /// Enables the controls the license allows. Called when the panel is made and after the license is changed
        /// in the About tab (which first calls AddPath.CheckIfCanUseExternalAxis).
        /// </summary>
        public void DoLicenseSpecificActions()
        {
            // This reads the stored flag and does not check the license again, so a license change
            // must update the flag before this is called.
            bool canUseExternalAxis = AddPath.Instance.CanUseExternalAxis;

            // External axes E1 and E2 in the Simulate tab; while an animation runs they stay disabled (Pause enables them)
            simulateTab.EnableExternalAxes = canUseExternalAxis;
            // Jogging needs both the license and no running animation. E1/E2 stay disabled during
            // an animation even when the license allows them.
            bool enableExternalAxisJog = canUseExternalAxis && !ViewModel.AnimationOn;
            simulateTab.E1Slider.IsEnabled = enableExternalAxisJog;
            simulateTab.E2Slider.IsEnabled = enableExternalAxisJog;
            simulateTab.E1.IsEnabled = enableExternalAxisJog;
            simulateTab.E2.IsEnabled = enableExternalAxisJog;

            // Defining an external axis in the Developer tab
            developerTab.DefineLinearAxis.IsEnabled = canUseExternalAxis;
        }
    }
}
