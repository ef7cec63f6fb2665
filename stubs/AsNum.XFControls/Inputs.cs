// Stands in for AsNum.XFControls (not served): CheckBox, Stepper and RatingBar, built from
// Xamarin.Forms labels and buttons and written from this code's calls.
using System.Windows.Input;
using Xamarin.Forms;

namespace AsNum.XFControls
{
    /// <summary>
    /// "☑"/"☐" (with Text when ShowLabel); a tap toggles Checked and then runs CheckChangedCmd
    /// with the new value.
    /// </summary>
    public class CheckBox : ContentView
    {
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(nameof(Checked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CheckBox)b).Show());

        public static readonly BindableProperty CheckChangedCmdProperty = BindableProperty.Create(nameof(CheckChangedCmd), typeof(ICommand), typeof(CheckBox), null);

        readonly Label label = new Label { VerticalOptions = LayoutOptions.Center };
        bool showLabel;
        string text;

        public CheckBox()
        {
            Content = label;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Toggle();
            GestureRecognizers.Add(tap);
            Show();
        }

        public bool Checked { get => (bool)GetValue(CheckedProperty); set => SetValue(CheckedProperty, value); }
        public ICommand CheckChangedCmd { get => (ICommand)GetValue(CheckChangedCmdProperty); set => SetValue(CheckChangedCmdProperty, value); }
        public bool ShowLabel { get => showLabel; set { showLabel = value; Show(); } }
        public string Text { get => text; set { text = value; Show(); } }

        void Toggle()
        {
            if (!IsEnabled) return;
            var now = !Checked;
            Checked = now;
            var cmd = CheckChangedCmd;
            if (cmd != null && cmd.CanExecute(now)) cmd.Execute(now);
        }

        void Show() => label.Text = (Checked ? "☑" : "☐") + (ShowLabel && !string.IsNullOrEmpty(Text) ? " " + Text : "");
    }

    /// <summary>"-" value "+": the buttons change Value by one within Min..Max.</summary>
    public class Stepper : ContentView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(int), typeof(Stepper), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Stepper)b).label.Text = n.ToString());

        readonly Label label = new Label { Text = "0", VerticalOptions = LayoutOptions.Center };

        public Stepper()
        {
            var minus = new Button { Text = "-" };
            minus.Clicked += (s, e) => Step(-1);
            var plus = new Button { Text = "+" };
            plus.Clicked += (s, e) => Step(1);
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2, Children = { minus, label, plus } };
        }

        public int Value { get => (int)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public int Min { get; set; }
        public int Max { get; set; } = int.MaxValue;

        void Step(int by)
        {
            var next = (long)Value + by;
            if (next >= Min && next <= Max) Value = (int)next;
        }
    }

    /// <summary>Five stars, the first Rate of them "★" in SelectedColor; tapping star n sets Rate to n.</summary>
    public class RatingBar : ContentView
    {
        const int Stars = 5;

        public static readonly BindableProperty RateProperty = BindableProperty.Create(nameof(Rate), typeof(int), typeof(RatingBar), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((RatingBar)b).Show());

        public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(RatingBar), Color.Orange,
            propertyChanged: (b, o, n) => ((RatingBar)b).Show());

        public static readonly BindableProperty UnSelectedColorProperty = BindableProperty.Create(nameof(UnSelectedColor), typeof(Color), typeof(RatingBar), Color.Gray,
            propertyChanged: (b, o, n) => ((RatingBar)b).Show());

        readonly StackLayout stars = new StackLayout { Orientation = StackOrientation.Horizontal };

        public RatingBar()
        {
            for (var n = 1; n <= Stars; n++)
            {
                var star = new Label { FontSize = 30 };
                var rate = n;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => { if (IsEnabled) Rate = rate; };
                star.GestureRecognizers.Add(tap);
                stars.Children.Add(star);
            }
            Content = stars;
            Show();
        }

        public int Rate { get => (int)GetValue(RateProperty); set => SetValue(RateProperty, value); }
        public Color SelectedColor { get => (Color)GetValue(SelectedColorProperty); set => SetValue(SelectedColorProperty, value); }
        public Color UnSelectedColor { get => (Color)GetValue(UnSelectedColorProperty); set => SetValue(UnSelectedColorProperty, value); }

        void Show()
        {
            for (var i = 0; i < Stars; i++)
            {
                var star = (Label)stars.Children[i];
                star.Text = i < Rate ? "★" : "☆";
                star.TextColor = i < Rate ? SelectedColor : UnSelectedColor;
            }
        }
    }
}
