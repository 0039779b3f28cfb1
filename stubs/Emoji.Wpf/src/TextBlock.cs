// Stand-in for Emoji.Wpf's TextBlock (package not served here): a plain WPF TextBlock, so emoji
// are drawn by the system font (monochrome where the font has no colour glyphs) instead of the
// package's colour emoji.
namespace Emoji.Wpf
{
    public class TextBlock : System.Windows.Controls.TextBlock
    {
    }
}
