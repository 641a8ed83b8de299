using Microsoft.UI.Xaml;
using Lordabex.Core.Models;

namespace Lordabex.Core.Services
{
    /// <summary>
    /// Applies the user's appearance choice to the window's root element.
    /// </summary>
    public sealed class ThemeService : IThemeService
    {
        public void Apply(FrameworkElement root, AppearanceMode mode)
        {
            root.RequestedTheme = mode switch
            {
                AppearanceMode.Light => ElementTheme.Light,
                AppearanceMode.Dark => ElementTheme.Dark,
                _ => ElementTheme.Default
            };
        }
    }
}
