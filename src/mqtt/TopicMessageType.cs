namespace RENVILIN.eProgram.mqtt
{
    /// <summary>
    /// Topic suffixes for the message bus; each value is appended to the service-center topic
    /// prefix when a request is published.
    /// </summary>
    public class TopicMessageType
    {
        /// <summary>
        /// 服务器注册
        /// </summary>
        public const string SERVICELOGIN = "SERVICELOGIN";
        /// <summary>
        /// 服务器状态
        /// </summary>
        public const string SERVICESTATE = "SERVICESTATE";
        /// <summary>
        /// 获取服务器状态
        /// </summary>
        public const string GETSERVICESTATE = "GETSERVICESTATE";
        /// <summary>
        /// 设备获取收银员权限
        /// </summary>
        public const string GETACCOUNTPERMISSION = "GETACCOUNTPERMISSION";
        /// <summary>
        /// 获取收银员
        /// </summary>
        public const string GETACCOUNTID = "GETACCOUNTID";
        /// <summary>
        /// 验证用户权限
        /// </summary>
        public const string VERIFYACCOUNTPERMISSION = "VERIFYACCOUNTPERMISSION";
        /// <summary>
        /// 批量验证用户权限
        /// </summary>
        public const string BATCHVERIFYACCOUNT = "BATCHVERIFYACCOUNT";
        /// <summary>
        /// 查询mch_no
        /// </summary>
        public const string GETMERCHANTIDFROMCLIENTID = "GETMERCHANTIDFROMCLIENTID";
        /// <summary>
        /// 从access_token获取商户号
        /// </summary>
        public const string GETMERCHANTIDFROMACCESSTOKEN = "GETMERCHANTIDFROMACCESSTOKEN";
    }
}
