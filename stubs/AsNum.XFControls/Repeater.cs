// Stands in for AsNum.XFControls (not served): Repeater and UniformGrid, item controls without
// scrolling, built from Xamarin.Forms layouts and written from this code's calls.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace AsNum.XFControls
{
    public enum RepeaterOrientation { Vertical, Horizontal, Wrap }

    /// <summary>
    /// One ItemTemplate view per item in a stack, or flowing and wrapping; tapping one sets
    /// SelectedItem and runs ItemTapedCmd with the item.
    /// </summary>
    public class Repeater : ItemsContainer
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Repeater), null, BindingMode.TwoWay);

        public static readonly BindableProperty ItemTapedCmdProperty = BindableProperty.Create(nameof(ItemTapedCmd), typeof(ICommand), typeof(Repeater), null);

        DataTemplate itemTemplate;
        RepeaterOrientation orientation;

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ICommand ItemTapedCmd { get => (ICommand)GetValue(ItemTapedCmdProperty); set => SetValue(ItemTapedCmdProperty, value); }
        public DataTemplate ItemTemplate { get => itemTemplate; set { itemTemplate = value; Rebuild(); } }
        public RepeaterOrientation Orientation { get => orientation; set { orientation = value; Rebuild(); } }

        protected override void Rebuild()
        {
            Layout<View> panel = Orientation == RepeaterOrientation.Wrap
                ? new FlexLayout { Wrap = FlexWrap.Wrap, Direction = FlexDirection.Row }
                : (Layout<View>)new StackLayout { Orientation = Orientation == RepeaterOrientation.Horizontal ? StackOrientation.Horizontal : StackOrientation.Vertical };
            foreach (var item in Items)
            {
                var view = CreateView(ItemTemplate, item);
                if (view == null) continue;
                OnTap(view, () =>
                {
                    SelectedItem = item;
                    var cmd = ItemTapedCmd;
                    if (cmd != null && cmd.CanExecute(item)) cmd.Execute(item);
                });
                panel.Children.Add(view);
            }
            Content = panel;
        }
    }

    public enum UniformGridFixBy { WidthHeight, Column }

    /// <summary>
    /// Items in Count columns, row after row: equal columns (WidthHeight) or columns of
    /// ColumnWidth (Column). Tapping one runs ItemTapedCmd with the item.
    /// </summary>
    public class UniformGrid : ItemsContainer
    {
        public static readonly BindableProperty ItemTapedCmdProperty = BindableProperty.Create(nameof(ItemTapedCmd), typeof(ICommand), typeof(UniformGrid), null);

        DataTemplate itemTemplate;
        DataTemplateSelector itemTemplateSelector;
        int count = 1;
        UniformGridFixBy fixBy;
        GridLength columnWidth = GridLength.Star;

        public ICommand ItemTapedCmd { get => (ICommand)GetValue(ItemTapedCmdProperty); set => SetValue(ItemTapedCmdProperty, value); }
        public DataTemplate ItemTemplate { get => itemTemplate; set { itemTemplate = value; Rebuild(); } }
        public DataTemplateSelector ItemTemplateSelector { get => itemTemplateSelector; set { itemTemplateSelector = value; Rebuild(); } }
        public int Count { get => count; set { count = value; Rebuild(); } }
        public UniformGridFixBy FixBy { get => fixBy; set { fixBy = value; Rebuild(); } }
        public GridLength ColumnWidth { get => columnWidth; set { columnWidth = value; Rebuild(); } }

        protected override void Rebuild()
        {
            var columns = Math.Max(1, Count);
            var grid = new Grid();
            for (var c = 0; c < columns; c++)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = FixBy == UniformGridFixBy.Column ? ColumnWidth : GridLength.Star });
            for (var r = 0; r < (Items.Count + columns - 1) / columns; r++)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            for (var i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
                var view = CreateView((DataTemplate)ItemTemplateSelector ?? ItemTemplate, item);
                if (view == null) continue;
                OnTap(view, () =>
                {
                    var cmd = ItemTapedCmd;
                    if (cmd != null && cmd.CanExecute(item)) cmd.Execute(item);
                });
                grid.Children.Add(view, i % columns, i / columns);
            }
            Content = grid;
        }
    }
}
