// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. A text box; here the plain WPF one, where Enter commits the text to its binding.
using System.Windows.Controls;
using System.Windows.Input;

namespace Locktime.Wpf.Controls
{
    public class EditBox : TextBox
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                GetBindingExpression(TextProperty)?.UpdateSource();
            base.OnKeyDown(e);
        }
    }
}
