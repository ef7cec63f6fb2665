// Stand-in for Caliburn.Micro.Xamarin.Forms (ViewLocator, ViewModelBinder): pairs
// X.ViewModels.FooViewModel with X.Views.FooView and binds them.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Caliburn.Micro.Xamarin.Forms
{
    public static class ViewLocator
    {
        /// <summary>
        /// The view attached to the model (the one on screen), or a new one when it has none or, for
        /// a host (displayLocation), when the attached one already sits in another parent.
        /// </summary>
        public static Element LocateForModel(object model, BindableObject displayLocation, object context)
        {
            var view = (model as IViewAware)?.GetView(context) as Element;
            if (view == null || displayLocation != null && view.Parent != null && view.Parent != displayLocation)
                view = CreateViewForModel(model);
            return view;
        }

        /// <summary>A new view of the type paired with the model's type, or null.</summary>
        public static Element CreateViewForModel(object model)
        {
            var viewType = FindType(model.GetType(), Regex.Replace(model.GetType().FullName, @"\.ViewModels\.(\w+)ViewModel$", ".Views.$1View"));
            return viewType == null ? null : (Element)Activator.CreateInstance(viewType);
        }

        public static Type LocateTypeForViewType(Type viewType)
        {
            return FindType(viewType, Regex.Replace(viewType.FullName, @"\.Views\.(\w+)View$", ".ViewModels.$1ViewModel"));
        }

        static Type FindType(Type near, string name)
        {
            return near.Assembly.GetType(name)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
        }
    }

    public static class ViewModelBinder
    {
        public static void Bind(object viewModel, BindableObject view, object context)
        {
            view.BindingContext = viewModel;
            (viewModel as IViewAware)?.AttachView(view, context);
        }
    }
}
