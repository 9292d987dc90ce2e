// STAND-IN for the Windows Runtime host (see WindowsRuntime.csproj): the package, the device, the
// UI dispatcher (which runs each callback at once), timers and settings of this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Core;

namespace Windows.System
{
    public enum ProcessorArchitecture { X86 = 0, Arm = 5, X64 = 9, Neutral = 11, Arm64 = 12, X86OnArm64 = 14, Unknown = 65535 }
}

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class PackageId
    {
        public PackageVersion Version { get { return new PackageVersion() { Major = 1 }; } }
        public Windows.System.ProcessorArchitecture Architecture
        {
            get
            {
                switch (RuntimeInformation.ProcessArchitecture)
                {
                    case global::System.Runtime.InteropServices.Architecture.X86: return Windows.System.ProcessorArchitecture.X86;
                    case global::System.Runtime.InteropServices.Architecture.X64: return Windows.System.ProcessorArchitecture.X64;
                    case global::System.Runtime.InteropServices.Architecture.Arm: return Windows.System.ProcessorArchitecture.Arm;
                    case global::System.Runtime.InteropServices.Architecture.Arm64: return Windows.System.ProcessorArchitecture.Arm64;
                    default: return Windows.System.ProcessorArchitecture.Unknown;
                }
            }
        }
    }

    /// <summary>The installed package is the running program's own folder.</summary>
    public sealed class Package
    {
        private static readonly Package s_Current = new Package();
        public static Package Current { get { return s_Current; } }
        public PackageId Id { get { return new PackageId(); } }
        public StorageFolder InstalledLocation { get { return StorageFolder.At(AppContext.BaseDirectory); } }
    }
}

namespace Windows.ApplicationModel.Store
{
    /// <summary>No store here: the app has no store id.</summary>
    public static class CurrentApp
    {
        public static Guid AppId { get { return Guid.Empty; } }
    }
}

namespace Windows.ApplicationModel.Core
{
    public static class CoreApplication
    {
        private static readonly CoreApplicationView s_MainView = new CoreApplicationView();
        public static CoreApplicationView MainView { get { return s_MainView; } }
    }

    public sealed class CoreApplicationView
    {
        private readonly CoreWindow m_Window = new CoreWindow();
        public CoreWindow CoreWindow { get { return m_Window; } }
    }
}

namespace Windows.UI.Core
{
    public enum CoreDispatcherPriority { Idle = -2, Low = -1, Normal = 0, High = 1 }

    public delegate void DispatchedHandler();

    public sealed class CoreWindow
    {
        private readonly CoreDispatcher m_Dispatcher = new CoreDispatcher();
        public CoreDispatcher Dispatcher { get { return m_Dispatcher; } }
    }

    /// <summary>
    /// There is no UI thread here: a callback runs at once, and an exception it throws (the UI
    /// it touches does not run on this machine) faults the returned action.
    /// </summary>
    public sealed class CoreDispatcher
    {
        public bool HasThreadAccess { get { return true; } }

        public IAsyncAction RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
        {
            try
            {
                agileCallback();
                return new TaskAsyncAction(Task.CompletedTask);
            }
            catch (Exception e)
            {
                return new TaskAsyncAction(Task.FromException(e));
            }
        }
    }
}

namespace Windows.System.Threading
{
    public delegate void TimerElapsedHandler(ThreadPoolTimer timer);

    public sealed class ThreadPoolTimer
    {
        private Timer m_Timer;

        public static ThreadPoolTimer CreatePeriodicTimer(TimerElapsedHandler handler, TimeSpan period)
        {
            ThreadPoolTimer timer = new ThreadPoolTimer();
            timer.m_Timer = new Timer(_ => handler(timer), null, period, period);
            return timer;
        }

        public void Cancel()
        {
            m_Timer.Dispose();
        }
    }
}

namespace Windows.System.Profile
{
    public static class AnalyticsInfo
    {
        public static AnalyticsVersionInfo VersionInfo { get { return new AnalyticsVersionInfo(); } }
    }

    public sealed class AnalyticsVersionInfo
    {
        /// <summary>The four parts of the OS version, 16 bits each.</summary>
        public string DeviceFamilyVersion
        {
            get
            {
                Version v = Environment.OSVersion.Version;
                ulong packed = ((ulong)(ushort)Math.Max(v.Major, 0) << 48) | ((ulong)(ushort)Math.Max(v.Minor, 0) << 32) | ((ulong)(ushort)Math.Max(v.Build, 0) << 16) | (ushort)Math.Max(v.Revision, 0);
                return packed.ToString();
            }
        }
    }
}

namespace Windows.System.UserProfile
{
    public static class GlobalizationPreferences
    {
        public static IReadOnlyList<string> Languages
        {
            get { return new[] { string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name) ? "en-US" : CultureInfo.CurrentUICulture.Name }; }
        }
    }
}

namespace Windows.Security.ExchangeActiveSyncProvisioning
{
    public sealed class EasClientDeviceInformation
    {
        public string SystemManufacturer { get { return "Unknown"; } }
        public string SystemProductName { get { return RuntimeInformation.OSDescription; } }
    }
}

namespace Windows.UI
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color() { A = a, R = r, G = g, B = b };
        }

        public static bool operator ==(Color a, Color b) { return a.A == b.A && a.R == b.R && a.G == b.G && a.B == b.B; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public override bool Equals(object o) { return o is Color && (Color)o == this; }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
    }
}

namespace Windows.UI.Composition
{
    // Named by the Windows.UI.Xaml projection's UIElement, so that its classes load here; the
    // composition engine itself is not part of this stand-in.
    public interface IAnimationObject
    {
    }

    public interface IVisualElement
    {
    }

    public sealed class AnimationPropertyInfo
    {
    }
}

namespace Windows.Foundation
{
    internal static class NoActivation
    {
        /// <summary>
        /// No Windows Runtime runs here to activate the UI classes of the real projection
        /// (Windows.UI.Xaml). Their activation goes through WinRT.Runtime's module object, whose
        /// construction and finalizer call COM; a module object that was never constructed makes
        /// each activation fail with an exception instead of crashing the process.
        /// </summary>
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            Type module = Type.GetType("WinRT.WinRTModule, WinRT.Runtime");
            if (module == null)
                return;
            object instance = global::System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(module);
            GC.SuppressFinalize(instance);
            module.GetField("_instance", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Static).SetValue(null, instance);
        }
    }
}
