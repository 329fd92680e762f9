/*
 * Runs an Excel real-time-data server that links worksheet RTD formulas to a market feed reached
 * through a pipe client. ConnectData splits each topic key of the form symbol^exchange and files
 * the topic under that key in mapSymbolTopics. For the first topic on a key it sends an
 * exch|symbol subscription, and DisconnectData sends exch|symbol# once the last topic on a key is
 * gone. Feed messages enter through ClientMessageReceivedHandler, which stores values on topics,
 * writes cells through the captured dispatcher and keeps the latest item per key for later
 * subscribers. A one-second timer marks every topic dirty and signals Excel, and RefreshData takes
 * and resets that dirty set under oLock.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using NorenPlugin;
using MelleNix.pipeclient;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace MelleNix
{
	[ProgId("MelleNix.Connect")]
	[Guid("BAFFA07E-746C-4A54-83AE-6BA22C95E897")]
	[ComVisible(true)]
	public partial class Connect : IRtdServer
	{
		/// <summary>
		/// Resolves a ProgID to its CLSID and returns an HRESULT, which is negative on failure.
		/// </summary>
		[DllImport("ole32", EntryPoint = "CLSIDFromProgIDEx")]
		private static extern int CLSIDFromProgIDEx([MarshalAs(UnmanagedType.LPWStr)] string progId, out Guid clsid);

		/// <summary>
		/// Looks up a running COM instance by CLSID and returns an HRESULT, which is negative when
		/// no instance is registered.
		/// </summary>
		[DllImport("oleaut32", EntryPoint = "GetActiveObject")]
		private static extern int GetActiveObjectByClsid([MarshalAs(UnmanagedType.LPStruct)] Guid clsid, IntPtr reserved, [MarshalAs(UnmanagedType.IUnknown)] out object unknown);

		/// <summary>
		/// Runs once per process before the first use of Connect, so a LinkServer exists even
		/// before ServerStart checks for one.
		/// </summary>
		static Connect()
		{
			if (Connect.server == null)
			{
				Connect.server = new LinkServer();
				Logger.Log("ServerStart");
			}
		}

		/// <summary>
		/// Resolves the ProgID in two steps, CLSID first and then the running instance. With
		/// throwOnError false, either failing HRESULT yields null; for example, asking for
		/// "Excel.Application" with no Excel running returns null instead of throwing.
		/// </summary>
		public static object GetActiveObject(string progId, bool throwOnError = false)
		{
			if (progId == null)
			{
				throw new ArgumentNullException("progId");
			}
			int hr = Connect.CLSIDFromProgIDEx(progId, out Guid guid);
			if (hr < 0)
			{
				if (throwOnError)
				{
					Marshal.ThrowExceptionForHR(hr);
				}
				return null;
			}
			object activeObject;
			hr = Connect.GetActiveObjectByClsid(guid, IntPtr.Zero, out activeObject);
			if (hr < 0)
			{
				if (throwOnError)
				{
					Marshal.ThrowExceptionForHR(hr);
				}
				return null;
			}
			return activeObject;
		}

		public static NamedPipeClientStream pipeClient { get; set; } = null;

		public static bool IsTimerStarted { get; set; }

		public static bool IsClientConnected { get; set; }

		/// <summary>
		/// Excel calls this once before any topic connects. It stores this instance in oThis so the
		/// static feed and calculation handlers can reach RtdRecoveryMap and the timer, connects to
		/// Excel, starts the refresh timer and returns 1 to report success.
		/// </summary>
		public int ServerStart(IRTDUpdateEvent callback)
		{
			Logger.Log("ServerStart");
			Connect.oThis = this;
			this.m_callback = callback;
			Connect.StartConnection();
			this.m_callback.HeartbeatInterval = 15;
			this.StartTimer();
			Connect.IsTimerStarted = true;
			if (Connect.server == null)
			{
				Connect.server = new LinkServer();
			}
			return 1;
		}

		/// <summary>
		/// UpdateNotify makes Excel call RefreshData, which collects whatever is in _dirtyTopics.
		/// </summary>
		public void Update()
		{
			this.m_callback.UpdateNotify();
		}

		public void StartTimer()
		{
			// The first tick runs at once and then every 1000 ms on a thread-pool thread. This is
			// not Excel's thread, which is why cell writes elsewhere go through the dispatcher.
			this._timer = new Timer(this.timer_tick, null, 0, 1000);
			Connect.IsTimerStarted = true;
		}

		/// <summary>
		/// topicInfo is not used here; the exchange, symbol and field are attached later through
		/// SetTopic.
		/// </summary>
		public Connect.Topic CreateTopic(int topicId, IList<string> topicInfo)
		{
			return new NorenFeedRTDTopic(this, topicId);
		}

		/// <summary>
		/// Excel's entry point for a new RTD cell. The COM string array is copied into a list, and
		/// the list must hold at least the key and the field. Fewer than two strings throw at
		/// list[1], and that exception, like any other, is caught here and the cell gets "-1".
		/// iCount counts the topics Excel has connected.
		/// </summary>
		public object ConnectData(int topicId, ref Array strings, ref bool newValues)
		{
			object result;
			try
			{
				List<string> list = new List<string>(strings.Length);
				for (int i = 0; i < strings.Length; i++)
				{
					string item = (string)strings.GetValue(i);
					list.Add(item);
				}
				string key = list[0];
				string field = list[1];
				Connect.Topic topic = this.CreateTopic(topicId, list);
				this.iCount++;
				result = this.ConnectData(topic, list, ref newValues);
			}
			catch (Exception ex)
			{
				Logger.Log("ConnectData =" + ex.ToString());
				result = "-1";
			}
			return result;
		}

		/// <summary>
		/// Parses the key by the '^' delimiter: "ABC^NSE" gives symbol "ABC" and exchange "NSE". A
		/// key with no delimiter returns the parameter-error text before anything is registered.
		/// </summary>
		public object ConnectData(Connect.Topic topic, IList<string> topicInfo, ref bool newValues)
		{
			try
			{
				string exch = string.Empty;
				string symbol = string.Empty;
				string field = string.Empty;
				NorenFeedRTDTopic norenFeedRTDTopic = (NorenFeedRTDTopic)topic;
				string key = topicInfo[0];
				field = topicInfo[1];
				string[] parts = key.Split(Connect.COZY_DISPLAY_DELIMETER);
				if (parts.Length > 1)
				{
					symbol = parts[0];
					exch = parts[1];
				}
				else
				{
					return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "Parameter error";
				}
				// mapEvleriaLinkDataTemp holds keys waiting to be sent after Excel's next
				// calculation; SendDataToNamedPipeServer drains it.
				if (!Connect.mapEvleriaLinkData.ContainsKey(key))
				{
					Connect.mapEvleriaLinkData.Add(key, 0);
					Connect.mapEvleriaLinkDataTemp.Add(key, 0);
				}
				if (norenFeedRTDTopic.SetTopic(exch, symbol, field))
				{
					// The first topic on a key creates its list and sends the subscription. Later
					// topics on the same key join the list and at once receive the last feed item
					// stored in RtdRecoveryMap, since no new subscription is sent for them.
					if (!Connect.mapSymbolTopics.ContainsKey(key))
					{
						List<NorenFeedRTDTopic> newTopics = new List<NorenFeedRTDTopic>();
						newTopics.Add(norenFeedRTDTopic);
						Connect.mapSymbolTopics.TryAdd(key, newTopics);
						this.SendDataToServer(key);
					}
					else
					{
						List<NorenFeedRTDTopic> topics = Connect.mapSymbolTopics[key];
						topics.Add(norenFeedRTDTopic);
						Connect.mapSymbolTopics[key] = topics;
						this.UpdaterecoveryValue(key);
					}
				}
				this.bDisplayError = false;
			}
			catch (Exception ex)
			{
				// bDisplayError limits the message box to one showing until a call succeeds and
				// resets the flag.
				if (!this.bDisplayError)
				{
					MessageBox.Show("Query format error. Please try again with proper syntax" + ex.Message);
					this.bDisplayError = true;
				}
				Logger.Log("ConnectData error=" + ex.ToString());
			}
			return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "Parameter error";
		}

		/// <summary>
		/// Finds the topic by id across every key's list, a linear search over all connected
		/// topics, and does nothing if no topic carries that id.
		/// </summary>
		public void DisconnectData(int topicId)
		{
			this.iCount--;
			NorenFeedRTDTopic norenFeedRTDTopic = Connect.mapSymbolTopics.Values.SelectMany(x => x).FirstOrDefault(t => t.TopicId == topicId);
			if (norenFeedRTDTopic != null)
			{
				this.DisconnectData(norenFeedRTDTopic);
			}
		}

		/// <summary>
		/// Hands Excel a 2 x N array, with topic ids in row 0 and values in row 1. With dirty
		/// topics 7 and 9, topicCount becomes 2, values[0,0] is 7 and values[1,0] is topic 7's
		/// value.
		/// </summary>
		public Array RefreshData(ref int topicCount)
		{
			Dictionary<Connect.Topic, object> dirtyTopics = Connect._dirtyTopics;
			Array result;
			try
			{
				Dictionary<Connect.Topic, object> freshTopics = new Dictionary<Connect.Topic, object>();
				// The dictionary is swapped rather than copied under oLock. An UpdateValue
				// arriving after the swap lands in the fresh dictionary and is reported on the
				// next refresh.
				lock (this.oLock)
				{
					dirtyTopics = Connect._dirtyTopics;
					Connect._dirtyTopics = freshTopics;
				}
				Dictionary<Connect.Topic, object>.KeyCollection keys = dirtyTopics.Keys;
				topicCount = keys.Count;
				object[,] values = new object[2, topicCount];
				int index = 0;
				foreach (Connect.Topic topic in keys)
				{
					values[0, index] = topic.TopicId;
					values[1, index] = topic.Value;
					index++;
				}
				result = values;
			}
			catch (Exception ex)
			{
				Logger.Log("RefreshData" + ex.ToString());
				// On failure the result is the character array of "-1", not a 2 x N array.
				result = "-1".ToArray();
			}
			return result;
		}

		/// <summary>
		/// Returning 1 tells Excel the server is still alive.
		/// </summary>
		public virtual int Heartbeat()
		{
			return 1;
		}

		/// <summary>
		/// Rebuilds the symbol^exch key from the topic's fields and removes the topic from that
		/// key's list. When the list is empty, the key leaves both link maps, "exch|symbol#" is
		/// sent, and then the key is removed from mapSymbolTopics. Every exception is swallowed,
		/// including a missing key.
		/// </summary>
		protected void DisconnectData(Connect.Topic topic)
		{
			try
			{
				NorenFeedRTDTopic norenFeedRTDTopic = (NorenFeedRTDTopic)topic;
				string key = norenFeedRTDTopic._symbol + Connect.COZY_DISPLAY_DELIMETER + norenFeedRTDTopic._exch;
				List<NorenFeedRTDTopic> topics = Connect.mapSymbolTopics[key];
				if (topics != null)
				{
					if (topics.Contains(norenFeedRTDTopic))
					{
						topics.Remove(norenFeedRTDTopic);
					}
				}
				if (topics.Count == 0)
				{
					if (Connect.mapEvleriaLinkData.ContainsKey(key))
					{
						Connect.mapEvleriaLinkData.Remove(key);
					}
					if (Connect.mapEvleriaLinkDataTemp.ContainsKey(key))
					{
						Connect.mapEvleriaLinkDataTemp.Remove(key);
					}
					string content = norenFeedRTDTopic._exch + "|" + norenFeedRTDTopic._symbol + "#";
					Connect._client.SendMessage(content);
					Connect.mapSymbolTopics.TryRemove(key, out topics);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Iterates over a ToArray snapshot so keys added or removed during the tick do not break
		/// enumeration. Each topic pushes its current _value again, which puts it in _dirtyTopics
		/// even if the value has not changed. An InvalidOperationException is logged per topic,
		/// while other errors are logged once per key until a later success clears bDisplayError.
		/// </summary>
		public void timer_tick(object sender)
		{
			try
			{
				foreach (KeyValuePair<string, List<NorenFeedRTDTopic>> keyValuePair in Connect.mapSymbolTopics.ToArray())
				{
					try
					{
						foreach (NorenFeedRTDTopic norenFeedRTDTopic in keyValuePair.Value)
						{
							try
							{
								norenFeedRTDTopic.UpdateValue(norenFeedRTDTopic._value);
							}
							catch (InvalidOperationException ex)
							{
								Logger.Log("timer_tick data is not yet available due to:" + norenFeedRTDTopic._symbol + ":" + norenFeedRTDTopic._exch + ":" + ex.Message);
							}
						}
						this.m_callback.UpdateNotify();
						this.bDisplayError = false;
					}
					catch (Exception ex2)
					{
						if (!this.bDisplayError)
						{
							this.bDisplayError = true;
							Logger.Log("timer_tick" + ex2.ToString());
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Acts only while the timer exists, so a second call does nothing. The unsubscribe
		/// messages go out before mapSymbolTopics is cleared, because ClearTopicOnExcelClose reads
		/// its keys.
		/// </summary>
		public void ServerTerminate()
		{
			if (this._timer != null)
			{
				Logger.Log("ServerTerminate");
				Connect.IsTimerStarted = false;
				this._timer.Dispose();
				this._timer = null;
				this.ClearTopicOnExcelClose();
				Connect.mapSymbolTopics.Clear();
				Connect._dirtyTopics.Clear();
				Connect.mapEvleriaLinkData.Clear();
				Connect.mapEvleriaLinkDataTemp.Clear();
			}
		}

		public void ClearTopicOnExcelClose()
		{
			foreach (string key in Connect.mapSymbolTopics.Keys.ToArray())
			{
				try
				{
					// For the key "ABC^NSE" this sends "NSE|ABC#". A failure is logged and the
					// loop goes on to the next key.
					string[] parts = key.Split(Connect.COZY_DISPLAY_DELIMETER);
					string content = parts[1] + "|" + parts[0] + "#";
					Connect._client.SendMessage(content);
				}
				catch (Exception ex)
				{
					Logger.Log("ClearTopicOnExcelCloseError" + ex.ToString());
				}
			}
		}

		/// <summary>
		/// Captures the dispatcher of the calling thread, which later runs every cell write. Login
		/// starts on a background task, and the 300 ms sleep gives it a head start before the Excel
		/// instance is looked up.
		/// </summary>
		public static int StartConnection(bool bIsVar = false)
		{
			int result;
			try
			{
				NorenXLStores.dispatcher = Dispatcher.CurrentDispatcher;
				Task.Factory.StartNew(delegate
				{
					LoginHelperProvider.getDefaultLoginHelper().EvleriaLogin();
				});
				Thread.Sleep(300);
				if (Connect.IsExcelRunning())
				{
					Logger.Log("IsExcelAppRunning");
				}
				else if (Connect.IsDevExpressApp())
				{
					Logger.Log("IsDevExpressApp");
				}
				Connect.app = (Connect.GetActiveObject("Excel.Application", false) as Microsoft.Office.Interop.Excel.Application);
				if (Connect.app != null)
				{
					string version = Connect.app.Version;
					Logger.Log("ExcelVer" + version);
				}
				// If no Excel instance was found, app is null here. The resulting exception is
				// caught below and the method returns 0.
				Connect.RegisterEvents();
				result = 1;
			}
			catch (Exception ex)
			{
				Logger.Log("StartConnection error=" + ex.ToString());
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Deserializes one feed message. An insert item writes an RTD formula into its workbook.
		/// Any other item refreshes topics only if its symbol^exchange key is currently linked. In
		/// both cases the item is kept as the latest value for its key.
		/// </summary>
		public static void ClientMessageReceivedHandler(object sender, ClientMessageReceivedEventArgs args)
		{
			XLLinkItem xllinkItem = NorenXLStores.ProtoDeSerializer<XLLinkItem>(args.Message);
			if (xllinkItem != null)
			{
				if (xllinkItem.IsInsert)
				{
					Connect.xlWorkBook = Connect.GetWorkBook(xllinkItem.FilePath);
					Connect.InsertScripToExcel(xllinkItem);
				}
				else if (Connect.mapEvleriaLinkData.ContainsKey(xllinkItem.Trading_Symbol + Connect.COZY_DISPLAY_DELIMETER + xllinkItem.Exchange))
				{
					Logger.Log("ClientMessageReceivedHandler->0" + xllinkItem.Trading_Symbol + "^" + xllinkItem.Exchange + " BidPrice1:" + xllinkItem.BidPrice1.ToString() + " BidQty1=" + xllinkItem.BidQty1.ToString() + " AskPrice1 = " + xllinkItem.AskPrice1.ToString() + " AskQty1=" + xllinkItem.AskQty1.ToString());
					Connect.UpdateScripInExcel(xllinkItem);
				}
				// The recovery map is keyed as exch|symbol, the reverse of the topic key's order
				// and with a different delimiter.
				string key = xllinkItem.Exchange + "|" + xllinkItem.Trading_Symbol;
				if (!Connect.oThis.RtdRecoveryMap.ContainsKey(key))
				{
					Connect.oThis.RtdRecoveryMap.Add(key, xllinkItem);
				}
				else
				{
					Connect.oThis.RtdRecoveryMap[key] = xllinkItem;
				}
			}
		}

		/// <summary>
		/// Converts the topic key to the recovery-map key, so "ABC^NSE" becomes "NSE|ABC", and
		/// replays the stored item if there is one.
		/// </summary>
		public void UpdaterecoveryValue(string sKey)
		{
			string[] parts = sKey.Split(Connect.COZY_DISPLAY_DELIMETER);
			string symbol = parts[0];
			string exchange = parts[1];
			XLLinkItem xllinkItem = null;
			string key = exchange + "|" + symbol;
			if (Connect.oThis.RtdRecoveryMap.ContainsKey(key))
			{
				xllinkItem = Connect.oThis.RtdRecoveryMap[key];
				if (xllinkItem != null)
				{
					Connect.UpdateScripInExcel(xllinkItem);
				}
			}
		}

		public static void AutoOpen()
		{
			object value = Connect.app.GetType().InvokeMember("CalculationInterruptKey", BindingFlags.GetProperty, null, Connect.app, null);
			value.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, value, new object[]
			{
				100
			});
			// Replaces both link maps with new empty ones. app must already be set, or the first
			// line throws.
			Connect.mapEvleriaLinkData = new Dictionary<string, int>();
			Connect.mapEvleriaLinkDataTemp = new Dictionary<string, int>();
			NorenXLStores.dispatcher = Dispatcher.CurrentDispatcher;
			Connect.RegisterEvents();
			Task.Factory.StartNew(delegate
			{
				LoginHelperProvider.getDefaultLoginHelper().EvleriaLogin();
			});
		}

		/// <summary>
		/// Scans the workbooks with Excel's 1-based index and returns the one whose FullName equals
		/// FilePath. With no match it returns the last workbook scanned, and with no workbooks it
		/// returns whatever xlWorkBook held before. xlWorkBook is reassigned as a side effect.
		/// </summary>
		public static Workbook GetWorkBook(string FilePath)
		{
			Connect.excelApplication = (Microsoft.Office.Interop.Excel.Application)Connect.GetActiveObject("Excel.Application", false);
			for (int i = 1; i <= Connect.excelApplication.Workbooks.Count; i++)
			{
				Connect.xlWorkBook = Connect.excelApplication.Workbooks[i];
				if (Connect.xlWorkBook != null && Connect.xlWorkBook.FullName == FilePath)
				{
					return Connect.xlWorkBook;
				}
			}
			return Connect.xlWorkBook;
		}

		/// <summary>
		/// Stores the item on every topic under its key, then writes the LTP as plain text into
		/// RowIndex and ColIndex of the active sheet on the dispatcher's thread. The cell write is
		/// skipped when no workbook is set.
		/// </summary>
		public static void UpdateScripInExcel(XLLinkItem Scripdetails)
		{
			if (Connect.mapSymbolTopics.TryGetValue(Scripdetails.Trading_Symbol + Connect.COZY_DISPLAY_DELIMETER + Scripdetails.Exchange, out List<NorenFeedRTDTopic> topics))
			{
				foreach (NorenFeedRTDTopic topic in topics)
				{
					topic.SetValue(Scripdetails);
				}
			}
			NorenXLStores.dispatcher.InvokeAsync(delegate
			{
				if (Connect.xlWorkBook == null)
				{
					return;
				}
				Microsoft.Office.Interop.Excel.Worksheet worksheet = (Microsoft.Office.Interop.Excel.Worksheet)Connect.xlWorkBook.ActiveSheet;
				Microsoft.Office.Interop.Excel.Range cell = (Microsoft.Office.Interop.Excel.Range)worksheet.Cells[Scripdetails.RowIndex, Scripdetails.ColIndex];
				cell.Formula = Scripdetails.LTP.ToString();
				Logger.Log("SentDataToExcel " + Scripdetails.Exchange + "," + Scripdetails.Trading_Symbol + ",Value:" + Scripdetails.LTP.ToString());
			});
		}

		public static void InsertScripToExcel(XLLinkItem Scripdetails)
		{
			NorenXLStores.dispatcher.InvokeAsync(delegate
			{
				Microsoft.Office.Interop.Excel.Worksheet worksheet = (Microsoft.Office.Interop.Excel.Worksheet)Connect.xlWorkBook.ActiveSheet;
				Microsoft.Office.Interop.Excel.Range cell = (Microsoft.Office.Interop.Excel.Range)worksheet.Cells[Scripdetails.RowIndex, Scripdetails.ColIndex];
				// For symbol ABC on NSE this writes =RTD("MelleNix.Connect",,"ABC^NSE","LTP"),
				// which leads Excel to call ConnectData with that key and field.
				cell.Formula = "=RTD(\"" + Connect.ServerProgId + "\",,\"" + Scripdetails.Trading_Symbol + Connect.COZY_DISPLAY_DELIMETER + Scripdetails.Exchange + "\",\"LTP\")";
			});
		}

		public static bool IsExcelRunning()
		{
			bool result;
			try
			{
				object activeObject = Connect.GetActiveObject("Excel.Application", false);
				result = (activeObject is Microsoft.Office.Interop.Excel.Application);
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}

		public static bool IsDevExpressApp()
		{
			return true;
		}

		/// <summary>
		/// Each call adds one more AfterCalculate handler.
		/// </summary>
		public static void RegisterEvents()
		{
			Connect.app.AfterCalculate += new AppEvents_AfterCalculateEventHandler(Connect.App_AfterCalculate);
		}

		public static void App_AfterCalculate()
		{
			Connect.SendDataToNamedPipeServer();
		}

		/// <summary>
		/// Restarts the timer if it was stopped, then sends exch|symbol for each pending key. Keys
		/// with an empty part, or whose exchange equals the symbol, are skipped. The pending set is
		/// cleared afterwards, skipped keys included.
		/// </summary>
		public static void SendDataToNamedPipeServer()
		{
			string exch = string.Empty;
			string symbol = string.Empty;
			if (!Connect.IsTimerStarted)
			{
				Connect.oThis.StartTimer();
				Connect.IsTimerStarted = true;
			}
			foreach (KeyValuePair<string, int> keyValuePair in Connect.mapEvleriaLinkDataTemp)
			{
				string[] parts = keyValuePair.Key.Split(Connect.COZY_DISPLAY_DELIMETER);
				symbol = parts[0];
				exch = parts[1];
				if (!string.IsNullOrEmpty(exch) && !string.IsNullOrEmpty(symbol))
				{
					string content = exch + "|" + symbol;
					if (exch != symbol && !string.IsNullOrWhiteSpace(content))
					{
						Connect._client.SendMessage(content);
					}
				}
			}
			Connect.mapEvleriaLinkDataTemp.Clear();
		}

		/// <summary>
		/// Applies the same checks as SendDataToNamedPipeServer to one key: "ABC^NSE" sends
		/// "NSE|ABC". A key without '^' throws at parts[1], which ConnectData avoids by checking
		/// the split first.
		/// </summary>
		public void SendDataToServer(string sKey)
		{
			string[] parts = sKey.Split(Connect.COZY_DISPLAY_DELIMETER);
			string symbol = parts[0];
			string exch = parts[1];
			if (!string.IsNullOrEmpty(exch) && !string.IsNullOrEmpty(symbol))
			{
				string content = exch + "|" + symbol;
				if (exch != symbol && !string.IsNullOrWhiteSpace(content))
				{
					Connect._client.SendMessage(content);
				}
			}
		}

		/// <summary>
		/// Connects with a timeout of timeOut milliseconds if needed, then writes the content as
		/// UTF-8 and flushes. A timeout is swallowed, so the message is dropped without notice.
		/// </summary>
		public static async Task Send(string content, int timeOut = 30000)
		{
			try
			{
				if (!Connect.pipeClient.IsConnected)
				{
					Connect.pipeClient.Connect(timeOut);
				}
				if (Connect.pipeClient.IsConnected)
				{
					byte[] bytes = Encoding.UTF8.GetBytes(content);
					await Connect.pipeClient.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
					await Connect.pipeClient.FlushAsync();
				}
			}
			catch (TimeoutException)
			{
			}
		}

		/// <summary>
		/// Separates symbol from exchange in topic keys, symbol first.
		/// </summary>
		public const char COZY_DISPLAY_DELIMETER = '^';

		public const string ServerProgId = "MelleNix.Connect";

		public const string PIPE_NAME = ".";

		public IRTDUpdateEvent m_callback;

		/// <summary>
		/// Filled by Topic.UpdateValue and swapped out by RefreshData, both under oLock.
		/// </summary>
		public static Dictionary<Connect.Topic, object> _dirtyTopics = new Dictionary<Connect.Topic, object>();

		public object oLock = new object();

		public bool bDisplayError = false;

		/// <summary>
		/// Keys with at least one linked topic. Feed items for other keys do not update any cells.
		/// </summary>
		public static Dictionary<string, int> mapEvleriaLinkData = new Dictionary<string, int>();

		public static Dictionary<string, int> mapEvleriaLinkDataTemp = new Dictionary<string, int>();

		public static readonly CancellationToken _cancel;

		public static readonly CancellationTokenSource _cancelSource;

		public static Microsoft.Office.Interop.Excel.Application app;

		public static PipeClient _client;

		public static long iRow = 0L;

		public static Workbook xlWorkBook = null;

		public static Worksheet xlWorkSheet = null;

		public static Microsoft.Office.Interop.Excel.Application excelApplication = null;

		public static LinkServer server = null;

		/// <summary>
		/// Latest feed item per exch|symbol key, replayed to topics that join a key already
		/// subscribed.
		/// </summary>
		public Dictionary<string, XLLinkItem> RtdRecoveryMap = new Dictionary<string, XLLinkItem>();

		public static string strPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MelleNix.txt";

		public Timer _timer;

		/// <summary>
		/// Topics grouped by symbol^exch key. The dictionary is concurrent, but each List inside it
		/// is a plain list.
		/// </summary>
		public static ConcurrentDictionary<string, List<NorenFeedRTDTopic>> mapSymbolTopics = new ConcurrentDictionary<string, List<NorenFeedRTDTopic>>();

		public int iCount = 0;

		public static int iOrdNotify = 0;

		public Hashtable mapScripList = new Hashtable();

		/// <summary>
		/// Set by ServerStart so static handlers can reach instance state.
		/// </summary>
		public static Connect oThis;

		/// <summary>
		/// Holds an Excel topic id and its last value. UpdateValue stores the processed value and
		/// marks the topic dirty under the owning server's oLock, which is the lock RefreshData
		/// takes.
		/// </summary>
		public class Topic
		{
			[Obsolete("Due to recent Excel updates, can no longer cause Topic update without changing value")]
			protected internal Topic(Connect server, int topicId)
			{
				this.m_server = server;
				this.m_topicId = topicId;
			}

			protected internal Topic(Connect server, int topicId, object initialValue)
			{
				this.m_server = server;
				this.m_topicId = topicId;
				this.m_value = initialValue;
			}

			public Connect Server
			{
				get
				{
					return this.m_server;
				}
			}

			public int TopicId
			{
				get
				{
					return this.m_topicId;
				}
			}

			public object Value
			{
				get
				{
					return this.m_value;
				}
			}

			public void UpdateValue(object value)
			{
				lock (this.m_server.oLock)
				{
					this.m_value = this.ProcessOutput(value);
					Connect._dirtyTopics[this] = this.m_value;
				}
			}

			/// <summary>
			/// Strings longer than 255 characters are cut, so a 300-character string keeps its
			/// first 255.
			/// </summary>
			private object ProcessOutput(object value)
			{
				string text = value as string;
				if (text != null && text.Length > 255)
				{
					value = text.Substring(0, 255);
				}
				return value;
			}

			public event EventHandler Disconnected;

			/// <summary>
			/// Raises Disconnected with empty arguments when there are subscribers.
			/// </summary>
			protected internal virtual void OnDisconnected()
			{
				EventHandler eventHandler = this.Disconnected;
				if (eventHandler != null)
				{
					eventHandler(this, EventArgs.Empty);
				}
			}

			private readonly Connect m_server;

			private readonly int m_topicId;

			private object m_value;
		}
	}

	/// <summary>
	/// Has no behaviour beyond logging once, when the type is first used.
	/// </summary>
	public class LinkServer
	{
		public static int bIsConnected;

		static LinkServer()
		{
			Logger.Log("ServerStart");
		}

		public LinkServer()
		{
		}
	}
}
