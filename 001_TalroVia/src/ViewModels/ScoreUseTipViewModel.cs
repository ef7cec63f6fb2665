/*
 * Popup view model with no state or behavior of its own, registered as a single shared instance.
 */
using Caliburn.Micro.Xamarin.Forms;
using System;
using System.Linq;
using AppClient;
using System.Net.Http;
using Newtonsoft.Json;
using Caliburn.Micro;
using System.Net.Http.Headers;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Single)]
    public class ScoreUseTipViewModel : PopupPageBaseVM
    {
        public ScoreUseTipViewModel()
        {
        }
    }
}
