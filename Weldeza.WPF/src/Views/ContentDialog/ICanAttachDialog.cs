/*
 * Attaches a ModernWpf content dialog and returns an IDisposable for it.
 */
using System;
using ModernWpf.Controls;

namespace Weldeza.WPF.Views.ContentDialog
{
    public interface ICanAttachDialog
    {
        public IDisposable AttachDialog(ModernWpf.Controls.ContentDialog contentDialog);
    }
}
