using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using RENVILIN.eProgram.mqtt;
namespace RENVILIN.eProgram.Settings
{
    /// <summary>
    /// 服务器
    /// </summary>
    public class ServiceHost
    {
        /// <summary>
        /// 服务器Ip地址
        /// </summary>
        public string ipaddress;
        /// <summary>
        /// 端口
        /// </summary>
        public int port;
        /// <summary>
        /// 登录时间
        /// </summary>
        public DateTime loginTime;
        /// <summary>
        /// 服务
        /// </summary>
        public Dictionary<string, string> services = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
    /// <summary>
    /// 服务器管理
    /// </summary>
    public static class ServiceManager
    {
       /// <summary>
       /// Registered service hosts keyed by uuid; shared by all threads.
       /// </summary>
       static ConcurrentDictionary<string, ServiceHost> hosts = new ConcurrentDictionary<string, ServiceHost>();
        /// <summary>
        /// 是否已有服务端
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public static bool ContainsKey(string uuid)
        {
            return hosts.ContainsKey(uuid);
        }
        /// <summary>
        /// 添加服务
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="ipaddress"></param>
        /// <param name="port"></param>
        /// <param name="services"></param>
        public static void Push(string uuid, string ipaddress, int port, Dictionary<string, string> services)
        {
            // Copied so that service paths are matched regardless of case.
            services = new Dictionary<string, string>(services, StringComparer.OrdinalIgnoreCase);
            if (hosts.ContainsKey(uuid))
            {
                hosts[uuid] = new ServiceHost() { ipaddress = ipaddress, port = port, services = services , loginTime = DateTime.Now};
                return;
            }

            hosts.TryAdd(uuid, new ServiceHost() { ipaddress = ipaddress, port = port, services = services, loginTime = DateTime.Now });
        }
        /// <summary>
        /// 添加服务
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="host"></param>
        public static void Push(string uuid, ServiceHost host)
        {
            // Sets the login time on the caller's object, which is stored as given.
            host.loginTime = DateTime.Now;
            if (hosts.ContainsKey(uuid))
            {
                hosts[uuid] = host;
                return;
            }

            hosts.TryAdd(uuid, host);
        }
        /// <summary>
        /// 获取服务器
        /// </summary>
        /// <param name="ipaddress">指定服务器ip</param>
        /// <returns></returns>
        public static List<ServiceHost> GetHostFromIpaddress(string ipaddress)
        {
            return hosts.Values.Where(x => x.ipaddress == ipaddress).ToList();
        }
        /// <summary>
        /// 获取服务器列表
        /// </summary>
        /// <returns></returns>
        public static List<ServiceHost> ListHost()
        {
           return hosts.Values.ToList(); 
        }
        /// <summary>
        /// 移除服务器
        /// </summary>
        /// <param name="uuid"></param>
        public static bool RemoveAt(string uuid)
        {
            return hosts.TryRemove(uuid, out _);
        }
        /// <summary>
        /// 获取服务器
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public static  ServiceHost Get(string uuid)
        {
            if(!hosts.TryGetValue(uuid, out var host)) return null;

            return host;
        }
        /// <summary>
        /// 根据路径获取服务器连接信息
        /// </summary>
        /// <param name="path">请求路径</param>
        /// <returns></returns>
        public static List<ServiceHost> GetHostFromPath(string path)
        {
            // Path lookup ignores case because Push stores services with a case-insensitive
            // comparer.
            var items = hosts.Values.Where(x => x.services.ContainsKey(path));
            // Each host is tried with its own TcpClient, closed again after the try, and only the
            // first host that accepts within 3 seconds is returned; the list holds at most one entry.
            List<ServiceHost> result = new List<ServiceHost>();
            foreach (var item in items)
            {
                using (TcpClient conn = new TcpClient())
                {
                    try
                    {
                        // Parse throws if a stored address is not a valid IP.
                        if (conn.ConnectAsync(IPAddress.Parse(item.ipaddress), item.port).Wait(3000))
                        {
                            result.Add(item);
                            break;
                        }
                    }
                    catch (AggregateException)
                    {
                        // A refused connection moves on to the next host.
                    }
                }
            }
            return result;
        }
    }
    /// <summary>
    /// 打印机管理
    /// </summary>
    public class ServicePrinter
    {
        static ConcurrentDictionary<string ,List<string>> printer = new ConcurrentDictionary<string, List<string>>();
        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, List<string>> List()
        {
            // The copy shares the inner lists with the stored entries.
            return printer.ToDictionary(x => x.Key, x => x.Value);
        }
        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="printerName"></param>
        public static void Push(string clientId, List<string> printerName)
        {
            // A push replaces the whole printer list for that client.
            if (printer.ContainsKey(clientId))
            {
                printer[clientId] = printerName;
                return;
            }

            printer.TryAdd(clientId, printerName);
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="clientId"></param>
        public static void RemoveHost(string clientId)
        {
            printer.TryRemove(clientId,out _);
        }
    }

}
