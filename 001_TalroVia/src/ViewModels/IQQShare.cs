/*
 * Sends one share message for a given app id and reports an EShareStatus.
 */
using System;

namespace TalroVia.ViewModels
{
    public interface IQQShare
    {
        EShareStatus SendMessage(string appid, String title, String description, String icon, int type, string url);
    }
}
