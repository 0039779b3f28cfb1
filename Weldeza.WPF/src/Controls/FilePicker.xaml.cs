/*
 * Lets the user choose a file through the standard open dialog and exposes the path as the
 * bindable FileName property. The control is its own DataContext, so its XAML binds directly to
 * these properties.
 */
using System.Windows;
using Microsoft.Win32;

namespace Weldeza.WPF.Controls
{
    public partial class FilePicker
    {
        public FilePicker()
        {
            InitializeComponent();
            DataContext = this;

            OpenFileDialogButton.Click += openFileDialog;
        }

        public string FileName
        {
            get => (string)GetValue(FileNameProperty);
            set => SetValue(FileNameProperty, value);
        }

        /// <summary>
        /// Filter is a plain property, not a dependency property, so it can be set in XAML but
        /// cannot be a binding target.
        /// </summary>
        public string Filter { get; set; }

        public static readonly DependencyProperty FileNameProperty
            = DependencyProperty.Register(nameof(FileName), typeof(string), typeof(FilePicker));

        private void openFileDialog(object sender, RoutedEventArgs e)
        {
            var fileDialog = new OpenFileDialog()
            {
                Filter = Filter
            };
            // ShowDialog returns true only on confirmation. Cancelling keeps the previous
            // FileName.
            FileName = fileDialog.ShowDialog() == true ? fileDialog.FileName : FileName;
        }
    }
}
