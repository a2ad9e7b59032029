using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using CyraNor;

namespace LanraRio
{
	/// <summary>
	/// The CyraNor server over HTTP at the server_address string resource. Credentials go by HTTP
	/// Basic auth, bodies are XML of CyraNor types. Every call runs on a worker thread and ends in
	/// its callback, which gets null or false when the call failed.
	/// </summary>
	public class Server
	{
		#region events
		public event Action InternetConnectionRequired;
		public event Action<string> ExceptionOccurred;
		#endregion

		#region internet connection
		IInternetConnection internetConnection;
		public IInternetConnection InternetConnection
		{
			set
			{
				internetConnection = value;
			}
		}
		#endregion

		static readonly HttpClient client = new HttpClient();
		readonly Uri address;

		public Server()
		{
			address = new Uri(Android.App.Application.Context.Resources.GetString(Resource.String.server_address));
		}

		/// <summary>
		/// Signs the user in and answers his roles as the server holds them now (also used to verify
		/// roles later); null when the user name or password is wrong.
		/// </summary>
		public void SignIn(string userName, string password, Action<List<UserRole>> finished)
		{
			Request(HttpMethod.Get, "signin", userName, password, null, finished);
		}

		public void Register(string userName, string password, Action<bool> finished)
		{
			Request(HttpMethod.Post, "register", userName, password, null, finished);
		}

		/// <summary>
		/// Uploads the log with its values and notes.
		/// </summary>
		public void UploadLog(User user, Log log, Action<bool> finished)
		{
			Request(HttpMethod.Post, "logs", user.UserName, user.Password, log, finished);
		}

		/// <summary>
		/// Sends the own device and answers every device the server knows, the own one last.
		/// </summary>
		public void ExchangeDevices(User user, RemoteDevice ownDevice, Action<List<RemoteDevice>> finished)
		{
			Request(HttpMethod.Post, "devices", user.UserName, user.Password, ownDevice, finished);
		}

		void Request<T>(HttpMethod method, string path, string userName, string password, object body, Action<T> finished)
		{
			Task.Run(() =>
			{
				T result = default(T);
				if (!internetConnection.IsConnected)
				{
					FireInternetConnectionRequired();
				}
				else
				{
					try
					{
						var request = new HttpRequestMessage(method, new Uri(address, path));
						request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
							Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password)));
						if (body != null)
						{
							var xml = new MemoryStream();
							new XmlSerializer(body.GetType()).Serialize(xml, body);
							request.Content = new ByteArrayContent(xml.ToArray());
							request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/xml");
						}
						using (HttpResponseMessage response = client.Send(request))
						{
							if (!response.IsSuccessStatusCode)
							{
								string message = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
								throw new Exception(message != "" ? message : response.ReasonPhrase);
							}
							result = (T)new XmlSerializer(typeof(T)).Deserialize(response.Content.ReadAsStream());
						}
					}
					catch (Exception exception)
					{
						FireExceptionOccurred(exception.GetBaseException().Message);
					}
				}
				finished(result);
			});
		}

		void FireInternetConnectionRequired()
		{
			if (InternetConnectionRequired != null)
			{
				InternetConnectionRequired();
			}
		}

		void FireExceptionOccurred(string message)
		{
			if (ExceptionOccurred != null)
			{
				ExceptionOccurred(message);
			}
		}
	}
}
