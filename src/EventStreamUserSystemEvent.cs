/*
 * Builds a "client_statistics_hardware" event describing the device. The constructor passes that
 * name to the base class and copies sixteen hardware, OS and screen values into serialized fields.
 * All values are gathered by the caller; nothing is read or computed here.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamUserSystemEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected int						cpu_count;
	[SerializeField]
	protected string					cpu_type;
	[SerializeField]
	protected string					device_language;
	[SerializeField]
	protected string					device_type;
	[SerializeField]
	protected string					device_model;
	/// <summary>
	/// DPI is the only float field in these events. It is copied without rounding.
	/// </summary>
	[SerializeField]
	protected float						dpi;
	[SerializeField]
	protected string					graph_dev_name;
	[SerializeField]
	protected int						graph_mem_size;
	[SerializeField]
	protected string					graph_ven_name;
	[SerializeField]
	protected string					os;
	[SerializeField]
	protected string					os_language;
	/// <summary>
	/// Height is declared and taken before width, the reverse of the usual width-by-height order.
	/// Callers must pass height first.
	/// </summary>
	[SerializeField]
	protected int						screen_res_h;
	[SerializeField]
	protected int						screen_res_w;
	[SerializeField]
	protected int						shader_model;
	[SerializeField]
	protected int						sys_mem;
	[SerializeField]
	protected string					unity_version;

	/// <summary>
	/// The arguments map in field order from CPU count to engine version. Memory sizes are ints
	/// whose units are whatever the caller supplies. For example, nScreenResH = 1920 and
	/// nScreenResW = 1080 describe a portrait screen.
	/// </summary>
	public EventStreamUserSystemEvent ( int nCpuCount, string sCpuType, string sDeviceLanguage, string sDeviceType, string sDeviceModel, float fDpi, string sGraphDevName, int nGraphMemSize, string sGraphVenName, string sOs, string sOsLanguage, int nScreenResH, int nScreenResW, int nShaderModel, int nSysMem, string sUnityVersion ) : base("client_statistics_hardware")
	{
		cpu_count = nCpuCount;
		cpu_type = sCpuType;
		device_language = sDeviceLanguage;
		device_type = sDeviceType;
		device_model = sDeviceModel;
		dpi = fDpi;
		graph_dev_name = sGraphDevName;
		graph_mem_size = nGraphMemSize;
		graph_ven_name = sGraphVenName;
		os = sOs;
		os_language = sOsLanguage;
		screen_res_h = nScreenResH;
		screen_res_w = nScreenResW;
		shader_model = nShaderModel;
		sys_mem = nSysMem;
		unity_version = sUnityVersion;
	}
}
