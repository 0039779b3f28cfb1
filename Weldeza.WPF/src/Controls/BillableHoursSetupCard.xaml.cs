/*
 * Sets up a setup card whose description text is chosen from the user's stored time-tracking
 * intent.
 */
using Weldeza.Shared.Models;
using System.Windows.Controls;
using Weldeza.WPF.Startup;
using static Weldeza.Shared.Resources;

namespace Weldeza.WPF.Controls
{
    public partial class BillableHoursSetupCard : UserControl
    {
        public BillableHoursSetupCard()
        {
            InitializeComponent();

            // The intent is read once at construction, so changing it later does not update the
            // text.
            var intent = WpfDependencyContainer.Instance.LocalSettings.TimeTrackingIntent.CurrentValue;
            SetupDescription.Text = intent == TimeTrackingIntent.Team 
                ? BillableTeamSetupDescription
                : BillableFreelanceSetupDescription;
        }
    }
}
