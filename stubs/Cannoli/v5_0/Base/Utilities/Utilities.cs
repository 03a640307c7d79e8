// Stand-in for Cannoli's view-model utilities (the Cannoli UI framework, which no registry
// serves). No WPF type.
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Cannoli.v5_0.Base.Utilities
{
    /// <summary>
    /// Marks a property whose value follows another one: a change of that property announces this
    /// one too.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DependsUponAttribute : Attribute
    {
        public DependsUponAttribute(string i_PropertyName)
        {
            PropertyName = i_PropertyName;
        }

        public string PropertyName { get; }
    }

    public static class Designer
    {
        /// <summary>
        /// True inside a XAML designer: design-time licensing, or a designer host process.
        /// </summary>
        public static bool IsInDesignModeStatic { get; } = LicenseManager.UsageMode == LicenseUsageMode.Designtime ||
            Process.GetCurrentProcess().ProcessName is var name && (name == "XDesProc" || name == "WpfSurface");
    }
}
