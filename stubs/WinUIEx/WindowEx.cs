// Stand-in for WinUIEx's WindowEx, which no package registry here serves. MainWindow uses only
// Window's own members, so a plain Window is all it needs.
namespace WinUIEx;

public class WindowEx : Microsoft.UI.Xaml.Window
{
}
