/*
 * Chooses the timeline setup card's description from the time-tracking intent held in local
 * settings when the card is constructed.
 */
using System.Windows.Controls;
using Weldeza.Shared;

namespace Weldeza.WPF.Controls
{
    public partial class TimelineSetupCard : UserControl
    {
        public TimelineSetupCard()
        {
            InitializeComponent();
            var settings = Startup.WpfDependencyContainer.Instance.LocalSettings;
            // Studying, Team and Freelancing each map to their own text; Exploring and any other
            // value get the personal description.
            SetupDescription.Text = settings.TimeTrackingIntent.CurrentValue switch
            {
                Shared.Models.TimeTrackingIntent.Studying => Shared.Resources.TimelineStudySetupDescription,
                Shared.Models.TimeTrackingIntent.Team => Shared.Resources.TimelineTeamSetupDescription,
                Shared.Models.TimeTrackingIntent.Freelancing => Shared.Resources.TimelineFreelanceSetupDescription,
                _ => Shared.Resources.TimelinePersonalSetupDescription
            };
        }
    }

}
