// Stand-in for the surveillance system's management server: on HttpListener, it answers the SDK stand-in's
// login and the SOAP operations the LPR server's proxies call. It reads the site file on every request, so
// editing the file while it runs is how a recorder fails over or a camera is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace ManagementServer
{
	public class ManagementServer
	{
		static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

		readonly HttpListener _listener = new HttpListener();
		readonly string _siteFile;
		readonly HashSet<string> _tokens = new HashSet<string>();

		/// <summary>Each call it answers, as the line it prints.</summary>
		public event Action<string> CallAnswered;

		public ManagementServer(string prefix, string siteFile)
		{
			_listener.Prefixes.Add(prefix);
			_siteFile = siteFile;
		}

		public void Start()
		{
			_listener.Start();
			new Thread(Serve) { IsBackground = true, Name = "ManagementServer" }.Start();
		}

		public void Stop()
		{
			_listener.Close();
		}

		void Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			try
			{
				var site = XElement.Load(_siteFile);
				if (context.Request.Url.AbsolutePath.EndsWith("/sdk/login", StringComparison.OrdinalIgnoreCase))
				{
					Login(context, site);
				}
				else
				{
					SoapCall(context, site);
				}
			}
			catch (Exception e)
			{
				Print("error: " + e.Message);
				context.Response.StatusCode = 500;
			}
			context.Response.Close();
		}

		void Login(HttpListenerContext context, XElement site)
		{
			// This stub accepts only Basic credentials, checked against the site file's user
			// elements, while the real management server also signs in Windows users.
			string header = context.Request.Headers["Authorization"];
			string[] credentials = header != null && header.StartsWith("Basic ", StringComparison.Ordinal)
				? Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2)
				: null;
			bool accepted = credentials != null && site.Elements("user").Any(u => (string)u.Attribute("name") == credentials[0] && (string)u.Attribute("password") == credentials[1]);
			Print("login " + (credentials == null ? "(no credentials): challenged" : credentials[0] + (accepted ? ": accepted" : ": refused")));
			if (!accepted)
			{
				context.Response.StatusCode = 401;
				context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"site\"");
				return;
			}
			string token = Guid.NewGuid().ToString("N");
			lock (_tokens)
			{
				_tokens.Add(token);
			}
			site.Elements("user").Remove();
			site.SetAttributeValue("token", token);
			Write(context, site.ToString());
		}

		void SoapCall(HttpListenerContext context, XElement site)
		{
			XElement call = XElement.Load(context.Request.InputStream).Element(Soap + "Body").Elements().First();
			XNamespace ns = call.Name.Namespace;
			string Arg(string name) => (string)call.Element(ns + name);
			string operation = call.Name.LocalName;
			Print(operation + "(" + string.Join(", ", call.Elements().Where(e => e.Name.LocalName != "token").Select(e => e.Name.LocalName + "=" + e.Value)) + ")");

			bool validToken;
			lock (_tokens)
			{
				validToken = _tokens.Contains(Arg("token") ?? string.Empty);
			}
			if (!validToken)
			{
				// Tokens in this stub never expire and stay valid until the process ends, while
				// the real management server's tokens run out and must be renewed.
				context.Response.StatusCode = 500;
				Write(context, new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", new XElement(Soap + "Fault",
					new XElement("faultcode", "soap:Client"), new XElement("faultstring", "Invalid token")))).ToString());
				return;
			}

			var result = new XElement(ns + (operation + "Result"));
			switch (operation)
			{
				case "QueryChanges":
					DateTime since = XmlConvert.ToDateTime(Arg("time"), XmlDateTimeSerializationMode.Utc);
					foreach (var recorder in site.Elements("recorder").Where(r => LastModified(r) > since))
					{
						result.Add(new XElement(ns + "Change", new XElement(ns + "Id", (string)recorder.Attribute("id")),
							new XElement(ns + "ChangeType", new XElement(ns + "Recorder", true))));
					}
					break;
				case "QueryRecorderInfo":
					var info = site.Elements("recorder").FirstOrDefault(r => (Guid)r.Attribute("id") == new Guid(Arg("recorderId")));
					if (info == null)
						return;
					result.Add(new XElement(ns + "RecorderId", (string)info.Attribute("id")),
						new XElement(ns + "WebServerUri", (string)info.Attribute("webServerUri")),
						new XElement(ns + "LastModified", XmlConvert.ToString(LastModified(info), XmlDateTimeSerializationMode.Utc)));
					break;
				default:
					result = null;
					break;
			}
			Write(context, new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
				new XElement(Soap + "Body", new XElement(ns + (operation + "Response"), result))).ToString());
		}

		static DateTime LastModified(XElement recorder) =>
			XmlConvert.ToDateTime((string)recorder.Attribute("lastModified"), XmlDateTimeSerializationMode.Utc);

		static void Write(HttpListenerContext context, string text)
		{
			byte[] body = Encoding.UTF8.GetBytes(text);
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.OutputStream.Write(body, 0, body.Length);
		}

		void Print(string line)
		{
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + line);
			CallAnswered?.Invoke(line);
		}
	}
}
