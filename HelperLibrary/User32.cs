using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace HelperLibrary
{
    public static class User32
    {
        public enum GUIResourcesMode : uint
        {
            GR_GDIOBJECTS = 0
        }

        [DllImport("user32.dll", EntryPoint = "GetGuiResources")]
        private static extern uint NativeGetGuiResources(IntPtr hProcess, uint uiFlags);

        /// <summary>
        /// The process's count of GDI objects (Windows only; elsewhere the call throws, e.g.
        /// DllNotFoundException).
        /// </summary>
        public static uint GetGuiResources(Process process, GUIResourcesMode mode)
        {
            return NativeGetGuiResources(process.Handle, (uint)mode);
        }
    }
}
