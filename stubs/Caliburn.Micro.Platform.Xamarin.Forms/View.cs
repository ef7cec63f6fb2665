// Stand-in for Caliburn.Micro.Xamarin.Forms (View.Model): a host shows the view of the model bound to it.
using Xamarin.Forms;

namespace Caliburn.Micro.Xamarin.Forms
{
    public static class View
    {
        public static readonly BindableProperty ModelProperty =
            BindableProperty.CreateAttached("Model", typeof(object), typeof(View), null, propertyChanged: OnModelChanged);

        public static object GetModel(BindableObject bindable) => bindable.GetValue(ModelProperty);

        public static void SetModel(BindableObject bindable, object value) => bindable.SetValue(ModelProperty, value);

        static void OnModelChanged(BindableObject host, object oldValue, object newValue)
        {
            // A null model leaves the old content shown here, while Caliburn.Micro clears the
            // host's content.
            if (newValue == null || !(ViewLocator.LocateForModel(newValue, host, null) is global::Xamarin.Forms.View view))
                return;
            ViewModelBinder.Bind(newValue, view, null);
            if (host is ContentView contentView)
                contentView.Content = view;
        }
    }
}
