using System;

namespace RENVILIN.eProgram.Settings.SmartService
{
    /// <summary>
    /// 服务特性
    /// </summary>
    public class Service : Attribute
    {
        /// <summary>
        /// 服务uuid，内部使用此代码进行注册与自动补全
        /// </summary>
        public int uuid;
        /// <summary>
        /// 服务名
        /// </summary>
        public string name;
        /// <summary>
        /// 服务描述信息
        /// </summary>
        public string Desc;
        /// <summary>
        /// 当数据库目录发生来更新时只允许单台电脑更新
        /// </summary>
        public bool single;
    }
}
