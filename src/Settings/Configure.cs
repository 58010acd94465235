/*
 * Keeps the program's settings in a process-wide string cache that is filled from the sys_option
 * table when the class is first touched, and exposes each named setting as a static property that
 * reads or writes that cache. SaveSettings changes only memory, and Save later writes every cached
 * pair back in one transaction, while the access_token setter writes its row at once. The class
 * also resolves the back-end base URL, performs merchant login through HttpHelper and stores
 * template-to-printer bindings in their own table. Two marker files in the application folder
 * switch test mode and register-server mode.
 */
using RENVILIN.Data;
using RENVILIN.Data.Source;
using RENVILIN.eProgram.Settings.DataBases;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace RENVILIN.eProgram.Settings
{
    /// <summary>
    /// 配置管理
    /// </summary>
    public static class Configure 
    {
        /// <summary>
        /// The key is the system_id column and the value is the system_value column; GetSettings
        /// returns null for an absent key, so callers must handle null.
        /// </summary>
        static ConcurrentDictionary<string, string> settings;
        private const string devUrl = "https://test-api.payservice.example";
        private const string formalUrl = "https://api.payservice.example";
        static LogHelper log;
     
        /// <summary>
        /// Shared connection used by Save and BindingPrinterWithTemplate; Refresh,
        /// ListBindingTemplate and the access_token setter open and dispose their own connections
        /// instead.
        /// </summary>
        static Data.Source.Sqlite conn;
        /// <summary>
        /// 客户端登录时间
        /// </summary>
        internal static DateTime _LoginTime = DateTime.MinValue;
        /// <summary>
        /// 当前是否注册为服务器
        /// </summary>
        public static readonly bool isRegisterServer = false;
        /// <summary>
        /// 测试模式
        /// </summary>
        public static bool isDev {
            get {
                // Checked on every read, so creating or deleting Debug.txt beside the executable
                // switches mode without a restart, although HttpHelper fixes its base address on
                // first use.
                return File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Debug.txt");
            }
        }
        /// <summary>
        /// api地址
        /// </summary>
        public static string Url
        {
            get {
                // The api_url setting points the library at another back end, such as a stand-in.
                var apiUrl = GetSettings("api_url");
                if (!string.IsNullOrEmpty(apiUrl)) return apiUrl;
                // The order of precedence is a non-empty api_url setting, then the test URL when
                // Debug.txt exists, otherwise the formal URL.
                if (isDev) return devUrl;
                return formalUrl;
            }
        }
        static Configure()
        {
            settings = new ConcurrentDictionary<string, string>();
            log = new LogHelper("ConfigureLog.txt");
            conn = new Data.Source.Sqlite();
            // Refresh runs here so every property sees stored values from its first read; it
            // writes into settings, which is why the dictionary is created before this call.
            Refresh();
            // Replaces the first connection with the DatabaseManager connection that Save and
            // BindingPrinterWithTemplate use from here on.
            conn = DatabaseManager.SqliteHelper();
            // Evaluated once; because the field is readonly and set only here, adding or removing
            // register.txt takes effect only after the process restarts.
            isRegisterServer = File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "register.txt"));
        }
        /// <summary>
        /// 保存所有配置到数据库
        /// </summary>
        public static void Save()
        {
            try
            {
                // Every cached pair goes into one transaction, and SQLite's REPLACE removes a row
                // that clashes on a unique key before inserting, so saving the same keys again
                // does not fail on duplicates.
                conn.BeginTransaction();
                conn.CommandText = "replace INTO sys_option(system_id, system_name, system_value, remark, flag) values(@system_id, @system_name, @system_value, @remark, @flag)";

                foreach (var item in settings)
                {
                    conn.addParameter("@system_id", item.Key);
                    // system_name gets the key itself and remark gets an empty string, so the name
                    // and remark written by the access_token setter are overwritten on the next
                    // Save.
                    conn.addParameter("@system_name", item.Key?? "");
                    conn.addParameter("@system_value", item.Value?? "");
                    conn.addParameter("@remark", "");
                    conn.addParameter("@flag", "1");
                    conn.ExecuteNonQuery(true);
                }

                conn.CommitTransaction();
            }
            catch (Exception ex)
            {
                // A failure is logged with only its message and is not rethrown, so callers cannot
                // tell whether the save happened.
                log.Write(ex.Message);
            }
        }
        /// <summary>
        /// 刷新所有配置
        /// </summary>
        public static void Refresh()
        {
            using (var conn = DatabaseManager.SqliteHelper())
            {
                conn.CommandText = "select * from sys_option";

                using (var reader = conn.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var key = reader.GetReaderString("system_id");
                        var value = reader.GetReaderString("system_value");
                        // TryAdd keeps a value already in the cache, so calling Refresh again only
                        // adds keys that are new in the table; changed rows for keys already known
                        // are not reloaded.
                        settings.TryAdd(key, value);
                    }
                }
            }
        }
        /// <summary>
        /// 商户号
        /// </summary>
        public static string mch_no 
        {
            get { return GetSettings("mch_no"); }
            set { SaveSettings("mch_no", value, ""); }
        }
        /// <summary>
        /// 密钥
        /// </summary>
        public static string mch_pass_word
        {
            get { return GetSettings("mch_pass_word"); }
            set { SaveSettings("mch_pass_word", value, ""); }
        }
        /// <summary>
        /// 终端号
        /// </summary>
        public static string machine_no
        {
            get { return GetSettings("machine_no"); }
            set { SaveSettings("machine_no", value, ""); }
        }
        /// <summary>
        /// 客户端登录时间
        /// </summary>
        public static DateTime LoginTime
        {
            get { return _LoginTime; }
        }
        /// <summary>
        /// 商户名称
        /// </summary>
        public static string mch_name
        {
            get { return GetSettings("mch_name"); }
            set { SaveSettings("mch_name", value, ""); }
        }
        /// <summary>
        /// 商户简称
        /// </summary>
        public static string mch_subname
        {
            get { return GetSettings("mch_subname"); }
            set { SaveSettings("mch_subname", value, ""); }
        }
        
        /// <summary>
        /// 注册服务器节点端口
        /// </summary>
        public static string RegisterServerPort
        {
            get { return GetSettings("RegisterServerPort"); }
            set { SaveSettings("RegisterServerPort", value, ""); }
        }
        /// <summary>
        /// 注册服务器Ip
        /// </summary>
        public static string RegisterServerIp
        {
            get { return GetSettings("RegisterServerIp"); }
            set { SaveSettings("RegisterServerIp", value, ""); }
        }
        /// <summary>
        /// 电子称单位
        /// </summary>
        public static bool ScaleWeightUnit
        {
            // A missing setting reads as false. A stored value other than the text true or false,
            // in any letter case, makes Convert.ToBoolean throw FormatException. The setter stores
            // bool.ToString(), which is True or False.
            get { return Convert.ToBoolean(GetSettings("ScaleWeightUnit")??"false"); }
            set { SaveSettings("ScaleWeightUnit", value.ToString(), ""); }
        }
        /// <summary>
        /// 数据库订阅服务器ip
        /// </summary>
        public static string databaseServerIp
        {
            get { return GetSettings("databaseServerIp"); }
            set { SaveSettings("databaseServerIp", value, ""); }
        }
        /// <summary>
        /// 数据库用户
        /// </summary>
        public static string databaseUser
        {
            get { return GetSettings("databaseUser"); }
            set { SaveSettings("databaseUser", value, ""); }
        }
        /// <summary>
        /// 数据库名
        /// </summary>
        public static string databaseName
        {
            get { return GetSettings("databaseName"); }
            set { SaveSettings("databaseName", value, ""); }
        }
        /// <summary>
        /// 绑定模板
        /// </summary>
        /// <param name="templateName"></param>
        /// <param name="PrinterName"></param>
        /// <returns></returns>
        public static void BindingPrinterWithTemplate(string templateName, string PrinterName)
        {
            // Uses the shared connection and commits at once, so the binding is stored immediately
            // rather than on the next Save; if template_name is a unique key, a second binding for
            // the same template replaces the first.
            conn.BeginTransaction();
            conn.CommandText = "replace into template_printer_binding(template_name, printer_name) values(@template_name, @printer_name)";
            conn.addParameter("@template_name", templateName);
            conn.addParameter("@printer_name", PrinterName);
            conn.ExecuteNonQuery();
            conn.CommitTransaction();

        }
        /// <summary>
        /// 绑定的打印机
        /// </summary>
        public static Dictionary<string, string> ListBindingTemplate()
        {
            // Columns are read by position, template first and printer second; Dictionary.Add
            // throws ArgumentException if two rows carry the same template_name.
            var dict = new Dictionary<string, string>();

            using (var conn = DatabaseManager.SqliteHelper())
            {
                conn.CommandText = "select template_name, printer_name from template_printer_binding";
                using (var reader = conn.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        dict.Add(reader.GetReaderString(0), reader.GetReaderString(1));
                    }
                }
            }

            return dict;
        }
        /// <summary>
        /// The setter writes to the database at once and to the cache that the getter reads.
        /// </summary>
        public static string access_token
        {
            get
            {
                return GetSettings("mch_access_token");
            }
            set
            {
                // The row is written before the cache is updated, so an exception from the
                // database leaves the cached token unchanged.
                using (var conn = DatabaseManager.SqliteHelper())
                {
                    conn.BeginTransaction();
                    conn.CommandText = "replace INTO sys_option(system_id, system_name, system_value, remark, flag) values(@system_id, @system_name, @system_value, @remark, @flag)";
                    conn.addParameter("@system_id", "mch_access_token", System.Data.DbType.String, System.Data.ParameterDirection.Input, -1, -1);
                    conn.addParameter("@system_name", "店铺接入令牌", System.Data.DbType.String, System.Data.ParameterDirection.Input, -1, -1);
                    conn.addParameter("@system_value", value, System.Data.DbType.String, System.Data.ParameterDirection.Input, -1, -1);
                    conn.addParameter("@remark", "店铺接入令牌", System.Data.DbType.String, System.Data.ParameterDirection.Input, -1, -1);
                    conn.addParameter("@flag", "1");
                    conn.ExecuteNonQuery();
                    conn.CommitTransaction();
                }
                // The cache key is mch_access_token, the same one the getter reads; the
                // mch_access_token property reads through AccessTokenHelper instead of this cache.
                SaveSettings("mch_access_token", value, "店铺接入令牌");

            }
        }
        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="mch_no"></param>
        /// <param name="pass_word"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<string> Login(string mch_no, string pass_word)
        {
            // The password is sent as KsEncrypt output, which needs the public key from Global and
            // may make a blocking request to fetch it.
            var parm = new JObject()
            {
                {"merchant_id", mch_no},
                {"pass_word", Global.KsEncrypt(pass_word)}
            };

            var rs = await HttpHelper.PostRequestAsync("Merchant/v2/common/login", parm.ToString()).ConfigureAwait(false);

            // EnsureSuccessStatusCode throws HttpRequestException for any non-2xx status;
            // otherwise the raw response body is returned, read by blocking on Result.
            return rs.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
        }
        /// <summary>
        /// 客户端接入令牌
        /// </summary>
        public static string mch_access_token
        {
            get
            {
                return AccessTokenUtility.AccessTokenHelper.GetAccessToken();
            }
        }
        /// <summary>
        /// 数据库密码
        /// </summary>
        public static string databasePassword
        {
            get
            {
                return GetSettings("databasePassword");
            }
            set
            {
                SaveSettings("databasePassword", value, "");
            }
        }
        /// <summary>
        /// 获取某项配置
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetSettings(string key)
        {

            // A key stored with an empty value returns the empty string, not null, which is why
            // callers such as Url use IsNullOrEmpty to treat both as unset.
            if (!settings.ContainsKey(key)) return null;
            return settings[key];
        }
        /// <summary>
        /// 修改某项配置
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="name"></param>
        public static void SaveSettings(string key, string value, string name = "")
        {

            // Adds or overwrites the key in memory only; nothing reaches the sys_option table
            // until Save runs, so the change is lost if the process ends before then.
            if (settings.ContainsKey(key))
            {
                settings[key] = value;
                return;
            }

            settings.TryAdd(key, value);
        }

    }

}
