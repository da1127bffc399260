/*
 * A window that shows one user's profile. Its follow, unfollow, block and unblock buttons call the
 * Twitter client with the user's id and screen name. The website link is opened in an external
 * process only for absolute http or https addresses.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ScomberWPF.twitter
{
	/// <summary>
	/// profile.xaml の相互作用ロジック
	/// </summary>
	public partial class profile : Window
	{
		private readonly user user;
		private readonly Twitter twitter;
		public
			profile(user user, Twitter twitter)
		{
			InitializeComponent();
			this.user = user;
			this.twitter = twitter;
			// The binding context pairs the user with the client.
			DataContext = new System.Tuple<user, Twitter>(user, twitter);
		}

		private void follow_Click(object sender, RoutedEventArgs e)
		{
			twitter.Follow(user.id, user.screen_name, true);
		}

		private void unfollow_Click(object sender, RoutedEventArgs e)
		{
			twitter.Unfollow(user.id, user.screen_name);
		}

		private void block_Click(object sender, RoutedEventArgs e)
		{
			twitter.Block(user.id, user.screen_name);
		}

		private void unblock_Click(object sender, RoutedEventArgs e)
		{
			twitter.UnBlock(user.id, user.screen_name, true, null);
		}

		private void UserWebsiteClick(object sender, RoutedEventArgs e)
		{
			var source = e.Source as System.Windows.Documents.Hyperlink;
			if (source != null)
			{
				var uri = source.NavigateUri;
				// Other schemes and relative links are ignored, but the click is still marked
				// handled so it does not bubble up.
				if (uri != null && uri.IsAbsoluteUri
					&& (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps))
				{
					System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri));
				}
				e.Handled = true;
			}
		}
	}
}
