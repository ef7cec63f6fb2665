/*
 * Registers App and every RegistAttribute-marked type of App's assembly in one SimpleContainer,
 * points Caliburn's static IoC at it, then hands off to MainActivity. This must finish before
 * MainActivity runs, since later resolves go through IoC.
 */
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Caliburn.Micro;

namespace TalroVia.Droid
{
    /// <summary>
    /// Launcher: sets up the container that MainActivity resolves App from, then starts it.
    /// </summary>
    [Activity(Label = "拜托啦师傅", Icon = "@drawable/icon", Theme = "@style/MyTheme", MainLauncher = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            var container = new SimpleContainer();
            // Registering the container as itself lets resolved types take the container as a
            // constructor argument.
            container.Instance(container);
            // Built on first resolve, which is after MainActivity's Forms.Init.
            container.Singleton<App>();
            foreach (var type in typeof(App).Assembly.GetTypes())
            {
                var regist = type.GetCustomAttribute<RegistAttribute>();
                if (regist == null)
                    continue;
                if (regist.ForType != null)
                {
                    // Several types under one service, so GetAllInstances finds them all.
                    container.RegisterPerRequest(regist.ForType, null, type);
                    continue;
                }
                // These five modes share one instance; any other mode, such as Transient, builds a
                // fresh instance on each resolve.
                switch (regist.Mode)
                {
                    case InstanceMode.Singleton:
                    case InstanceMode.Single:
                    case InstanceMode.InstancePerContainer:
                    case InstanceMode.PerLifeTime:
                    case InstanceMode.Multiple:
                        container.RegisterSingleton(type, null, type);
                        break;
                    default:
                        container.RegisterPerRequest(type, null, type);
                        break;
                }
            }
            // From here on, static IoC calls such as RootViewModel's IoC.Get reach this container.
            IoC.GetInstance = container.GetInstance;
            IoC.GetAllInstances = t => container.GetAllInstances(t);
            IoC.BuildUp = container.BuildUp;
            PlatformProvider.Current = new Caliburn.Micro.Xamarin.Forms.FormsPlatformProvider();
            StartActivity(new Intent(this, typeof(MainActivity)));
            // Finishing removes the splash from the back stack, so back from MainActivity does not
            // return here.
            Finish();
        }
    }
}
