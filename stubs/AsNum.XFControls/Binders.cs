// Stands in for AsNum.XFControls (not served): the attached binders the views use (TapBinder,
// ListViewBinder, EditorBinder), written from this code's calls.
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace AsNum.XFControls.Binders
{
    /// <summary>
    /// Cmd runs with Param when the element is tapped; both are read at tap time, so late
    /// bindings and recycled cells stay right.
    /// </summary>
    public static class TapBinder
    {
        public static readonly BindableProperty CmdProperty =
            BindableProperty.CreateAttached("Cmd", typeof(ICommand), typeof(TapBinder), null, propertyChanged: OnCmdChanged);

        public static readonly BindableProperty ParamProperty =
            BindableProperty.CreateAttached("Param", typeof(object), typeof(TapBinder), null);

        public static ICommand GetCmd(BindableObject view) => (ICommand)view.GetValue(CmdProperty);
        public static void SetCmd(BindableObject view, ICommand value) => view.SetValue(CmdProperty, value);
        public static object GetParam(BindableObject view) => view.GetValue(ParamProperty);
        public static void SetParam(BindableObject view, object value) => view.SetValue(ParamProperty, value);

        static void OnCmdChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is View view) || newValue == null || view.GestureRecognizers.OfType<Element>().Any(g => g.ClassId == nameof(TapBinder)))
                return;
            var tap = new TapGestureRecognizer { ClassId = nameof(TapBinder) };
            tap.Tapped += (s, e) => Run(view);
            view.GestureRecognizers.Add(tap);
            // A tap on an Entry gives it focus instead, so focus runs the command.
            if (view is Entry entry)
                entry.Focused += (s, e) => { Run(entry); entry.Unfocus(); };
        }

        static void Run(BindableObject view)
        {
            var cmd = GetCmd(view);
            var param = GetParam(view);
            if (cmd != null && cmd.CanExecute(param))
                cmd.Execute(param);
        }
    }

    /// <summary>
    /// LoadMoreCmd runs when the last row appears; ItemTapCmd runs with the tapped row's item,
    /// and the selection is cleared so the same row can be tapped again.
    /// </summary>
    public static class ListViewBinder
    {
        public static readonly BindableProperty LoadMoreCmdProperty =
            BindableProperty.CreateAttached("LoadMoreCmd", typeof(ICommand), typeof(ListViewBinder), null, propertyChanged: OnLoadMoreCmdChanged);

        public static readonly BindableProperty ItemTapCmdProperty =
            BindableProperty.CreateAttached("ItemTapCmd", typeof(ICommand), typeof(ListViewBinder), null, propertyChanged: OnItemTapCmdChanged);

        public static ICommand GetLoadMoreCmd(BindableObject view) => (ICommand)view.GetValue(LoadMoreCmdProperty);
        public static void SetLoadMoreCmd(BindableObject view, ICommand value) => view.SetValue(LoadMoreCmdProperty, value);
        public static ICommand GetItemTapCmd(BindableObject view) => (ICommand)view.GetValue(ItemTapCmdProperty);
        public static void SetItemTapCmd(BindableObject view, ICommand value) => view.SetValue(ItemTapCmdProperty, value);

        static void OnLoadMoreCmdChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is ListView list)) return;
            if (oldValue == null && newValue != null) list.ItemAppearing += OnItemAppearing;
            else if (oldValue != null && newValue == null) list.ItemAppearing -= OnItemAppearing;
        }

        static void OnItemTapCmdChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is ListView list)) return;
            if (oldValue == null && newValue != null) list.ItemTapped += OnItemTapped;
            else if (oldValue != null && newValue == null) list.ItemTapped -= OnItemTapped;
        }

        static void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var list = (ListView)sender;
            var cmd = GetLoadMoreCmd(list);
            var last = list.ItemsSource?.Cast<object>().LastOrDefault();
            if (cmd != null && last != null && Equals(e.Item, last) && cmd.CanExecute(null))
                cmd.Execute(null);
        }

        static void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var list = (ListView)sender;
            var cmd = GetItemTapCmd(list);
            if (cmd != null && cmd.CanExecute(e.Item))
                cmd.Execute(e.Item);
            list.SelectedItem = null;
        }
    }

    /// <summary>Placeholder text and colour for an Editor, handed to Xamarin.Forms' own.</summary>
    public static class EditorBinder
    {
        public static readonly BindableProperty PlaceHolderProperty =
            BindableProperty.CreateAttached("PlaceHolder", typeof(string), typeof(EditorBinder), null,
                propertyChanged: (b, o, n) => { if (b is Editor editor) editor.Placeholder = (string)n; });

        public static readonly BindableProperty PlaceHolderColorProperty =
            BindableProperty.CreateAttached("PlaceHolderColor", typeof(Color), typeof(EditorBinder), Color.Default,
                propertyChanged: (b, o, n) => { if (b is Editor editor) editor.PlaceholderColor = (Color)n; });

        public static string GetPlaceHolder(BindableObject view) => (string)view.GetValue(PlaceHolderProperty);
        public static void SetPlaceHolder(BindableObject view, string value) => view.SetValue(PlaceHolderProperty, value);
        public static Color GetPlaceHolderColor(BindableObject view) => (Color)view.GetValue(PlaceHolderColorProperty);
        public static void SetPlaceHolderColor(BindableObject view, Color value) => view.SetValue(PlaceHolderColorProperty, value);
    }
}
