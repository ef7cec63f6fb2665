// Stands in for AsNum.XFControls (not served): DataPicker, RadioGroup and RadioButtonGroup, built
// from Xamarin.Forms labels and written from this code's calls.
using Xamarin.Forms;

namespace AsNum.XFControls
{
    /// <summary>
    /// One label per item showing its DisplayPath, marked "●" when it is SelectedItem and "○"
    /// otherwise; tapping one (while enabled) selects it. Items match SelectedItem by Equals.
    /// </summary>
    public abstract class ChoiceList : ItemsContainer
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ChoiceList), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((ChoiceList)b).OnSelectedItemChanged());

        protected readonly StackLayout Panel = new StackLayout();
        string displayPath;

        protected ChoiceList(bool scroll)
        {
            Content = scroll ? new ScrollView { Content = Panel } : (View)Panel;
        }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string DisplayPath { get => displayPath; set { displayPath = value; Mark(); } }

        protected override void Rebuild()
        {
            Panel.Children.Clear();
            foreach (var item in Items)
            {
                var label = new Label { BindingContext = item };
                OnTap(label, () => { if (IsEnabled) SelectedItem = item; });
                Panel.Children.Add(label);
            }
            Mark();
        }

        protected virtual void OnSelectedItemChanged() => Mark();

        void Mark()
        {
            for (var i = 0; i < Panel.Children.Count && i < Items.Count; i++)
                Panel.Children[i].SetBinding(Label.TextProperty,
                    new Binding(DisplayPath ?? ".", stringFormat: Equals(Items[i], SelectedItem) ? "● {0}" : "○ {0}"));
        }
    }

    /// <summary>
    /// A scrolling list that always has a current item while it has items: when the items change
    /// or SelectedItem is set to something not among them, the first item becomes current, so
    /// pickers fed from its SelectedItem fill; items changing to none clear it.
    /// </summary>
    public class DataPicker : ChoiceList
    {
        public DataPicker() : base(true) { }

        protected override void Rebuild()
        {
            base.Rebuild();
            if (Items.Count == 0)
                SelectedItem = null;
            KeepCurrent();
        }

        protected override void OnSelectedItemChanged()
        {
            base.OnSelectedItemChanged();
            KeepCurrent();
        }

        void KeepCurrent()
        {
            if (Items.Count > 0 && !Items.Contains(SelectedItem))
                SelectedItem = Items[0];
        }
    }

    /// <summary>Single choice; it only writes SelectedItem when an option is tapped.</summary>
    public class RadioGroup : ChoiceList
    {
        public RadioGroup() : base(false) { }

        public StackOrientation Orientation { get => Panel.Orientation; set => Panel.Orientation = value; }
    }

    /// <summary>A RadioGroup laid out across.</summary>
    public class RadioButtonGroup : RadioGroup
    {
        public RadioButtonGroup()
        {
            Orientation = StackOrientation.Horizontal;
        }
    }
}
