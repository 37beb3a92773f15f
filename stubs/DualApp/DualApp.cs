// Stand-in for an app DLL of the maker's server: initApp loads it from <temp>\<version>\DualApp.dll,
// the page's other commands reach its js_ methods, and these drive the page back through MainWindow.
using System;
using System.Collections.Generic;
using System.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Deliveries.DualBrowserWPF.Stubs
{
	public class DualApp
	{
		private MainWindow gl_Window;

		public DualApp(MainWindow window)
		{
			gl_Window = window;
		}

		// answers the field appInput, the element appOutput and the page's address
		public void js_readPage(String data, String callback)
		{
			gl_Window.callJS(callback, "appInput=" + gl_Window.getVal("appInput") + ", appOutput=" + gl_Window.getHtml("appOutput") + ", url=" + gl_Window.getUrl());
		}

		// writes data {value, html} into appInput and appOutput and logs it; a missing key writes ""
		public void js_writePage(String data, String callback)
		{
			JObject fields = JsonConvert.DeserializeObject(data) as JObject;
			Dictionary<String, Object> dict = fields == null ? new Dictionary<String, Object>() : fields.ToObject<Dictionary<String, Object>>();
			gl_Window.setVal("appInput", Convert.ToString(gl_Window.jsonGetValue<String, Object>(dict, "value", "")));
			gl_Window.setHtml("appOutput", Convert.ToString(gl_Window.jsonGetValue<String, Object>(dict, "html", "")));
			MainWindow.writeToLogFile("DualApp writePage: " + data);
			gl_Window.callJS(callback, "written and logged");
		}

		// runs the data as JavaScript in the page and answers its result
		public void js_runJS(String data, String callback)
		{
			String result = gl_Window.executeJS(Convert.ToString(JsonConvert.DeserializeObject(data)));
			gl_Window.callJS(callback, "result: " + result);
		}

		// counts down in appOutput from a background thread, through the window's timer
		public void js_countdown(String data, String callback)
		{
			Thread thread = new Thread(() =>
			{
				for (int i = 3; i > 0; i--)
				{
					gl_Window.threadCommandAdd("document.getElementById('appOutput').innerHTML='" + i + "'");
					Thread.Sleep(1000);
				}
				gl_Window.threadCommandAdd(callback + "('countdown done')");
			});
			thread.IsBackground = true;
			thread.Start();
			gl_Window.callJS(callback, "countdown started");
		}

		// opens the page's address again
		public void js_reload(String data, String callback)
		{
			String url = gl_Window.getUrl();
			gl_Window.callJS(callback, "navigating to " + url);
			gl_Window.navigate(url);
		}
	}
}
