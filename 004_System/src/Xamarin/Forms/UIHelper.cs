using System;
using System.Threading.Tasks;
using Plugin.Toasts;

namespace Xamarin.Forms
{
    public static class UIHelper
    {
        /// <summary>
        /// Hands the message to the registered IToastNotificator and returns at once; without one
        /// nothing is shown.
        /// </summary>
        public static Task ShowToast(string msg, string title, ToastNotificationType type = ToastNotificationType.Info)
        {
            DependencyService.Get<IToastNotificator>()?.Notify(type, title, msg, TimeSpan.FromSeconds(2));
            return Task.CompletedTask;
        }

        public static Task ShowToast(this Page page, string msg, string title, ToastNotificationType type = ToastNotificationType.Info)
        {
            return ShowToast(msg, title, type);
        }
    }
}
