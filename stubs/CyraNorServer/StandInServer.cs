// Stand-in for the CyraNor server: answers the app's HTTP calls on localhost with the users kept in
// an XML file (name, password, space-separated RoleNames). Credentials come by HTTP Basic auth;
// answers are XmlSerializer XML of CyraNor types, errors a status code with a plain-text message.
//   GET  /signin    -> List<UserRole> of every RoleName (401 on a wrong user name or password)
//   POST /register  -> bool true; adds the user with no roles and saves the file (409 when taken)
//   POST /logs      <- the uploaded log's XML, stored in the folder "logs" beside the users file -> bool true
//   POST /devices   <- the user's own RemoteDevice -> List<RemoteDevice>: every device, answered by CyraNor's
//                      RemoteDevicesManager and ServerMessagesManager (messages relayed once)
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using CyraNor;

namespace CyraNorServer
{
	public class StandInServer
	{
		readonly HttpListener listener = new HttpListener();
		readonly string usersPath;
		public readonly RemoteDevicesManager Devices = new RemoteDevicesManager { MessagesManager = new ServerMessagesManager() };

		StandInServer(int port, string usersPath)
		{
			this.usersPath = usersPath;
			listener.Prefixes.Add("http://localhost:" + port + "/");
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public static StandInServer Start(int port, string usersPath)
		{
			var server = new StandInServer(port, usersPath);
			server.listener.Start();
			new Thread(server.Listen) { IsBackground = true }.Start();
			return server;
		}

		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
			Start(port, args.Length > 1 ? args[1] : "users.xml");
			Console.WriteLine("CyraNor server stand-in on http://localhost:" + port + "/");
			Thread.Sleep(Timeout.Infinite);
		}

		void Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				Task.Run(() => Handle(context));
			}
		}

		void Handle(HttpListenerContext context)
		{
			var response = context.Response;
			try
			{
				object answer = Answer(context.Request);
				response.ContentType = "application/xml";
				new XmlSerializer(answer.GetType()).Serialize(response.OutputStream, answer);
			}
			catch (Exception exception)
			{
				response.StatusCode = exception is RequestException ? ((RequestException)exception).StatusCode : 500;
				response.ContentType = "text/plain; charset=utf-8";
				byte[] message = Encoding.UTF8.GetBytes(exception.Message);
				response.OutputStream.Write(message, 0, message.Length);
			}
			response.Close();
		}

		object Answer(HttpListenerRequest request)
		{
			string[] credentials = Encoding.UTF8.GetString(Convert.FromBase64String(
				(request.Headers["Authorization"] ?? "Basic ").Substring("Basic ".Length))).Split(new[] { ':' }, 2);
			string name = credentials[0], password = credentials.Length > 1 ? credentials[1] : "";
			lock (this)
			{
				XDocument users = XDocument.Load(usersPath);
				XElement user = users.Root.Elements("user").FirstOrDefault(u => (string)u.Attribute("name") == name);
				string requestName = request.HttpMethod + " " + request.Url.AbsolutePath;
				if (requestName != "POST /register" && (user == null || (string)user.Attribute("password") != password))
				{
					throw new RequestException(401, "Wrong user name or password");
				}
				switch (requestName)
				{
					case "GET /signin":
						string[] roles = ((string)user.Attribute("roles") ?? "").Split(' ');
						return Enum.GetValues<RoleName>()
							.Select(r => new UserRole { RoleName = r, InRole = roles.Contains(r.ToString()) }).ToList();
					case "POST /register":
						if (name == "" || password == "")
						{
							throw new RequestException(400, "A user name and a password are required");
						}
						if (user != null)
						{
							throw new RequestException(409, "The user name " + name + " is taken");
						}
						users.Root.Add(new XElement("user", new XAttribute("name", name), new XAttribute("password", password), new XAttribute("roles", "")));
						users.Save(usersPath);
						return true;
					case "POST /logs":
						string logsPath = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(usersPath)), "logs")).FullName;
						using (var file = File.Create(Path.Combine(logsPath, name + "_" + DateTime.UtcNow.Ticks + ".xml")))
						{
							request.InputStream.CopyTo(file);
						}
						return true;
					case "POST /devices":
						var device = (RemoteDevice)new XmlSerializer(typeof(RemoteDevice)).Deserialize(request.InputStream);
						device.UserName = name;
						return Devices.UpdateDeviceStatusAndGetDevices(device);
					default:
						throw new RequestException(404, "Unknown request " + request.HttpMethod + " " + request.Url.AbsolutePath);
				}
			}
		}

		class RequestException : Exception
		{
			public readonly int StatusCode;

			public RequestException(int statusCode, string message) : base(message)
			{
				StatusCode = statusCode;
			}
		}
	}
}
