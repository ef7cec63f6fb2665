using System;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// 分享状态状态
    /// </summary>
    public enum EShareStatus
    {
        /// <summary>
        /// The app is absent, so nothing was sent.
        /// </summary>
        NotInstalled,   //未安装
        Success,       //成功    
        Fail,          //失败
        Unknown        //未知错误
    }

    /// <summary>
    /// Platform contract for sharing to WeChat, QQ and Weibo, third party login and app install
    /// checks. Type codes for share methods: 1 text, 2 image, 3 music, 4 video, 5 voice. Results
    /// come back as EShareStatus and do not throw.
    /// </summary>
    public interface IShare
    {
        /// <summary>
        /// 微信分享
        /// </summary>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="icon"></param>
        /// <param name="type">分享的类别(1、纯文字，2、图片，3、音乐，4、视频, 5、语言)</param>
        /// <param name="url"></param>
        /// <returns></returns>
        EShareStatus WXShareMedia(String title, String description, String icon, int type, string url);
        /// <summary>
        /// QQ分享
        /// </summary>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="icon"></param>
        /// <param name="type">分享的类别(1、纯文字，2、图片，3、音乐，4、视频, 5、语言)</param>
        /// <param name="url"></param>
        /// <returns></returns>
        EShareStatus QQShareMedia(String title, String description, String icon, int type,string url);

        /// <summary>
        /// 微博分享
        /// </summary>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="icon"></param>
        /// <param name="type"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        EShareStatus WeiBoShareMedia(String title, String description, String icon, int type, string url);

        /// <summary>
        /// 微博，QQ等登录
        /// </summary>
        /// <returns></returns>
        EShareStatus ThirdPlatformLogin(string sType);
        /// <summary>
        /// 判断是否安装应用
        /// </summary>
        /// <returns></returns>
        bool IsInstall(string sType);

    }
}
