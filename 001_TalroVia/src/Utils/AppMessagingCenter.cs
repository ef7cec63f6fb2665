using TalroVia.Service.Entity;
using Xamarin.Forms;

namespace TalroVia
{
    /// <summary>
    /// App-wide messages. Subscribe with
    /// MessagingCenter.Subscribe&lt;object, BaseDto&gt;(this, AppMessagingCenter.SearchAddressMessage, ...).
    /// </summary>
    public class AppMessagingCenter
    {
        public const string SearchAddressMessage = "SearchAddress";

        public static AppMessagingCenter SharedInstance { get; } = new AppMessagingCenter();

        /// <summary>
        /// An address was picked from the address book.
        /// </summary>
        public void SendSearchAddressMessage(object sender, BaseDto addr)
        {
            MessagingCenter.Send<object, BaseDto>(sender, SearchAddressMessage, addr);
        }
    }
}
