// Stand-in for WMI (System.Management), which is a Windows service and throws under Mono.
// Only the members eqCOMM calls. Its instances are the COMn entries of the working folder: a
// COMn link (the virtual port) with COMn.id beside it, whose first line is the PnP device id and
// second line the device name. Win32_PnPEntity and Win32_SerialPort are served; event watchers
// poll every WITHIN seconds on a background thread.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
	public enum ImpersonationLevel { Default, Impersonate }
	public enum AuthenticationLevel { Default }

	public class ConnectionOptions
	{
		public ImpersonationLevel Impersonation { get; set; }
		public AuthenticationLevel Authentication { get; set; }
		public bool EnablePrivileges { get; set; }
	}

	public class ManagementPath
	{
		public ManagementPath(string path) { Path = path; }
		public string Path { get; set; }
	}

	public class ManagementScope
	{
		public ManagementPath Path { get; set; }
		public ConnectionOptions Options { get; set; }
		public void Connect() { }
	}

	public class ObjectQuery
	{
		public ObjectQuery(string query) { QueryString = query; }
		public string QueryString { get; set; }

		/// <summary>The WMI class a query names, after FROM or ISA.</summary>
		internal string ClassName
		{
			get
			{
				var m = Regex.Match(QueryString, @"(?:ISA\s+'|FROM\s+)(Win32_\w+)", RegexOptions.IgnoreCase);
				return m.Success ? m.Groups[1].Value : "";
			}
		}
	}

	public class EventQuery : ObjectQuery
	{
		public EventQuery(string query) : base(query) { }
	}

	public class WqlEventQuery : EventQuery
	{
		public WqlEventQuery(string query) : base(query) { }
	}

	public class PropertyData
	{
		internal PropertyData(string name, object value) { Name = name; Value = value; }
		public string Name { get; }
		public object Value { get; }
	}

	public class ManagementBaseObject
	{
		private readonly List<PropertyData> props = new List<PropertyData>();

		internal ManagementBaseObject(params object[] nameValues)
		{
			for (int i = 0; i + 1 < nameValues.Length; i += 2)
				props.Add(new PropertyData((string)nameValues[i], nameValues[i + 1]));
		}

		public IEnumerable<PropertyData> Properties => props;

		public object this[string name] => GetPropertyValue(name);

		public object GetPropertyValue(string name)
		{
			return props.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
		}

		/// <summary>The instances of a class, read from the COMn entries of the working folder.</summary>
		internal static List<ManagementObject> Instances(string className)
		{
			var list = new List<ManagementObject>();
			foreach (string idFile in Directory.GetFiles(Directory.GetCurrentDirectory(), "COM*.id"))
			{
				string port = Path.GetFileNameWithoutExtension(idFile);
				if (!File.Exists(Path.Combine(Path.GetDirectoryName(idFile), port)))
					continue;
				string[] lines;
				try { lines = File.ReadAllLines(idFile); }
				catch (IOException) { continue; }
				string pnp = lines.Length > 0 ? lines[0].Trim() : "";
				string name = lines.Length > 1 ? lines[1].Trim() : port;
				if (className.Equals("Win32_SerialPort", StringComparison.OrdinalIgnoreCase))
					list.Add(new ManagementObject("DeviceID", port, "PNPDeviceID", pnp, "Name", name, "Caption", name));
				else if (className.Equals("Win32_PnPEntity", StringComparison.OrdinalIgnoreCase))
					list.Add(new ManagementObject("Caption", $"{name} ({port})", "Name", $"{name} ({port})",
						"PNPDeviceID", pnp, "DeviceID", pnp, "ConfigManagerErrorCode", 0u));
			}
			return list;
		}

		internal string Key => $"{this["DeviceID"]}|{this["PNPDeviceID"]}|{this["Caption"]}";
	}

	public class ManagementObject : ManagementBaseObject
	{
		internal ManagementObject(params object[] nameValues) : base(nameValues) { }
	}

	public class ManagementObjectCollection : IEnumerable<ManagementObject>, IDisposable
	{
		private readonly List<ManagementObject> items;
		internal ManagementObjectCollection(List<ManagementObject> list) { items = list; }
		public IEnumerator<ManagementObject> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
		public void Dispose() { }
	}

	public class ManagementObjectSearcher : IDisposable
	{
		private readonly ObjectQuery query;
		public ManagementObjectSearcher(string queryString) { query = new ObjectQuery(queryString); }
		public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) { this.query = query; }
		public ManagementObjectCollection Get() => new ManagementObjectCollection(ManagementBaseObject.Instances(query.ClassName));
		public void Dispose() { }
	}

	public class EventArrivedEventArgs : EventArgs
	{
		internal EventArrivedEventArgs(ManagementBaseObject newEvent) { NewEvent = newEvent; }
		public ManagementBaseObject NewEvent { get; }
	}

	public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

	/// <summary>
	/// Polls the instances of the class its query names every WITHIN seconds, and raises
	/// EventArrived for each one that appeared (__InstanceCreationEvent) or went
	/// (__InstanceDeletionEvent) since the last poll.
	/// </summary>
	public class ManagementEventWatcher : IDisposable
	{
		private volatile bool running;
		private Thread poller;
		public EventQuery Query { get; set; }
		public event EventArrivedEventHandler EventArrived;

		public void Start()
		{
			if (running) return;
			var m = Regex.Match(Query.QueryString, @"WITHIN\s+(\d+)", RegexOptions.IgnoreCase);
			int period = m.Success ? int.Parse(m.Groups[1].Value) * 1000 : 1000;
			bool creation = Query.QueryString.IndexOf("__InstanceCreationEvent", StringComparison.OrdinalIgnoreCase) >= 0;
			string className = Query.ClassName;
			var known = ManagementBaseObject.Instances(className).ToDictionary(o => o.Key);
			running = true;
			poller = new Thread(() =>
			{
				while (running)
				{
					Thread.Sleep(period);
					if (!running) break;
					var now = ManagementBaseObject.Instances(className).ToDictionary(o => o.Key);
					var changed = creation ? now.Where(kv => !known.ContainsKey(kv.Key)) : known.Where(kv => !now.ContainsKey(kv.Key));
					foreach (var kv in changed.ToList())
						EventArrived?.Invoke(this, new EventArrivedEventArgs(new ManagementBaseObject("TargetInstance", kv.Value)));
					known = now;
				}
			}) { IsBackground = true };
			poller.Start();
		}

		public void Stop() { running = false; }

		public void Dispose() { Stop(); }
	}
}
