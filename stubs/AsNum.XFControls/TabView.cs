// Stands in for AsNum.XFControls (not served): the two tab controls, built from Xamarin.Forms
// views and written from this code's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace AsNum.XFControls
{
    public enum TabViewPosition { Top, Buttom, Left }

    public enum TabViewTransition { Default }

    /// <summary>
    /// A strip of headers (TabTemplate, or the item's Title) and the ItemTemplate content of the
    /// selected item; tapping a header selects its item. ISelectable items get IsSelected and
    /// run their SelectedCommand/UnSelectedCommand, the first selection included. An index asked
    /// for before the items exist waits for them; without one the first item already marked
    /// IsSelected is chosen, else the first item.
    /// </summary>
    public abstract class TabViewBase : ItemsContainer
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(TabViewBase), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TabViewBase)b).OnSelectedItemChanged(n));

        protected readonly ContentView Bar = new ContentView();
        readonly StackLayout strip = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal };
        readonly ScrollView stripScroll = new ScrollView();
        readonly ContentView page = new ContentView();
        readonly Grid root = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
        // Each item's content is kept, so switching back keeps its state.
        readonly Dictionary<object, View> pages = new Dictionary<object, View>();
        DataTemplate tabTemplate, itemTemplate;
        object applied;
        int pending = -1;

        protected TabViewBase()
        {
            Content = root;
            Arrange(TabViewPosition.Top);
        }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public DataTemplate TabTemplate { get => tabTemplate; set { tabTemplate = value; RebuildHeaders(); } }

        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set
            {
                itemTemplate = value;
                pages.Clear();
                if (applied != null) page.Content = PageFor(applied);
            }
        }

        protected virtual int StartIndex => 0;

        protected virtual View WrapHeader(View header) => header;

        protected virtual void OnSelected(int index) { }

        protected void Arrange(TabViewPosition position)
        {
            root.Children.Clear();
            root.RowDefinitions.Clear();
            root.ColumnDefinitions.Clear();
            Bar.Content = null;
            stripScroll.Content = null;
            if (position == TabViewPosition.Left)
            {
                strip.Orientation = StackOrientation.Vertical;
                stripScroll.Content = strip;
                Bar.Content = stripScroll;
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                root.ColumnDefinitions.Add(new ColumnDefinition());
                root.Children.Add(Bar, 0, 0);
                root.Children.Add(page, 1, 0);
                return;
            }
            var bottom = position == TabViewPosition.Buttom;
            strip.Orientation = StackOrientation.Horizontal;
            Bar.Content = strip;
            root.RowDefinitions.Add(new RowDefinition { Height = bottom ? GridLength.Star : GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = bottom ? GridLength.Auto : GridLength.Star });
            root.Children.Add(Bar, 0, bottom ? 1 : 0);
            root.Children.Add(page, 0, bottom ? 0 : 1);
        }

        protected void RebuildHeaders()
        {
            strip.Children.Clear();
            foreach (var item in Items)
            {
                var header = CreateView(TabTemplate, item, false);
                if (header == null)
                {
                    var title = new Label();
                    title.SetBinding(Label.TextProperty, "Title");
                    header = title;
                }
                header = WrapHeader(header);
                header.BindingContext = item;
                OnTap(header, () => SelectedItem = item);
                strip.Children.Add(header);
            }
        }

        protected override void Rebuild()
        {
            RebuildHeaders();
            foreach (var gone in pages.Keys.Where(k => !Items.Contains(k)).ToList())
                pages.Remove(gone);
            if (Items.Count == 0)
            {
                page.Content = null;
                return;
            }
            var index = pending >= 0 ? pending : Items.IndexOf(SelectedItem);
            if (index < 0) index = Items.FindIndex(i => i is ISelectable s && s.IsSelected);
            if (index < 0) index = StartIndex;
            pending = -1;
            Apply(Items[Clamp(index)]);
        }

        /// <summary>Selects the item at index, or keeps the index until the items arrive.</summary>
        protected void GoTo(int index)
        {
            if (Items.Count == 0)
                pending = index;
            else
                Apply(Items[Clamp(index)]);
        }

        int Clamp(int index) => Math.Max(0, Math.Min(index, Items.Count - 1));

        void OnSelectedItemChanged(object item)
        {
            if (Equals(item, applied) || Items.Count == 0) return;
            if (item != null && Items.Contains(item))
                Apply(item);
            else if (applied != null)
                SelectedItem = applied; // not one of the items: keep the shown one
        }

        void Apply(object item)
        {
            var old = applied;
            applied = item;
            page.Content = PageFor(item);
            if (!Equals(SelectedItem, item)) SelectedItem = item;
            OnSelected(Items.IndexOf(item));
            if (Equals(old, item)) return;
            if (old is ISelectable was)
            {
                was.IsSelected = false;
                was.UnSelectedCommand?.Execute(null);
            }
            if (item is ISelectable now)
            {
                now.IsSelected = true;
                now.SelectedCommand?.Execute(null);
            }
            RefreshHeader(old);
            RefreshHeader(item);
        }

        View PageFor(object item)
        {
            if (!pages.TryGetValue(item, out var view))
                pages[item] = view = CreateView(ItemTemplate, item);
            return view;
        }

        // Items need not notify IsSelected, so the header is bound again to refresh its triggers.
        void RefreshHeader(object item)
        {
            var i = item == null ? -1 : Items.IndexOf(item);
            if (i < 0 || i >= strip.Children.Count) return;
            var header = strip.Children[i];
            header.BindingContext = null;
            header.BindingContext = item;
        }
    }

    /// <summary>Tabs on top, at the bottom or on the left; SelectedIndex picks a tab.</summary>
    public class TabView : TabViewBase
    {
        TabViewPosition tabPosition;
        ControlTemplate tabControlTemplate;
        int selectedIndex;

        public TabViewPosition TabPosition { get => tabPosition; set { tabPosition = value; Arrange(value); } }

        public double TabHeightRequest { get => Bar.HeightRequest; set => Bar.HeightRequest = value; }

        public Color TabBarBackgroundColor { get => Bar.BackgroundColor; set => Bar.BackgroundColor = value; }

        public TabViewTransition TransitionType { get; set; }

        /// <summary>Wraps the whole strip; its ContentPresenter shows the headers.</summary>
        public ControlTemplate TabBarControlTemplate { get => Bar.ControlTemplate; set => Bar.ControlTemplate = value; }

        /// <summary>Wraps each header; its ContentPresenter shows the header.</summary>
        public ControlTemplate TabControlTemplate { get => tabControlTemplate; set { tabControlTemplate = value; RebuildHeaders(); } }

        public int SelectedIndex { get => selectedIndex; set { selectedIndex = value; GoTo(value); } }

        protected override int StartIndex => selectedIndex;

        protected override void OnSelected(int index) => selectedIndex = index;

        protected override View WrapHeader(View header) =>
            TabControlTemplate == null ? header : new ContentView { ControlTemplate = TabControlTemplate, Content = header };
    }

    /// <summary>Tabs on top; GoIndex picks a tab.</summary>
    public class TabbedView : TabViewBase
    {
        /// <summary>Wraps the whole strip; its ContentPresenter shows the headers.</summary>
        public ControlTemplate TabContainerTemplate { get => Bar.ControlTemplate; set => Bar.ControlTemplate = value; }

        public void GoIndex(int index) => GoTo(index);
    }
}
