using System;

namespace Intuit.LORVIVIO.QBPOSInterop
{
	/// <summary>
	/// QBPOS Logged Change (from LogChanges.xml).
	/// </summary>
	public class POSLogChange
	{
		/// <summary>
		/// Schema match.
		/// </summary>
		public SchemaType EntityType
		{
			get;
			set;
		}

		/// <summary>
		/// Type of change.
		/// </summary>
		public LogChangeType ChangeType
		{
			get;
			set;
		}

		/// <summary>
		/// Entity ID.
		/// </summary>
		public int ID
		{
			get;
			set;
		}

		/// <summary>
		/// Entity SID.
		/// </summary>
		public long SID
		{
			get;
			set;
		}

		/// <summary>
		/// Source computer of the changes.
		/// </summary>
		public string Computer
		{
			get;
			set;
		}

		/// <summary>
		/// Is the change local to this computer, and not synched from another.
		/// </summary>
		public bool IsLocal()
		{
			// Throws when Computer is null; otherwise compares names ignoring case.
			return Computer.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// To string.
		/// </summary>
		/// <returns>the state.</returns>
		public override string ToString()
		{
			// For logging only; nothing here parses this text back.
			return string.Format("EntityType: {0}; ChangeType: {1}; ID: {2}; SID: {3}; Computer: {4}",
				EntityType, ChangeType, ID, SID, Computer);
		}
	}
}
