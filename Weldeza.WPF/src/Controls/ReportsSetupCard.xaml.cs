/*
 * Sets the reports setup card's description from the time-tracking intent in local settings, read
 * once when the card is built.
 */
using System.Windows.Controls;
using Weldeza.Shared;

namespace Weldeza.WPF.Controls
{
    public partial class ReportsSetupCard : UserControl
    {
        public ReportsSetupCard()
        {
            InitializeComponent();
            var settings = Startup.WpfDependencyContainer.Instance.LocalSettings;
            // Freelancing and Team have their own texts; Studying, Exploring and any other value
            // use the personal description.
            SetupDescription.Text = settings.TimeTrackingIntent.CurrentValue switch
            {
                Shared.Models.TimeTrackingIntent.Freelancing => Shared.Resources.ReportsFreelanceSetupDescription,
                Shared.Models.TimeTrackingIntent.Team => Shared.Resources.ReportsTeamSetupDescription,
                _ => Shared.Resources.ReportsPersonalSetupDescription
            };
        }
    }

}
