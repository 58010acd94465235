using System;

namespace RENVILIN.eProgram.mqtt
{
    /// <summary>
    /// Payload describing a service host's login and whether it is currently up.
    /// </summary>
    public class ServerStateEvent
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public string merchantNo;
        /// <summary>
        /// 商户名称
        /// </summary>
        public string merchantName;
        /// <summary>
        /// 登录时间
        /// </summary>
        public DateTime LoginTime;
        /// <summary>
        /// 登录内容
        /// </summary>
        public string content;
        /// <summary>
        /// 服务器状态
        /// </summary>
        public bool state;
    }
}
