/*
 * Creates every parameterless view in TalroVia.Views and binds it to the view model named after
 * it. Each failure is collected as "Type: message", so one run reports every broken screen at
 * once.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Xamarin.Forms;
using Xunit;

namespace TalroVia.Tests
{
    public class ScreensTests
    {
        /// <summary>
        /// Every view in 001 loads its XAML and binds to its view model from the app's container, with
        /// the Model its callers always hand over (the share popup's model is made with new, as its callers do).
        /// </summary>
        [Fact]
        public void Every_view_loads_and_binds_to_its_view_model()
        {
            using var run = new AppRun();
            var app = typeof(TalroVia.App).Assembly;
            // Only non-abstract Element types with a public parameterless constructor are tried,
            // because Activator.CreateInstance needs one.
            var failed = app.GetTypes()
                .Where(t => t.Namespace == "TalroVia.Views" && typeof(Element).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t =>
                {
                    try
                    {
                        var view = (Element)Activator.CreateInstance(t);
                        // Replace removes "View" wherever it occurs in the name, so GoodsView maps
                        // to GoodsViewModel; a view with no matching type only has its XAML
                        // loaded.
                        var vm = app.GetType("TalroVia.ViewModels." + t.Name.Replace("View", "") + "ViewModel");
                        if (t.Name == "GoodsShareView")
                            view.BindingContext = new TalroVia.ViewModels.GoodsShareViewModel("t", "d", "i");
                        else if (vm != null)
                        {
                            var model = IoC.GetInstance(vm, null);
                            // A writable Model or SendOrder that is still null gets a new instance
                            // of its declared type, so bindings have an object to read.
                            foreach (var p in new[] { "Model", "SendOrder" }.Select(n => vm.GetProperty(n)))
                                if (p?.CanWrite == true && p.GetValue(model) == null && p.PropertyType.GetConstructor(Type.EmptyTypes) != null)
                                    p.SetValue(model, Activator.CreateInstance(p.PropertyType));
                            view.BindingContext = model;
                        }
                        return null;
                    }
                    catch (Exception e)
                    {
                        // GetBaseException reaches the innermost cause instead of the
                        // TargetInvocationException that Activator wraps around constructor
                        // errors.
                        return t.Name + ": " + e.GetBaseException().Message;
                    }
                })
                .Where(f => f != null).ToList();
            Assert.True(failed.Count == 0, string.Join("\n", failed));
        }
    }
}
