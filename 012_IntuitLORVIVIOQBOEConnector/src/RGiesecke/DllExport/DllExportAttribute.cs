using System;
using System.Runtime.InteropServices;

namespace RGiesecke.DllExport
{
	/// <summary>
	/// Attribute to mark a method for export to a DLL file.
	/// This attribute may be specified if you need to modify the export name
	/// or if you need to modify the calling convention. When not specified the 
	/// export name will be the methods name and the calling convention will be StdCall.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	class DllExportAttribute : Attribute
	{
		/// <summary>
		/// Controls wheter to use stdcall, cdecl, fastcall or winapi as calling convention.
		/// The default is StdCall.
		/// </summary>
		public CallingConvention CallingConvention { get; set; }

		/// <summary>
		/// Specifies a different export name. Default is the name of the method
		/// that this attribute has been applied to.
		/// </summary>
		public string ExportName { get; set; }

		/// <summary>
		/// Initializes a new instance of the DllExportAttribute class.
		/// </summary>
		public DllExportAttribute()
		{
		}

		/// <summary>
		/// Initializes a new instance of the DllExportAttribute class.
		/// </summary>
		/// <param name="exportName">Specifies the export name to use for the method when exported.</param>
		public DllExportAttribute(string exportName)
			: this(exportName, CallingConvention.StdCall)
		{
		}

		/// <summary>
		/// Initializes a new instance of the DllExportAttribute class.
		/// </summary>
		/// <param name="exportName">Specifies the export name to use for the method when exported.</param>
		/// <param name="callingConvention">Specifies the calling convention to use when exporting.</param>
		public DllExportAttribute(string exportName, CallingConvention callingConvention)
		{
			// The single-name constructor routes here with StdCall, so both ways of naming an
			// export set the calling convention explicitly rather than leaving the enum default.
			this.ExportName = exportName;
			this.CallingConvention = callingConvention;
		}
	}
}
