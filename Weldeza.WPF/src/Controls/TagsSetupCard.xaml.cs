/*
 * Picks the tags setup card's description and examples from the current time-tracking intent when
 * the card is constructed.
 */
using System.Windows.Controls;
using Weldeza.Shared;

namespace Weldeza.WPF.Controls
{
    public partial class TagsSetupCard : UserControl
    {
        public TagsSetupCard()
        {
            InitializeComponent();

            // Team, Freelancing and Exploring share the team texts through one or-pattern;
            // Studying has its own pair, and every other value falls back to the personal
            // description and examples.
            var (description, examples) = Weldeza.WPF.Startup.WpfDependencyContainer.Instance.LocalSettings.TimeTrackingIntent.CurrentValue switch
            {
                Weldeza.Shared.Models.TimeTrackingIntent.Studying => (Shared.Resources.TagsStudySetupDescription, Shared.Resources.TagsStudyExamples),
                Weldeza.Shared.Models.TimeTrackingIntent.Team or
                Weldeza.Shared.Models.TimeTrackingIntent.Freelancing or
                Weldeza.Shared.Models.TimeTrackingIntent.Exploring => ( Shared.Resources.TagsTeamSetupDescription, Shared.Resources.TagsTeamExamples),
                _ => ( Shared.Resources.TagsPersonalSetupDescription, Shared.Resources.TagsPersonalSetupExamples)
            };

            SetupDescription.Text = description;
            SetupExamples.Text = examples;
        }
    }
}
