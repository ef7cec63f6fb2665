namespace TalroVia.Service.Entity
{
    /// <summary>
    /// Registration data. ConfirmPwd is sent along with Pwd.
    /// </summary>
    [ProtoBuf.ProtoContract(AsReferenceDefault = true, ImplicitFields = ProtoBuf.ImplicitFields.AllFields, EnumPassthru = true)]
    public class RegistInfo
    {
        /// <summary>
        /// 注册手机号
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// 验证码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Pwd { get; set; }
        /// <summary>
        /// 确认密码
        /// </summary>
        public string ConfirmPwd { get; set; }

        /// <summary>
        /// 设备唯一码
        /// </summary>
        public string DeviceID { get; set; }
    }
}
