/*
 * Fills the goals setup card's description and examples from the time-tracking intent stored in
 * local settings. The intent picks one pair of resource strings.
 */
using Weldeza.Shared.Models;
using System.Windows.Controls;
using Weldeza.WPF.Startup;
using static Weldeza.Shared.Resources;

namespace Weldeza.WPF.Controls
{
    public partial class GoalsSetupCard : UserControl
    {
        public GoalsSetupCard()
        {
            // InitializeComponent has to run first, because SetupDescription and SetupExamples are
            // created from the XAML there.
            InitializeComponent();

            // Read once at construction; the texts are fixed for the card's lifetime.
            var intent = WpfDependencyContainer.Instance.LocalSettings.TimeTrackingIntent.CurrentValue;
            (string setupDescription, string setupExamples) = intent switch
            {
                TimeTrackingIntent.Studying => (GoalsStudySetupDescription, GoalsStudyExamples),
                TimeTrackingIntent.Team => (GoalsTeamSetupDescription, GoalsTeamExamples),
                TimeTrackingIntent.Freelancing or TimeTrackingIntent.Exploring => (GoalsExploringSetupDescription,
                    GoalsExploringExamples),
                _ => (GoalsPersonalSetupDescription, GoalsPersonalSetupExamples)
            };

            // Freelancing and Exploring share the exploring pair, and any other intent gets the
            // personal pair.
            SetupDescription.Text = setupDescription;
            SetupExamples.Text = setupExamples;
        }
    }
}
