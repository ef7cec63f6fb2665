/*
 * Has the same SendMessage shape as IQQShare and returns an EShareStatus.
 */
using System;

namespace TalroVia.ViewModels
{
    public interface IWeChatShare
    {
        EShareStatus SendMessage(string appid, String title, String description, String icon, int type, string url);
    }
}
