/*
 * Extension methods report whether an element renders light or dark. They use the element's own
 * RequestedTheme and fall back to the application theme when it is Default.
 */
using Microsoft.UI.Xaml;

namespace IpE.Class;

public static class ThemeHelper
{
    private static ElementTheme GetTheme(this FrameworkElement element)
    {
        // Only the element's own setting is read, not its parents', so an element that inherits
        // its theme reports the app-wide theme.
        return element.RequestedTheme != ElementTheme.Default
            ? element.RequestedTheme
            : ToElementTheme(Application.Current.RequestedTheme);
    }

    private static ElementTheme ToElementTheme(ApplicationTheme applicationTheme)
    {
        return applicationTheme == ApplicationTheme.Light ? ElementTheme.Light : ElementTheme.Dark;
    }

    public static bool IsLightTheme(this FrameworkElement element)
    {
        return element.GetTheme() == ElementTheme.Light;
    }

    public static bool IsDarkTheme(this FrameworkElement element)
    {
        return element.GetTheme() == ElementTheme.Dark;
    }
}
