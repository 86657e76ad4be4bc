// Stand-in for the maker's shared libraries (Lanlanix.Shared.*, BLEcommerce.Config.Error): XML and JSON
// helpers, map points, mail sending and error logging, written from what this project calls.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Lanlanix.Shared.Utilities
{
    public static class XMLManager
    {
        public static T LoadCartByXML<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static T Deserialize<T>(string xml)
        {
            return LoadCartByXML<T>(xml);
        }

        public static string GetObjectXMl<T>(T obj)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                return writer.ToString();
            }
        }
    }
}

namespace Lanlanix.Shared.Request
{
    public class ResponseObject
    {
        public static string Serialize<T>(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

namespace Lanlanix.Shared.Maps
{
    public class MapPoint
    {
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }
}

namespace Lanlanix.Shared.Utilities.Emails
{
    public class Emails
    {
        public List<string> To { get; set; } = new List<string>();
        public List<string> Bcc { get; set; } = new List<string>();
        public string From { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; } = "";
        public bool IsHtml { get; set; }
        public string Smtp { get; set; }
        public int Port { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public bool IsSecure { get; set; }
        public bool AllowPoolName { get; set; }
        public string SmtpPoolName { get; set; }

        /// <summary>Sends the mail to Smtp:Port; blank addresses are skipped. False and logged on failure.</summary>
        public bool sendEmail()
        {
            try
            {
                using (var message = new MailMessage())
                using (var client = new SmtpClient(Smtp, Port))
                {
                    message.From = new MailAddress(From, AllowPoolName ? SmtpPoolName : null);
                    To.FindAll(a => !string.IsNullOrWhiteSpace(a)).ForEach(a => message.To.Add(a));
                    Bcc.FindAll(a => !string.IsNullOrWhiteSpace(a)).ForEach(a => message.Bcc.Add(a));
                    message.Subject = Subject;
                    message.Body = Body;
                    message.IsBodyHtml = IsHtml;
                    client.EnableSsl = IsSecure;
                    if (!string.IsNullOrEmpty(Login))
                    {
                        client.Credentials = new NetworkCredential(Login, Password);
                    }
                    client.Send(message);
                }
                return true;
            }
            catch (Exception ex)
            {
                new BLEcommerce.Config.Error.ErrorHandler().ErrorLog(ex, 0);
                return false;
            }
        }
    }
}

namespace BLEcommerce.Config.Error
{
    public class ErrorHandler
    {
        public void ErrorLog(Exception ex, short idSourceApp)
        {
            Console.Error.WriteLine("[" + idSourceApp + "] " + ex);
        }
    }
}

namespace Lanlanix.Shared
{
    /// <summary>Plain parameterised ADO.NET on the store's database (connection string PELNEVOCartEntities).</summary>
    internal static class Db
    {
        private static SQLiteCommand Command(SQLiteConnection connection, string sql, object[] args)
        {
            var command = new SQLiteCommand(sql, connection);
            for (int i = 0; i < args.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            }
            return command;
        }

        private static SQLiteConnection Open()
        {
            var connection = new SQLiteConnection(ConfigurationManager.ConnectionStrings["PELNEVOCartEntities"].ConnectionString);
            connection.Open();
            return connection;
        }

        public static int Execute(string sql, params object[] args)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, args))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static List<object[]> Rows(string sql, params object[] args)
        {
            var rows = new List<object[]>();
            using (var connection = Open())
            using (var command = Command(connection, sql, args))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(Array.ConvertAll(row, v => v is DBNull ? null : v));
                }
            }
            return rows;
        }
    }
}
