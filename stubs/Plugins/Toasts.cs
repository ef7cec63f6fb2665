// Stand-in for Plugin.Toasts / Toasts.Forms.Plugin.Abstractions: the toast contract the app shows messages through.
using System;
using System.Threading.Tasks;

namespace Plugin.Toasts
{
    public enum ToastNotificationType { Info, Success, Warning, Error }

    public interface IToastNotificator
    {
        Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration);
    }
}

namespace Toasts.Forms.Plugin.Abstractions
{
    /// <summary>Placeholder: the app only imports this namespace.</summary>
    public static class AbstractionsPlaceholder { }
}
