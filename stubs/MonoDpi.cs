// Stand-in for Control.LogicalToDeviceUnits, a .NET Framework 4.7 member that Mono's Windows
// Forms lacks (see the README). The compiler's interceptors put it in place of the two calls in
// DriverDetailsPanel.UpdateContentPadding; it is compiled only when not building on Windows.
// Mono runs at 96 DPI, where logical and device units are equal.
using System.Windows.Forms;

namespace Rapr.Stubs
{
    internal static class MonoDpi
    {
        [System.Runtime.CompilerServices.InterceptsLocation("../src/DriverDetailsPanel.cs", 160, 32)]
        [System.Runtime.CompilerServices.InterceptsLocation("../src/DriverDetailsPanel.cs", 161, 49)]
        public static int LogicalToDeviceUnits(this Control control, int value)
        {
            return value;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    internal sealed class InterceptsLocationAttribute : Attribute
    {
        public InterceptsLocationAttribute(string filePath, int line, int column)
        {
        }
    }
}
