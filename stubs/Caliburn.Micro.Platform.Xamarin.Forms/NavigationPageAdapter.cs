// Stand-in for Caliburn.Micro.Xamarin.Forms (NavigationPageAdapter): view-model-first navigation on a
// Xamarin.Forms NavigationPage, with activation on appearing and deactivation on leaving.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Caliburn.Micro.Xamarin.Forms
{
    public class NavigationPageAdapter : INavigationService
    {
        // One gate per NavigationPage, so operations of every adapter over it run one after another
        // and its events are hooked once.
        static readonly ConditionalWeakTable<NavigationPage, SemaphoreSlim> gates = new ConditionalWeakTable<NavigationPage, SemaphoreSlim>();

        readonly NavigationPage navigationPage;
        readonly SemaphoreSlim gate;

        public NavigationPageAdapter(NavigationPage navigationPage)
        {
            this.navigationPage = navigationPage;
            lock (gates)
            {
                if (gates.TryGetValue(navigationPage, out gate))
                    return;
                gates.Add(navigationPage, gate = new SemaphoreSlim(1, 1));
            }
            // The page on top appears, the one it covers or replaces disappears.
            var shown = navigationPage.CurrentPage;
            navigationPage.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(NavigationPage.CurrentPage) || shown == navigationPage.CurrentPage)
                    return;
                shown?.SendDisappearing();
                shown = navigationPage.CurrentPage;
                shown?.SendAppearing();
            };
            // Popped, popped to root or removed: its view model is closed.
            navigationPage.ChildRemoved += (s, e) => ScreenExtensions.TryDeactivateAsync(e.Element.BindingContext, true);
        }

        public Task NavigateToViewModelAsync<TViewModel>(object parameter = null, bool animated = true)
        {
            return Run(() =>
            {
                var viewModel = IoC.GetInstance(typeof(TViewModel), null) ?? Activator.CreateInstance(typeof(TViewModel));
                SetParameters(viewModel, parameter);
                var view = ViewLocator.CreateViewForModel(viewModel) as Page
                    ?? throw new InvalidOperationException("No page found for " + typeof(TViewModel).FullName);
                return Push(view, viewModel, animated);
            });
        }

        public Task NavigateToViewAsync<TView>(object parameter = null, bool animated = true)
        {
            return Run(() =>
            {
                var view = (Page)Activator.CreateInstance(typeof(TView));
                var viewModelType = ViewLocator.LocateTypeForViewType(typeof(TView));
                var viewModel = viewModelType == null ? null : IoC.GetInstance(viewModelType, null) ?? Activator.CreateInstance(viewModelType);
                SetParameters(viewModel, parameter);
                return Push(view, viewModel, animated);
            });
        }

        public Task GoBackAsync(bool animated = true)
        {
            return Run(() => navigationPage.PopAsync(animated));
        }

        public Task GoBackToRootAsync(bool animated = true)
        {
            return Run(() => navigationPage.PopToRootAsync(animated));
        }

        async Task Run(Func<Task> operation)
        {
            await gate.WaitAsync();
            try
            {
                await operation();
            }
            finally
            {
                gate.Release();
            }
        }

        Task Push(Page view, object viewModel, bool animated)
        {
            if (viewModel != null)
            {
                ViewModelBinder.Bind(viewModel, view, null);
                view.Appearing += (s, e) => ScreenExtensions.TryActivateAsync(viewModel);
                view.Disappearing += (s, e) => ScreenExtensions.TryDeactivateAsync(viewModel, false);
            }
            return navigationPage.PushAsync(view, animated);
        }

        /// <summary>
        /// Each key names a property (or field) of the view model, declared on it or a base class,
        /// with any setter; values are converted to its type when needed (e.g. "1" to int).
        /// </summary>
        static void SetParameters(object viewModel, object parameter)
        {
            // A parameter that is not a dictionary is ignored here, whereas Caliburn.Micro sets it
            // on the view model's Parameter property; keys must also match member names exactly,
            // where Caliburn.Micro looks properties up case-insensitively.
            if (viewModel == null || !(parameter is IDictionary<string, object> values))
                return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var pair in values)
            {
                for (var type = viewModel.GetType(); type != null; type = type.BaseType)
                {
                    var property = type.GetProperty(pair.Key, flags);
                    if (property != null && property.CanWrite)
                    {
                        property.SetValue(viewModel, ConvertTo(pair.Value, property.PropertyType));
                        break;
                    }
                    var field = type.GetField(pair.Key, flags);
                    if (field != null)
                    {
                        field.SetValue(viewModel, ConvertTo(pair.Value, field.FieldType));
                        break;
                    }
                }
            }
        }

        static object ConvertTo(object value, Type type)
        {
            return value == null || type.IsInstanceOfType(value)
                ? value
                : Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type);
        }
    }
}
