/*
 * Declares data-contract classes whose fields match JSON replies by member name, covering workers,
 * devices, fan and overclock data, limits, info and plain results, so a DataContract JSON
 * serializer can fill them. Most are bare field holders. The memory-timing class uses reflection
 * over its public fields to tell whether any timing is present and to render the present ones as
 * text. The limits class prints itself as a tab-separated table, and cpudevice logs each CPU it is
 * built for.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Timers;

namespace watchdog2
{
	[DataContract]
	class worker
	{
		[DataMember]
		internal int worker_id;
		[DataMember]
		internal int device_id;
		[DataMember]
		internal string device_uuid;
		[DataMember]
		internal algorithm[] algorithms;

	}
	[DataContract]
	class http_workers
	{
		[DataMember]
		internal string error;
		[DataMember]
		internal int id;
		[DataMember]
		internal worker[] workers;
		[DataMember]
		internal long[] share_times;
	}
	[DataContract]
	class device_kt
	{
		[DataMember]
		internal int avg;
		[DataMember]
		internal int max;
		[DataMember]
		internal int min;
		[DataMember]
		internal int umed;
	}
	[DataContract]
	class fandata
	{
		[DataMember]
		internal int current_level;
		[DataMember]
		internal int current_rpm;
		[DataMember]
		internal bool is_auto;
		[DataMember]
		internal int max_level;
		[DataMember]
		internal int min_level;
		[DataMember]
		internal int max_rpm;
	}
	[DataContract]
	class device_ocdata_uvolt
	{
		[DataMember]
		internal int max_clock;
		[DataMember]
		internal int max_mV;
		[DataMember]
		internal int clock;
		[DataMember]
		internal int mV;
	}
	[DataContract]
	class device_ocdata_memory_timings
	{
		/// <summary>
		/// Timings are typed object rather than int so that a key absent from the JSON leaves the
		/// field null, which both methods below treat as "not set".
		/// </summary>
		[DataMember]
		public object RC;
		[DataMember]
		public object RFC;
		[DataMember]
		public object RAS;
		[DataMember]
		public object RP;
		[DataMember]
		public object CFG0_R0;
		[DataMember]
		public object CL;
		[DataMember]
		public object WL;
		[DataMember]
		public object RD_RCD;
		[DataMember]
		public object WR_RCD;
		[DataMember]
		public object CFG1_R0;
		[DataMember]
		public object RPRE;
		[DataMember]
		public object WPRE;
		[DataMember]
		public object CDLR;
		[DataMember]
		public object WR;
		[DataMember]
		public object W2R_BUS;
		[DataMember]
		public object R2W_BUS;
		[DataMember]
		public object PDEX;
		[DataMember]
		public object PDEN2PDEX;
		[DataMember]
		public object FAW;
		[DataMember]
		public object AOND;
		[DataMember]
		public object CCDL;
		[DataMember]
		public object CCDS;
		[DataMember]
		public object REFRESH_LO;
		[DataMember]
		public object REFRESH;
		[DataMember]
		public object RRD;
		[DataMember]
		public object DELAY0;
		[DataMember]
		public object CFG4_R0;
		[DataMember]
		public object ADR_MIN;
		[DataMember]
		public object CFG5_R0;
		[DataMember]
		public object WRCRC;
		[DataMember]
		public object CFG5_R1;
		[DataMember]
		public object OFFSET0;
		[DataMember]
		public object DELAY0_MSB;
		[DataMember]
		public object OFFSET1;
		[DataMember]
		public object OFFSET2;
		[DataMember]
		public object DELAY01;
		/// <summary>
		/// Only the timing members are public instance fields here, so the reflection scan covers
		/// exactly them; it stops at the first non-null and returns false when every timing is
		/// null.
		/// </summary>
		public bool IsAnySet()
		{
			foreach (var field in GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
			{
				if (field.GetValue(this) != null)
					return true;
			}
			return false;
		}
		public string GetSetString()
		{
			string ret = "";
			foreach (var field in GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
			{
				var value = field.GetValue(this);
				if (value != null)
				{

					// Convert.ToInt32 throws for values it cannot turn into an int, such as
					// non-numeric text or a number out of range; the empty catch then skips that
					// field, so one bad value never aborts the whole string.
					try
					{
						int val = Convert.ToInt32(value);
						// Every entry starts with a comma, so a non-empty result also starts with
						// one: RC holding 12 and CL holding 16, all others null, yields
						// ,"RC=12","CL=16" with entries in the order reflection returns the
						// fields; if nothing converts the result is "".
						ret += ",\"" + field.Name;
						ret += "=" + val.ToString() + "\"";
					}
					catch
					{

					}

				}
			}
			return ret;
		}
	}
	[DataContract]
	public class device_oc_limits
	{
		[DataMember]
		public int core_delta_min;
		[DataMember]
		public int core_delta_max;
		[DataMember]
		public int vram_delta_min;
		[DataMember]
		public int vram_delta_max;
		[DataMember]
		public int tdp_min;
		[DataMember]
		public int tdp_max;
		/// <summary>
		/// Builds three CRLF-separated rows after a leading CRLF, with columns in the order TDP,
		/// CoreDelta, VRamDelta, which differs from the field declaration order.
		/// </summary>
		public string CustomToString()
		{
			return "\r\n" +
				"Limits" + "\t\t" + "TDP" + "\t\t" + "CoreDelta" + "\t\t" + "VRamDelta" + "\r\n" +
				"Min:" + "\t\t" + tdp_min.ToString() + "\t\t" + core_delta_min.ToString() + "\t\t" + vram_delta_min.ToString() + "\r\n" +
				 "Max:" + "\t\t" + tdp_max.ToString() + "\t\t" + core_delta_max.ToString() + "\t\t" + vram_delta_max.ToString();
		}



	}


	/// <summary>
	/// A device in the miner's replies; nothing reads its members yet.
	/// </summary>
	[DataContract]
	class device
	{
	}
	[DataContract]
	class http_device
	{
		[DataMember]
		internal string error;
		[DataMember]
		internal int id;
		[DataMember]
		internal device device;

	}
	[DataContract]
	class http_devices
	{
		[DataMember]
		internal string error;
		[DataMember]
		internal int id;
		[DataMember]
		internal device[] devices;

	}
	[DataContract]
	class alldevice
	{
		/// <summary>
		/// The JSON key "class" is a C# keyword, so Name maps it onto _class.
		/// </summary>
		[DataMember(Name = "class")]
		internal int _class;
		[DataMember]
		internal string name;
		[DataMember]
		internal bool is_mineable;
	}
	[DataContract]
	class http_alldevices
	{
		[DataMember]
		internal string error;
		[DataMember]
		internal int id;
		[DataMember]
		internal int memory_mb;
		[DataMember]
		internal bool memory_enough;
		[DataMember]
		internal alldevice[] devices;

	}
	[DataContract]
	class http_result
	{
		[DataMember]
		internal string error;
		[DataMember]
		internal int id;
	}
	[DataContract]
	class http_info
	{
		[DataMember]
		internal string error;
		[DataMember]
		internal int id;
		[DataMember]
		internal double cpu_load;
		[DataMember]
		internal UInt64 uptime_seconds;
	}		

	public class cpudevice
	{
		public string _name;
		public UInt64 _speed;
		public int _id;
		public cpudevice(int id,string name)
		{
			// Speed starts at zero; nothing in this constructor measures it.
			_speed = 0;
			_id = id;
			// Only trailing space characters are stripped, not tabs or leading spaces; a null name
			// throws here before anything is logged.
			_name = name.TrimEnd(' ');
			Logger.LogEvent(Logger.SeverityLevel.INFO, "watchdog", "Found minable CPU: " + _name);
		}
	}

}
