/*
 * Defines shared UI constants and three setting entries that share one category: logout, login and
 * FAQ. Each entry is registered with Regist as an ISettingItem with multiple instances. Each one
 * supplies a category, a title and an Execute action that receives the container and the
 * navigation service.
 */
using AsNum.XFControls;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using TalroVia.Service.Entity;

namespace TalroVia.ViewModels
{
    static class Const
    {
        /// <summary>
        /// iOS gets 40; Android and every other platform get 60.
        /// </summary>
        public static double ButtonDefaultHeight
        {
            get
            {
                if (Device.OS == TargetPlatform.iOS)
                {
                    return 40;
                }
                if (Device.OS == TargetPlatform.Android)
                {
                    return 60;
                }
                return 60;
            }
        }

        /// <summary>
        /// All three settings below return this category, so they are grouped together.
        /// </summary>
        public static readonly string SettingCatlog = "拜托啦师傅";
    }


    [Regist(InstanceMode.Multiple, ForType = typeof(ISettingItem))]
    public class ExitSetting : BaseSetItem
    {

        public override string CustomCatlog
        {
            get
            {
                return Const.SettingCatlog;
            }
        }
        public override string Title
        {
            get
            {
                return "退出";
            }
        }

        /// <summary>
        /// The user is asked to confirm first. Only on confirm is the stored access_token removed
        /// and LoginView made the new root, so cancelling leaves the session as it was.
        /// </summary>
        public override async Task Execute(SimpleContainer container, INavigationService ns)
        {
            var result = await Application.Current.MainPage.DisplayAlert("提示", "您确定要退出吗？", "确定", "取消");
            if (result)
            {
                App.CurApp.Remove("access_token");
                await App.CurApp.ShowRootView<LoginView>();
            }
        }
    }




    [Regist(InstanceMode.Multiple, ForType = typeof(ISettingItem))]
    public class LoginSetting : BaseSetItem
    {
        public override string CustomCatlog
        {
            get
            {
                return Const.SettingCatlog;
            }
        }


        public override string Title
        {
            get
            {
                return "登录";
            }
        }

        public override async Task Execute(SimpleContainer container, INavigationService ns)
        {
            // LoginViewModel receives no parameters.
            await ns.NavigateToViewModelAsync<LoginViewModel>(null, true);
        }


    }

    [Regist(InstanceMode.Multiple, ForType = typeof(ISettingItem))]
    public class Kd_FAQSetting : BaseSetItem
    {


        public override string CustomCatlog
        {
            get
            {
                return Const.SettingCatlog;
            }
        }

        public override string Title
        {
            get
            {
                return "常见问题";
            }
        }

        public override async Task Execute(SimpleContainer container, INavigationService ns)
        {

            // The FAQ page opens through the generic H5_CmsViewModel. It is passed a BaseDto under
            // the key "Model", whose Id holds the page address and whose Name holds the title.
            IDictionary<string, object> paraDic = new Dictionary<string, object>();
            var m = new BaseDto() { Name = "常见问题", Id = "http://www.faqsite.example/App/Faq" };
            paraDic.Add("Model", m);

            await ns.NavigateToViewModelAsync<H5_CmsViewModel>(paraDic, true);
        }
    }

}
