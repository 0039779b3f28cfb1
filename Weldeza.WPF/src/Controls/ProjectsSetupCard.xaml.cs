/*
 * Fills the projects setup card's description and examples with texts picked once, at
 * construction, from the time-tracking intent held in local settings.
 */
using System.Windows.Controls;
using Weldeza.Shared;

namespace Weldeza.WPF.Controls
{
    public partial class ProjectsSetupCard : UserControl
    {
        public ProjectsSetupCard()
        {
            InitializeComponent();

            // Each matched intent gives a description and an examples text as one tuple; any
            // intent not listed falls back to the personal pair.
            var (description, examples) = Weldeza.WPF.Startup.WpfDependencyContainer.Instance.LocalSettings.TimeTrackingIntent.CurrentValue switch
            {
                Weldeza.Shared.Models.TimeTrackingIntent.Studying => ( Shared.Resources.ProjectsStudySetupDescription, Shared.Resources.ProjectsStudyExamples),
                Weldeza.Shared.Models.TimeTrackingIntent.Freelancing => (Shared.Resources.ProjectsExploringSetupDescription, Shared.Resources.ProjectsExploringExamples),
                Weldeza.Shared.Models.TimeTrackingIntent.Team => (Shared.Resources.ProjectsTeamSetupDescription, Shared.Resources.ProjectsTeamExamples),
                Weldeza.Shared.Models.TimeTrackingIntent.Exploring => (Shared.Resources.ProjectsExploringSetupDescription, Shared.Resources.ProjectsExploringExamples),
                _ => (Shared.Resources.ProjectsPersonalDescription, Shared.Resources.ProjectsPersonalExamples)
            };

            // The text is set after InitializeComponent because the named text blocks only exist
            // once the markup has been loaded.
            SetupDescription.Text = description;
            SetupExamples.Text = examples;
        }
    }

}
