/*
 * Exposes the shared connection string table, vehicle type list and filter manager through one
 * static instance. All state lives in Global.application under fixed keys, so any instance sees
 * the same values, and each getter casts what is stored there, failing with InvalidCastException
 * on another type.
 */
using System.Data.OleDb;
using System.Collections;
using System.Runtime.InteropServices;
using MFilterMgr;
namespace MultiServer
{
	[ComVisible(false)]
	public sealed class AApplication
	{
		//single shared instance, constructed at startup
		static AApplication mInstance = new AApplication();
		public AApplication()
		{}
		//public interfaces
		public static AApplication instance()
		{
			return mInstance;
		}
		//properties
		public Hashtable connectionStringList
		{
			get{return (Hashtable) Global.application["ConnectionStringList"];}
			set{Global.application["ConnectionStringList"] = value;}
		}
		public SortedList vehicleType
		{
			get{return (SortedList) Global.application["VehicleType"];}
			set{Global.application["VehicleType"] = value;}
		}
		public MFilterMgr.MFilterMgr filterManager
		{
			get{return (MFilterMgr.MFilterMgr) Global.application["FilterManager"];}
			set{Global.application["FilterManager"] = value;}
		}
	}
}
