// Stand-in for Caliburn.Micro.Xamarin.Forms (Message.Attach): "[Event E] = [Action m($dataContext)]"
// calls method m on the nearest BindingContext up the parent chain that has it.
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Caliburn.Micro.Xamarin.Forms
{
    public static class Message
    {
        public static readonly BindableProperty AttachProperty =
            BindableProperty.CreateAttached("Attach", typeof(string), typeof(Message), null, propertyChanged: OnAttachChanged);

        public static string GetAttach(BindableObject bindable) => (string)bindable.GetValue(AttachProperty);

        public static void SetAttach(BindableObject bindable, string value) => bindable.SetValue(AttachProperty, value);

        static void OnAttachChanged(BindableObject host, object oldValue, object newValue)
        {
            // Only the first long-form "[Event E] = [Action m(args)]" message counts here, and
            // anything else is ignored; Caliburn.Micro also accepts the short "m" form and several
            // messages separated by ';'.
            var match = Regex.Match((string)newValue ?? "", @"\[Event\s+(\w+)\]\s*=\s*\[Action\s+(\w+)\((.*?)\)\]");
            var evt = match.Success ? host.GetType().GetEvent(match.Groups[1].Value) : null;
            if (evt == null)
                return;
            var trigger = new Trigger { Host = host, Method = match.Groups[2].Value, Args = match.Groups[3].Value };
            evt.AddEventHandler(host, Delegate.CreateDelegate(evt.EventHandlerType, trigger, typeof(Trigger).GetMethod(nameof(Trigger.Fire))));
        }

        class Trigger
        {
            public BindableObject Host;
            public string Method;
            public string Args;

            public void Fire(object sender, EventArgs e)
            {
                // Literal arguments are passed on as strings here, while Caliburn.Micro converts
                // them to the method's parameter types.
                var args = Args.Split(',').Select(a => a.Trim()).Where(a => a != "")
                    .Select(a => a == "$dataContext" ? Host.BindingContext : a == "$eventArgs" ? e : (object)a).ToArray();
                for (var element = Host as Element; element != null; element = element.Parent)
                {
                    var target = element.BindingContext;
                    var method = target?.GetType().GetMethod(Method, BindingFlags.Instance | BindingFlags.Public);
                    if (method != null && method.GetParameters().Length == args.Length)
                    {
                        method.Invoke(target, args);
                        return;
                    }
                }
            }
        }
    }
}
