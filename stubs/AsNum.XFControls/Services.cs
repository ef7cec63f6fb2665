// Stands in for AsNum.XFControls.Services (not served): the toast service the app gets through
// DependencyService, written from this code's calls.
using System;
using System.Collections.Generic;
using Plugin.Toasts;
using Xamarin.Forms;

[assembly: Dependency(typeof(AsNum.XFControls.Services.Toast))]

namespace AsNum.XFControls.Services
{
    public interface IToast
    {
        void Show(string msg);
    }

    /// <summary>
    /// Keeps each message in Shown and hands it to Plugin.Toasts' notificator when one is
    /// registered; it does not wait for the toast.
    /// </summary>
    public class Toast : IToast
    {
        public static readonly List<string> Shown = new List<string>();

        public void Show(string msg)
        {
            lock (Shown) Shown.Add(msg);
            DependencyService.Get<IToastNotificator>()?.Notify(ToastNotificationType.Info, string.Empty, msg, TimeSpan.FromSeconds(2));
        }

        // The [assembly: Dependency] scan only sees assemblies already loaded when
        // DependencyService first runs; this registers the toast whenever this assembly loads.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register() => DependencyService.Register<IToast, Toast>();
    }
}

namespace System.Runtime.CompilerServices
{
    // netstandard2.0 lacks it; the compiler and runtime recognise it by name.
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
