/*
 * Sets up a setup card whose description text is picked from the stored time-tracking intent, read
 * from the shared dependency container.
 */
using Weldeza.Shared.Models;
using System.Windows.Controls;
using Weldeza.WPF.Startup;
using static Weldeza.Shared.Resources;

namespace Weldeza.WPF.Controls
{
    public partial class CalendarIntegrationSetupCard : UserControl
    {
        public CalendarIntegrationSetupCard()
        {
            InitializeComponent();

            // Read only once, when the card is constructed, so the text does not follow later
            // changes to the setting.
            var intent = WpfDependencyContainer.Instance.LocalSettings.TimeTrackingIntent.CurrentValue;
            // Studying, Team and Freelancing each get their own text, and any other intent value
            // falls through to the personal description.
            SetupDescription.Text = intent == TimeTrackingIntent.Studying
                ? CalendarIntegrationStudySetupDescription
                : intent == TimeTrackingIntent.Team
                    ? CalendarIntegrationTeamSetupDescription
                    : intent == TimeTrackingIntent.Freelancing
                        ? CalendarIntegrationFreelanceSetupDescription
                        : CalendarIntegrationPersonalSetupDescription;
        }
    }
}
