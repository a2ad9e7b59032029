#pragma warning disable 1591
// Android resource ids of the app (Xamarin's Resource class); each id has its file or entry under
// Resources/.

namespace LanraRio
{
	public partial class Resource
	{
		public partial class String
		{
			public const int app_name = 2131034112;
			public const int server_address = 2131034113;
		}
	}
}
