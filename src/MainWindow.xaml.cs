/*
 * Hosts a web app in a window, preferring a WebView2 control and falling back to the WebBrowser
 * control, and lets the page drive native code through JSON command messages. The constructor
 * picks title, start URL and a LOCALAPPDATA work folder from gl_App, makes that folder current and
 * holds a named mutex. Window_Loaded sets up a browser, starts a one-second timer and navigates.
 * Page messages reach webMessagReceived, where initApp downloads, unzips and loads an app DLL, and
 * later commands go to its js_ methods by reflection; replies return through callJS.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Newtonsoft.Json;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

using System.Windows.Threading;
using System.Management;


namespace Deliveries.DualBrowserWPF
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Used only in the fallback path to set the user agent of the WebBrowser session.
		/// </summary>
		[DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
		private static extern int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);

		// Edit here
		private string gl_App = "matrixuploadtocloud";
		/// <summary>
		/// Title, start URL and work folder are set by the switch on gl_App; they stay empty for an
		/// unknown app name, and gl_TempDir later becomes the absolute work folder.
		/// </summary>
		private string gl_WinTitle = "";
		private string gl_AppUrl = "";
		private string gl_TempDir = "";
		/// <summary>
		/// Width and height, applied in the constructor once the mutex is obtained.
		/// </summary>
		private double[] gl_WinSize = new double[] { 680, 680 };
		/// <summary>
		/// Replaced in the constructor by the named mutex, which stays referenced here while the
		/// window exists.
		/// </summary>
		private Mutex gl_Mutex = new Mutex();

		private string gl_AppDir = "";
		/// <summary>
		/// Object created from the app DLL; while null, every command except initApp,
		/// checkDualBrowser and exit gets an error reply.
		/// </summary>
		private object gl_AppDll = null;

		/// <summary>
		/// Chooses which control navigate, getUrl and executeJS use.
		/// </summary>
		private bool gl_IsWebView = false;

		private Queue<String> gl_webMessages = new Queue<String>();
		/// <summary>
		/// Both queues are drained by the timer; this one is locked on add and on dequeue so
		/// threadCommandAdd can feed it from other threads.
		/// </summary>
		private Queue<String> gl_threadCommands = new Queue<String>();

		public MainWindow()
		{
			// command line parameter
			string cmdValue = "";
			string thisExeName = "";
			try
			{
				// Argument 0 is the executable path; its bare name is sent as the exename query
				// value.
				thisExeName = Environment.GetCommandLineArgs()[0];
				thisExeName = Path.GetFileNameWithoutExtension(thisExeName);
			}
			catch { }
			string[] arguments = Environment.GetCommandLineArgs();
			foreach (string item in arguments)
			{
				switch (GetNameFromArgument(item).ToLower())
				{
					case "url":
						cmdValue = GetValueFromArgument(item);
						break;
					default:
						break;
				}
			}

			// GetOSLanguage returns a decimal locale id as text, or null; anything other than 1031
			// or 1036, null included, keeps English.
			string OSLanguage = GetOSLanguage();
			string Language = "english";

			switch (OSLanguage)
			{
				case "1031":
					Language = "german";
					break;
				case "1036":
					Language = "french";
					break;
				default:
					break;
			}




			// Each known app gets a fresh GUID in its start URL, so every launch sends a different
			// guid value.
			switch (gl_App)
			{
				case "deliveries":
					gl_WinTitle = "Deliveries Setup";
					gl_AppUrl = "https://www.dualbrowser.example/shared/interface/dualbrowser.aspx?app=deliveries&guid=" + System.Guid.NewGuid().ToString() + "&language=" + Language + "&oslanguage=" + OSLanguage + "&exename=" + thisExeName;
					gl_TempDir = "Fentatia/Deliveries";
					break;
				case "docuwizard":
					gl_WinTitle = "Package Order Wizard";
					gl_AppUrl = "https://www.dualbrowser.example/shared/interface/dualbrowser.aspx?app=docuwizard&guid=" + System.Guid.NewGuid().ToString() + "&language=" + Language + "&oslanguage=" + OSLanguage + "&exename=" + thisExeName;
					gl_TempDir = "Fentatia/DocuWizard";
					break;
				case "matrixwizard":
					gl_WinTitle = "Evbetix Package Cloud - Package Order Wizard";
					gl_AppUrl = "https://www.dualbrowser.example/shared/interface/dualbrowser.aspx?app=matrixwizard&guid=" + System.Guid.NewGuid().ToString() + "&language=" + Language + "&oslanguage=" + OSLanguage + "&exename=" + thisExeName;
					gl_TempDir = "Fentatia/MatrixWizard";
					break;
				case "applibrary":
					gl_WinTitle = "Package Library";
					gl_AppUrl = "https://www.dualbrowser.example/shared/interface/dualbrowser.aspx?app=applibrary&guid=" + System.Guid.NewGuid().ToString() + "&language=" + Language + "&oslanguage=" + OSLanguage + "&exename=" + thisExeName;
					gl_TempDir = "Fentatia/AppLibrary";
					break;
				case "matrixlibrary":
					gl_WinTitle = "Evbetix Package Cloud - App Library for Empirum";
					gl_AppUrl = "https://www.dualbrowser.example/shared/interface/dualbrowser.aspx?app=matrixlibrary&guid=" + System.Guid.NewGuid().ToString() + "&language=" + Language + "&oslanguage=" + OSLanguage + "&exename=" + thisExeName;
					gl_TempDir = "Fentatia/AppLibrary";
					break;
				case "uploadtocloud":
					gl_WinTitle = "Upload";
					gl_AppUrl = "https://www.dualbrowser.example/shared/interface/dualbrowser.aspx?app=uploadtocloud&guid=" + System.Guid.NewGuid().ToString() + "&language=" + Language + "&oslanguage=" + OSLanguage + "&exename=" + thisExeName;
					gl_TempDir = "Fentatia/UploadToCloud";
					break;
				case "matrixuploadtocloud":
					gl_WinTitle = "Evbetix Package Cloud - Upload";
					gl_AppUrl = "https://www.dualbrowser.example/shared/interface/dualbrowser.aspx?app=matrixuploadtocloud&guid=" + System.Guid.NewGuid().ToString() + "&language=" + Language + "&oslanguage=" + OSLanguage + "&exename=" + thisExeName;
					gl_TempDir = "Fentatia/UploadToCloud";
					break;
				case "fastwrapperintune":
					gl_WinTitle = "Package Robot for Intune";
					gl_AppUrl = "https://www.dualbrowser.example/shared/interface/dualbrowser.aspx?app=fastwrapperintune&guid=" + System.Guid.NewGuid().ToString() + "&language=" + Language + "&oslanguage=" + OSLanguage + "&exename=" + thisExeName;
					gl_TempDir = "Fentatia/FastWrapper";
					break;
				case "fastwrappermsix":
					gl_WinTitle = "Package Robot for MSIX";
					gl_AppUrl = "https://www.dualbrowser.example/shared/interface/dualbrowser.aspx?app=fastwrappermsix&guid=" + System.Guid.NewGuid().ToString() + "&language=" + Language + "&oslanguage=" + OSLanguage + "&exename=" + thisExeName;
					gl_TempDir = "Fentatia/FastWrapper";
					break;
				case "fastwrappermatrix":
					gl_WinTitle = "Evbetix Package Cloud - Package Robot for Empirum";
					gl_AppUrl = "https://www.dualbrowser.example/shared/interface/dualbrowser.aspx?app=fastwrappermatrix&guid=" + System.Guid.NewGuid().ToString() + "&language=" + Language + "&oslanguage=" + OSLanguage + "&exename=" + thisExeName;
					gl_TempDir = "Fentatia/FastWrapper";
					break;
			}

			// The override replaces the whole URL, dropping the guid, language and exename values
			// built above.
			if (cmdValue != "")
			{
				gl_AppUrl = cmdValue;
			}

			// The trailing backslash makes GetDirectoryName return the folder itself, and
			// GetCurrentDirectory then yields it without a trailing separator, which the later +
			// "\\" joins expect.
			gl_TempDir = Environment.GetEnvironmentVariable("LOCALAPPDATA") + "\\" + gl_TempDir + "\\";

			if (!Directory.Exists(gl_TempDir)) Directory.CreateDirectory(gl_TempDir);
			Directory.SetCurrentDirectory(Path.GetDirectoryName(gl_TempDir));
			gl_TempDir = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(gl_TempDir);

			bool createdNew = true;
			// The mutex name is gl_App, so only another process running the same app name makes
			// createdNew false, and that copy exits before any window content is built.
			gl_Mutex = new Mutex(true, gl_App, out createdNew);
			if (createdNew)
			{
				InitializeComponent();
				MainWindow1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				MainWindow1.Title = gl_WinTitle;
				MainWindow1.Width = gl_WinSize[0];
				MainWindow1.Height = gl_WinSize[1];
			}
			else
			{
				MessageBox.Show("Another instance of this tool is already running. Exiting now.");
				Environment.Exit(0);
			}
		}

		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// check if webview2 installed
				WriteResourceToFile("WebView2Loader.dll", "WebView2Loader.dll");
				var wvVersion = CoreWebView2Environment.GetAvailableBrowserVersionString();
				gl_IsWebView = true;
				webBrowser1.Visibility = Visibility.Hidden;
				webView21.CreationProperties = new CoreWebView2CreationProperties();
				webView21.CreationProperties.UserDataFolder = Directory.GetCurrentDirectory() + "\\WebViewUserData";
				// The environment uses the work folder as its user data folder.
				var wv2env = await CoreWebView2Environment.CreateAsync(null, gl_TempDir, null);
				await webView21.EnsureCoreWebView2Async(wv2env);
				var wv2s = webView21.CoreWebView2.Settings;
				wv2s.UserAgent = "Chrome";
				// The handler only queues messages; the timer processes them.
				webView21.CoreWebView2.WebMessageReceived += wv_WebMessageReceived;
			}
			catch (Exception ex)
			{
				// use web browser instead
				gl_IsWebView = false;
				webView21.Visibility = Visibility.Hidden;
				// The page reaches ScriptingHelper.receiveMessage through window.external.
				webBrowser1.ObjectForScripting = new ScriptingHelper(this);
				// The value is keyed by this executable's file name, so it applies to the
				// WebBrowser control in this process.
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
				{
					string thisExeName = Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location);
					key.SetValue(thisExeName, 11001, RegistryValueKind.DWord);
					key.Close();
				}
				var ua = "Chrome";
				UrlMkSetSessionOption(/*URLMON_OPTION_USERAGENT*/0x10000001, ua, ua.Length, 0);
			}

			// do this every 1000ms to remove minimum delay
			DispatcherTimer tim = new DispatcherTimer();
			tim.Interval = TimeSpan.FromMilliseconds(1000);
			tim.Tick += wv_MessageTimerEvent;
			tim.Start();

			// find local version to send as query parameter
			string version = findLocalVersion();
			var uriBuilder = new UriBuilder(gl_AppUrl);
			var query = HttpUtility.ParseQueryString(uriBuilder.Query);
			query["version"] = version;
			uriBuilder.Query = query.ToString();
			navigate(uriBuilder.ToString());
		}


		public void navigate(String url)
		{
			if (gl_IsWebView) webView21.CoreWebView2.Navigate(url);
			else webBrowser1.Navigate(url);
		}
		public String getUrl()
		{
			String url = "";
			if (gl_IsWebView) url = this.webView21.Source.ToString();
			else url = this.webBrowser1.Source.ToString();
			return url;
		}
		/// <summary>
		/// WebView2 returns results as JSON, so a string result "abc" arrives as "\"abc\"" and is
		/// decoded, while a number 5 stays "5"; the WebBrowser path requires the page to define
		/// dualBrowserExecuteJSCode.
		/// </summary>
		public String executeJS(String code)
		{
			string res = "";
			if (gl_IsWebView) res = wv_ExecuteScriptSync(code);
			else res = (String)this.webBrowser1.InvokeScript("dualBrowserExecuteJSCode", new object[] { code });
			if (res == null) res = "";
			return gl_IsWebView && res.StartsWith("\"") ? JsonConvert.DeserializeObject<String>(res) : res;
		}
		public String callJS(String fct, String data)
		{
			// Data is turned into a JSON string literal, so callJS("cb", "OK") runs cb("OK").
			data = JsonConvert.SerializeObject(data);
			return executeJS(fct + "(" + data + ")");
		}
		public String getHtml(String elementId)
		{
			String code = "document.getElementById('" + elementId + "').innerHTML";
			return executeJS(code);
		}
		public String setHtml(String elementId, String html)
		{
			// The new HTML is JSON-encoded so quotes and line breaks arrive intact in the script.
			String code = "document.getElementById('" + elementId + "').innerHTML=" + JsonConvert.SerializeObject(html);
			return executeJS(code);
		}
		public String getVal(String elementId)
		{
			String code = "document.getElementById('" + elementId + "').value";
			return executeJS(code);
		}
		public String setVal(String elementId, String val)
		{
			String code = "document.getElementById('" + elementId + "').value=" + JsonConvert.SerializeObject(val);
			return executeJS(code);
		}


		/// <summary>
		/// COM visibility lets the WebBrowser control hand this object to page script.
		/// </summary>
		[ComVisible(true)]
		public class ScriptingHelper
		{
			private MainWindow caller;
			public ScriptingHelper(MainWindow call)
			{
				this.caller = call;
			}
			public void receiveMessage(string message)
			{
				caller.webMessagReceived(message);
			}
		}

		private void webMessagReceived(String webMessage)
		{
			// Expects a JSON object with cmd, data and callback; a missing cmd or callback comes
			// back as null from jsonGetValue.
			Dictionary<String, Object> dictCmd = JsonConvert.DeserializeObject<Dictionary<String, Object>>(webMessage);
			String a_cmd = (String)jsonGetValue<String, Object>(dictCmd, "cmd");
			// Re-serializing means data "x" reaches the handler as "\"x\"" and an array as JSON
			// array text, so initApp needs data to be an object.
			String a_data = JsonConvert.SerializeObject(jsonGetValue<String, Object>(dictCmd, "data"));     //(data can be array or string, we pass it as string all the time)
			String a_callback = (String)jsonGetValue<String, Object>(dictCmd, "callback");
			if (a_cmd == "initApp")
			{
				initApp(a_data, (String)dictCmd["callback"]);
			}
			else if (a_cmd == "checkDualBrowser")
			{
				callJS(a_callback, "DUALBROWSEROK");
			}
			else if (a_cmd == "exit")
			{
				Application.Current.Shutdown();
			}
			else if (gl_AppDll == null)
			{
				if (a_callback != "") callJS(a_callback, "ERROR: appDll not loaded");
			}
			else
			{
				// Only a public method named js_ plus the command is found, and it is invoked with
				// the data text and callback name.
				MethodInfo cmdFct = gl_AppDll.GetType().GetMethod("js_" + a_cmd);
				if (cmdFct != null)
				{
					cmdFct.Invoke(gl_AppDll, new object[] { a_data, a_callback });
				}
				else callJS(a_callback, "ERROR: cmd '" + a_cmd + "' not found");
			}
		}

		/// <summary>
		/// Every exported type whose name contains "dual" or "uploadtocloud" in any case is created
		/// with this window as its constructor argument, the last match winning; "OK" is sent once
		/// loading and the loop finish, whether or not a type matched.
		/// </summary>
		private void createAppDll(String dllFile, String jsCallback)
		{
			try
			{
				Assembly dllObj = Assembly.LoadFile(dllFile);
				foreach (Type type in dllObj.GetExportedTypes())
				{
					bool isApp = false;
					try
					{
						if (type.Name.ToLower().Contains("dual"))
						{
							isApp = true;
						}
						if (type.Name.ToLower().Contains("uploadtocloud"))
						{
							isApp = true;
						}
					}
					catch {
					}
					if (isApp)
					{
						gl_AppDll = Activator.CreateInstance(type, new object[] { this });
					}
				}
				callJS(jsCallback, "OK");
			}
			catch (Exception ex)
			{
				callJS(jsCallback, "ERROR: loading dll '" + dllFile + "'");
			}
		}

		private void initApp(String data, String jsCallback)
		{
			// Expects string values appUrl and appDll.
			var initApp = JsonConvert.DeserializeObject<Dictionary<String, String>>(data);
			if (!initApp.ContainsKey("appUrl") || !initApp.ContainsKey("appDll"))
			{
				callJS(jsCallback, "ERROR: initApp missing parameters");
				return;
			}

			String appUrl = initApp["appUrl"];
			String appDll = initApp["appDll"];
			String appZipFile = gl_TempDir + "\\" + Path.GetFileName(appUrl);
			String appZipFilenameWo = Path.GetFileNameWithoutExtension(appUrl);
			String dllFile = gl_TempDir + "\\" + appZipFilenameWo + "\\" + appDll;
			// Rejects an appDll that resolves outside the package folder, such as ..\x.dll.
			if (!Path.GetFullPath(dllFile).StartsWith(Path.GetFullPath(gl_TempDir) + "\\" + appZipFilenameWo + "\\", StringComparison.OrdinalIgnoreCase))
			{
				callJS(jsCallback, "ERROR: loading dll '" + dllFile + "'");
				return;
			}

			// An existing DLL means the package was already extracted, so no download happens.
			if (!File.Exists(dllFile))
			{
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
				WebClient client = new WebClient();
				// WebClient raises this on the context captured by DownloadFileAsync, here the UI
				// thread, so the handler can call into the browser.
				client.DownloadFileCompleted += (sender, e) =>
				{
					client.Dispose();
					try
					{
						if (e.Error != null) throw e.Error;
						// ExtractToDirectory throws if any target file already exists, which ends
						// in the error reply.
						ZipFile.ExtractToDirectory(appZipFile, gl_TempDir);
					}
					catch (Exception)
					{
						callJS(jsCallback, "ERROR: loading app '" + appUrl + "'");
						return;
					}
					createAppDll(dllFile, jsCallback);
				};
				client.DownloadFileAsync(new Uri(appUrl), appZipFile);
			}
			else createAppDll(dllFile, jsCallback);
		}

		/// <summary>
		/// Names that Version cannot parse, such as WebViewUserData, throw and are skipped.
		/// </summary>
		private String findLocalVersion()
		{
			Version vresult = new Version("0.0.0.0");
			String[] directories = Directory.GetDirectories(gl_TempDir);
			foreach (String directoryName in directories)
			{
				try
				{
					String shortName = Path.GetFileName(directoryName);
					Version directoryVersion = new Version(shortName);
					if (directoryVersion.CompareTo(vresult) > 0) vresult = directoryVersion;
				}
				catch { }
			}
			gl_AppDir = vresult.ToString();
			return gl_AppDir;
		}

		/// <summary>
		/// Appends a timestamped line to a fixed log file in TEMP, creating it on first use; any
		/// failure is ignored.
		/// </summary>
		static public void writeToLogFile(String logMessage)
		{
			string logLine = string.Empty;
			var logPath = Environment.ExpandEnvironmentVariables(@"%TEMP%\deliveries_setup.log");
			try
			{
				logLine = string.Format("{0}: {1}", DateTime.Now, logMessage);
				StreamWriter log;
				if (!File.Exists(logPath))
				{
					log = new StreamWriter(logPath);
				}
				else
				{
					log = File.AppendText(logPath);
				}
				log.WriteLine(logLine);
				log.Close();
			}
			catch { }
		}

		private void wv_WebMessageReceived(object sender, Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs e)
		{
			// This appraoch will fail if called from functions that expect a return value. So pushing it into a queue.
			gl_webMessages.Enqueue(e.WebMessageAsJson);
		}

		/// <summary>
		/// Web messages are handled before queued script commands on each tick.
		/// </summary>
		private void wv_MessageTimerEvent(object sender, EventArgs e)
		{
			while (gl_webMessages.Count != 0)
			{
				String msg = gl_webMessages.Dequeue();
				webMessagReceived(msg);
			}
			while (gl_threadCommands.Count != 0)
			{
				String cmd;
				// Only the dequeue is locked; the script itself runs outside the lock.
				lock (gl_threadCommands) cmd = gl_threadCommands.Dequeue();
				executeJS(cmd);
			}
		}

		/// <summary>
		/// Blocks the caller by pushing a nested dispatcher frame that keeps UI messages flowing
		/// until the script task finishes; the continuation stores the JSON result, or the
		/// exception message on failure, and clears frame.Continue to end PushFrame.
		/// </summary>
		private String wv_ExecuteScriptSync(String js)
		{
			var t = webView21.ExecuteScriptAsync(js);
			System.Timers.Timer aTimer = new System.Timers.Timer();
			DispatcherFrame frame = new DispatcherFrame();
			String ret = "";
			t.ContinueWith(_ => {
				if (t.IsFaulted)
					ret = t.Exception.Message;
				else
					ret = t.Result;
				frame.Continue = false;
			});
			aTimer.Enabled = true;
			frame.Continue = true;
			Dispatcher.PushFrame(frame);
			aTimer.Enabled = false;
			return ret;
		}

		/// <summary>
		/// Lets code on other threads ask for script to run; the timer executes it on the UI thread
		/// within about a second.
		/// </summary>
		public void threadCommandAdd(String cmd)
		{
			try
			{
				lock (gl_threadCommands) gl_threadCommands.Enqueue(cmd);
			}
			catch { }
		}

		/// <summary>
		/// Single throws when zero or several resource names end with the given name; every error
		/// is ignored, so a missing loader shows up later as the WebView2 fallback. A relative
		/// fileName resolves against the current directory.
		/// </summary>
		private static void WriteResourceToFile(string resourceName, string fileName)
		{
			try
			{
				var assembly = Assembly.GetExecutingAssembly();
				resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith(resourceName));
				using (var resource = assembly.GetManifestResourceStream(resourceName))
				{
					using (var file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
					{
						resource.CopyTo(file);
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Converts between shapes by a JSON round trip.
		/// </summary>
		private newType jsonConvertType<newType>(object obj)
		{
			String json = JsonConvert.SerializeObject(obj);
			newType ret = JsonConvert.DeserializeObject<newType>(json);
			return ret;
		}

		/// <summary>
		/// Returns defaultValue, null for reference types, when the key is absent.
		/// </summary>
		public ValType jsonGetValue<KeyType, ValType>(Dictionary<KeyType, ValType> dict, KeyType key, ValType defaultValue = default)
		{
			ValType result;
			return dict.TryGetValue(key, out result) ? result : defaultValue;
		}

		/// <summary>
		/// "url=a=b" gives "url"; an argument without '=' is returned whole as its name.
		/// </summary>
		public static string GetNameFromArgument(string lsArg)
		{
			string sRet = "";
			try
			{
				sRet = lsArg.Split(Convert.ToChar("="))[0];
			}
			catch { }
			return sRet;
		}

		/// <summary>
		/// Splits into at most two parts, so "url=a=b" gives "a=b"; without '=' the index fails and
		/// "" is returned.
		/// </summary>
		public static string GetValueFromArgument(string lsArg)
		{
			string sRet = "";
			try
			{
				sRet = lsArg.Split(new char[] { Convert.ToChar("=") }, 2)[1];
			}
			catch { }
			return sRet;
		}


		/// <summary>
		/// Starts from the WMI OSLanguage value and lets a positive MultiUILanguageId from the
		/// default user's desktop key override it; that value is hexadecimal, so "0407" becomes
		/// 1031. Any exception, including a value that is not hex, makes the whole result null even
		/// when WMI succeeded.
		/// </summary>
		public static string GetOSLanguage()
		{
			string sRet = null;
			string UImultiresult = "";

			try
			{
				ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
				ManagementObjectCollection moc = mos.Get();

				foreach (ManagementObject mo in moc)
				{
					PropertyDataCollection props = mo.Properties;
					foreach (PropertyData pd in props)
					{
						if (pd.Name.ToUpper() == "OSLANGUAGE")
						{
							sRet = pd.Value.ToString();
						}
					}
				}
				moc.Dispose();
				mos.Dispose();

				RegistryKey key = null;
				string keyPath = @".DEFAULT\Control Panel\Desktop";
				string value = "MultiUILanguageId";
				key = Registry.Users.OpenSubKey(keyPath);
				if (key != null)
				{
					if (key.GetValue(value) != null)
					{
						UImultiresult = key.GetValue(value).ToString();
						int convresult = Convert.ToInt32(UImultiresult, 16);
						if (convresult > 0)
						{
							sRet = convresult.ToString();
						}
					}
					key.Close();
				}
				return sRet;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
