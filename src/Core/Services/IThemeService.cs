/*
 * Applies a System, Light or Dark appearance to a WinUI root element.
 */
using Microsoft.UI.Xaml;
using Lordabex.Core.Models;

namespace Lordabex.Core.Services
{
    public interface IThemeService
    {
        void Apply(FrameworkElement root, AppearanceMode mode);
    }
}
