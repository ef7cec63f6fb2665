namespace TalroVia
{
    /// <summary>
    /// Credentials of a password login.
    /// </summary>
    public class LoginModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DeviceId { get; set; }
    }
}
