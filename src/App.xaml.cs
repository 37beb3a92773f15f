using System.Windows;

namespace Deliveries.DualBrowserWPF
{
	public partial class App : System.Windows.Application
	{
	}
}
