using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    /// <summary>
    /// Internal NativeMethods class that provides access to native methods.
    /// Marshaling of APIs to P/Invoke.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// This function ensures that the Microsoft.WindowsAppRuntime.dll
        /// has been loaded into the process.
        /// In an undocked scenario, call this function explicitly to
        /// ensure the Windows App Runtime Dll is loaded before using
        /// WinRT API or WindowsAppSDK Dll.
        /// </summary>
        /// <returns>
        /// Returns an HRESULT status return code. S_OK on success.
        /// </returns>
        [DllImport("Microsoft.WindowsAppRuntime.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }

    internal static class AutoInitialize
    {
        // Runs when the module loads, before App or any WinRT type is touched, so that the
        // self-contained runtime resolves WinUI's types from the app's own folder.
        [ModuleInitializer]
        internal static void AccessWindowsAppSDK()
        {
            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
} // End namespace
