// Stands in for AsNum.XFControls (not served): the items-source plumbing shared by its item
// controls, written from this code's calls.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace AsNum.XFControls
{
    /// <summary>
    /// Copies ItemsSource into Items (again on every collection change) and lets the control
    /// rebuild its views from them.
    /// </summary>
    public abstract class ItemsContainer : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsContainer), null,
            propertyChanged: (b, o, n) => ((ItemsContainer)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        protected List<object> Items { get; private set; } = new List<object>();

        void OnItemsSourceChanged(INotifyCollectionChanged oldSource, INotifyCollectionChanged newSource)
        {
            if (oldSource != null) oldSource.CollectionChanged -= OnCollectionChanged;
            if (newSource != null) newSource.CollectionChanged += OnCollectionChanged;
            Reload();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Reload();

        protected void Reload()
        {
            Items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            Rebuild();
        }

        protected abstract void Rebuild();

        /// <summary>
        /// The template's view for one item (a selector picks the template), or null; bound to the
        /// item unless the caller binds it.
        /// </summary>
        protected View CreateView(DataTemplate template, object item, bool bind = true)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);
            var content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            if (view != null && bind)
                view.BindingContext = item;
            return view;
        }

        protected static void OnTap(View view, System.Action action)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => action();
            view.GestureRecognizers.Add(tap);
        }
    }
}
