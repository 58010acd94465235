using PayService;
using RENVILIN.eProgram.Settings;
using System;
using System.IO;
using System.Runtime.Loader;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The library keeps static state and files beside the test assembly, so every test runs in this one
    /// collection, one at a time, against a new jsdyh.db and the back end stand-in.
    /// </summary>
    [CollectionDefinition("Library")]
    public class LibraryCollection : ICollectionFixture<LibraryFixture>
    {
    }

    public class LibraryFixture : IDisposable
    {
        public const string MerchantId = "100001";
        public const string Password = "123456";
        readonly PayBackend backend;

        public LibraryFixture()
        {
            foreach (var file in new[] { "jsdyh.db", "Debug.txt", "register.txt" })
                File.Delete(Path.Combine(AppContext.BaseDirectory, file));
            backend = PayBackend.StartAsync(PayBackend.DefaultPrefix).GetAwaiter().GetResult();
            Configure.SaveSettings("api_url", PayBackend.DefaultPrefix);
            Configure.SaveSettings("mqtt_server", "127.0.0.1");
            Configure.mch_no = MerchantId;
            Configure.mch_pass_word = Password;
        }
        /// <summary>
        /// A type of a new load of the library, as after a restart: its static state is read anew from jsdyh.db.
        /// </summary>
        public static Type Restarted(Type type)
        {
            return new AssemblyLoadContext(null).LoadFromAssemblyPath(type.Assembly.Location).GetType(type.FullName);
        }

        public void Dispose()
        {
            backend.Dispose();
        }
    }
}
