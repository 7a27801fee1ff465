using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace VelraVia
{
    /// <summary>
    /// Attached property that blurs what lies behind a window (Windows 10 accent policy).
    /// </summary>
    public static class WindowBlur
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(WindowBlur), new PropertyMetadata(false, OnIsEnabledChanged));

        public static void SetIsEnabled(DependencyObject element, bool value) => element.SetValue(IsEnabledProperty, value);

        public static bool GetIsEnabled(DependencyObject element) => (bool)element.GetValue(IsEnabledProperty);

        /// <summary>
        /// A change before the handle exists adds one more handler each time. Apply reads the
        /// current value, so every queued handler applies the latest setting.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // On anything other than a Window the value is stored but has no effect.
            if (!(d is Window window)) return;
            // The window handle exists only once the window is shown, so a later change is
            // applied when it is.
            if (new WindowInteropHelper(window).Handle == IntPtr.Zero) window.SourceInitialized += (s, a) => Apply(window);
            else Apply(window);
        }

        private static void Apply(Window window)
        {
            AccentPolicy accent = new AccentPolicy { AccentState = GetIsEnabled(window) ? 3 : 0 };
            // The call takes a pointer plus a size, so the structure is copied into unmanaged
            // memory of exactly that size.
            int size = Marshal.SizeOf(accent);
            IntPtr accentPtr = Marshal.AllocHGlobal(size);
            try
            {
                // false, because the freshly allocated block never held a structure that would
                // need releasing.
                Marshal.StructureToPtr(accent, accentPtr, false);
                WindowCompositionAttributeData data = new WindowCompositionAttributeData { Attribute = 19, Data = accentPtr, SizeOfData = size };
                // The return value is ignored, so a refused call also leaves the window unchanged.
                SetWindowCompositionAttribute(new WindowInteropHelper(window).Handle, ref data);
            }
            catch (Exception) { } // older Windows lacks the call: the window stays unblurred
            finally
            {
                // Freed on every path, including when the call throws.
                Marshal.FreeHGlobal(accentPtr);
            }
        }

        [DllImport("user32.dll")]
        private static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

        /// <summary>
        /// Sequential layout keeps the native field order. The three unused fields stay zero but
        /// still count towards the size passed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct AccentPolicy
        {
            public int AccentState;
            public int AccentFlags;
            public int GradientColor;
            public int AnimationId;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WindowCompositionAttributeData
        {
            public int Attribute;
            public IntPtr Data;
            public int SizeOfData;
        }
    }
}
