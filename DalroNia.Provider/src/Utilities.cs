/*
 * Static helpers that share no state. They cover XML serialization of whole objects to files or
 * strings through XmlSerializer, creating an instance from a type name and assembly name,
 * recursive folder deletion, and sending an HTML mail over SMTP. Each serializer method builds its
 * own XmlSerializer and closes its stream or reader before returning.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace DalroNia.Provider
{
	/// <summary>
	/// XML 序列化
	/// </summary>
	public static class Serializer
	{
		/// <summary>
		/// 从 XML 文件读取对象
		/// </summary>
		public static object LoadFromXml(Type type, string path)
		{
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return new XmlSerializer(type).Deserialize(stream);
			}
		}

		/// <summary>
		/// 把对象写入 XML 文件
		/// </summary>
		public static void SaveToXml(object obj, string path)
		{
			// Overwrites any existing file (append is false) and writes UTF-8 without a byte order
			// mark.
			using (StreamWriter writer = new StreamWriter(path, false, new UTF8Encoding(false)))
			{
				new XmlSerializer(obj.GetType()).Serialize(writer, obj);
			}
		}

		/// <summary>
		/// 对象转为 XML 字符串
		/// </summary>
		public static string ObjectToXml(object obj)
		{
			using (StringWriter writer = new StringWriter())
			{
				new XmlSerializer(obj.GetType()).Serialize(writer, obj);
				return writer.ToString();
			}
		}

		/// <summary>
		/// XML 字符串转为对象
		/// </summary>
		public static object XmlToObject(Type type, string xml)
		{
			using (StringReader reader = new StringReader(xml))
			{
				return new XmlSerializer(type).Deserialize(reader);
			}
		}
	}

	/// <summary>
	/// 反射
	/// </summary>
	public static class Reflection
	{
		/// <summary>
		/// 按程序集名与类型名创建实例，找不到时为 null
		/// </summary>
		public static object CreateObject(string typeName, string assemblyName)
		{
			try
			{
				// Any failure, such as an assembly that will not load or a type that cannot be
				// constructed, is caught and reported as null; CreateInstance also returns null
				// for an unknown type name.
				return Assembly.Load(assemblyName).CreateInstance(typeName);
			}
			catch
			{
				return null;
			}
		}
	}

	/// <summary>
	/// 目录操作
	/// </summary>
	public static class Dir
	{
		/// <summary>
		/// 删除目录及其内容
		/// </summary>
		public static void DeleteFolder(string path)
		{
			// Deletes recursively; a missing folder is ignored.
			if (Directory.Exists(path))
				Directory.Delete(path, true);
		}
	}

	/// <summary>
	/// 邮件发送
	/// </summary>
	public static class Mail
	{
		/// <summary>
		/// 发送 HTML 邮件；smtp 为 "主机" 或 "主机:端口"，密码为空时不验证
		/// </summary>
		public static void Send(string smtp, string from, string password, string to, string subject, string body)
		{
			string host = smtp;
			int port = 25;
			// Splits at the last colon, so "host:587" gives host "host" and port 587. With no
			// colon, or a colon only at the start, the whole string is the host on port 25. A port
			// that is not a number makes int.Parse throw.
			int colon = smtp.LastIndexOf(':');
			if (colon > 0)
			{
				host = smtp.Substring(0, colon);
				port = int.Parse(smtp.Substring(colon + 1));
			}

			using (MailMessage message = new MailMessage(from, to, subject, body))
			{
				message.IsBodyHtml = true;
				message.BodyEncoding = Encoding.UTF8;
				message.SubjectEncoding = Encoding.UTF8;

				SmtpClient client = new SmtpClient(host, port);
				// The sender address doubles as the user name; with an empty or null password the
				// mail is sent without credentials.
				if (password != null && password != "")
					client.Credentials = new NetworkCredential(from, password);
				client.Send(message);
			}
		}
	}
}
