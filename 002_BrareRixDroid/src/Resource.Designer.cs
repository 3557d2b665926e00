#pragma warning disable 1591

namespace BrareRix.Droid
{
	public partial class Resource
	{
		public partial class Layout
		{
			// aapt resource value: 0x7f030000
			public const int SplashScreen = 2130903040;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Layout()
			{
			}
		}
		
		public partial class Style
		{
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style()
			{
			}
		}
		
		public partial class Xml
		{
			// aapt resource value: 0x7f070000
			public const int Empty = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int xamarin_essentials_fileprovider_file_paths = 2131165185;
			
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}
		}
	}
}

#pragma warning restore 1591
