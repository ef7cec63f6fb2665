// Stands in for AsNum.XFControls (not served): the keyboard "enter" effect on an Entry, written
// from this code's calls.
using System.Windows.Input;
using Xamarin.Forms;

namespace AsNum.XFControls.Effects
{
    /// <summary>
    /// Type sets the keyboard's return key; when the entry is completed Cmd runs with Param.
    /// </summary>
    public static class KeyboardEnter
    {
        public static readonly BindableProperty TypeProperty =
            BindableProperty.CreateAttached("Type", typeof(ReturnType), typeof(KeyboardEnter), ReturnType.Default,
                propertyChanged: (b, o, n) => { if (b is Entry entry) entry.ReturnType = (ReturnType)n; });

        public static readonly BindableProperty CmdProperty =
            BindableProperty.CreateAttached("Cmd", typeof(ICommand), typeof(KeyboardEnter), null, propertyChanged: OnCmdChanged);

        public static readonly BindableProperty ParamProperty =
            BindableProperty.CreateAttached("Param", typeof(object), typeof(KeyboardEnter), null);

        public static ReturnType GetType(BindableObject view) => (ReturnType)view.GetValue(TypeProperty);
        public static void SetType(BindableObject view, ReturnType value) => view.SetValue(TypeProperty, value);
        public static ICommand GetCmd(BindableObject view) => (ICommand)view.GetValue(CmdProperty);
        public static void SetCmd(BindableObject view, ICommand value) => view.SetValue(CmdProperty, value);
        public static object GetParam(BindableObject view) => view.GetValue(ParamProperty);
        public static void SetParam(BindableObject view, object value) => view.SetValue(ParamProperty, value);

        static void OnCmdChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Entry entry)) return;
            if (oldValue == null && newValue != null) entry.Completed += OnCompleted;
            else if (oldValue != null && newValue == null) entry.Completed -= OnCompleted;
        }

        static void OnCompleted(object sender, System.EventArgs e)
        {
            var entry = (Entry)sender;
            var cmd = GetCmd(entry);
            var param = GetParam(entry);
            if (cmd != null && cmd.CanExecute(param))
                cmd.Execute(param);
        }
    }
}
