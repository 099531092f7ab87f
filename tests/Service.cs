using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using System.Text;
using SELNOLOR.Domain.Basic;
using SELNOLOR.Interface.Basic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>The service started by start.sh, reached as a client reaches it.</summary>
    public static class Service
    {
        public static readonly string Address =
            Environment.GetEnvironmentVariable("B2B_SERVICE_URL") ?? "http://127.0.0.1:8090/SELNOLORServiceImpl.svc";

        private static readonly Lazy<IB2BTMPService> client = new Lazy<IB2BTMPService>(() =>
        {
            var binding = new BasicHttpBinding
            {
                MaxReceivedMessageSize = 64 * 1024 * 1024,
                SendTimeout = TimeSpan.FromMinutes(2),
                ReceiveTimeout = TimeSpan.FromMinutes(2),
            };
            binding.ReaderQuotas.MaxStringContentLength = 64 * 1024 * 1024;
            binding.ReaderQuotas.MaxArrayLength = 64 * 1024 * 1024;
            return new ChannelFactory<IB2BTMPService>(binding, new EndpointAddress(Address)).CreateChannel();
        });

        public static IB2BTMPService Client => client.Value;

        /// <summary>The service class in-process, for its public methods outside the contract.</summary>
        public static SELNOLORServiceImpl Impl() => new SELNOLORServiceImpl();

        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>A call that must end in a fault; answers the fault's text.</summary>
        public static string Fault(Action call) => Assert.ThrowsAny<FaultException>(call).Message;
    }

    /// <summary>Plain SQL on the project's database, through the SQL Server stand-in.</summary>
    public static class Db
    {
        private static string ConnString => ConfigurationManager.AppSettings["ConnString"];

        public static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            using (var connection = new SqlConnection(ConnString))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                var table = new DataTable();
                new SqlDataAdapter(command).Fill(table);
                return table;
            }
        }

        public static int Execute(string sql, params SqlParameter[] parameters)
        {
            using (var connection = new SqlConnection(ConnString))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>A request as the front end writes it: a root element holding one element per field.</summary>
    public static class Requests
    {
        public static string Xml(string root, params (string Name, object Value)[] fields)
        {
            var sb = new StringBuilder("<" + root + ">");
            foreach (var f in fields) sb.Append("<" + f.Name + ">" + f.Value + "</" + f.Name + ">");
            return sb.Append("</" + root + ">").ToString();
        }
    }
}
