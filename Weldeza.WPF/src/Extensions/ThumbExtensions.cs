/*
 * Declares a public class with no members or behavior of its own.
 */
using System.Windows.Controls.Primitives;

namespace Weldeza.WPF.Extensions
{
    public class ThumbExtensions
    {

    }
}
