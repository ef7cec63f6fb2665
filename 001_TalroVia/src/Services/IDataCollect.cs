/*
 * A tracking contract for profile sign-in and sign-off, page start and end, and named events with
 * optional string attributes.
 */
using System.Collections.Generic;

namespace TalroVia.Services
{
    public interface IDataCollect
    {
        void OnProfileSignIn(string userID);
        void OnProfileSignOff();
        void OnPageStart(string pageNmae);
        void OnPageEnd(string pageNmae);
        void OnEvent(string eventId);
        void OnEvent(string eventId, IDictionary<string, string> map);
    }
}
