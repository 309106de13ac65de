using System;
using System.Runtime.InteropServices;
using MultiBase.Resources;

namespace MultiBase.Configuration
{
	#region enum ProfileChangeType
	/// <summary>
	/// Type of change for a ProfileChangedHandler event.
	/// </summary>
	[ComVisible(false)]
	public enum ProfileChangeType
	{
		/// <summary>
		/// Values are implicit, 0 to 5 in declaration order. Inserting a member shifts the numbers
		/// of those after it.
		/// </summary>
		Name,
		ReadOnly,
		SetValue,
		RemoveEntry,
		RemoveSection,
		/// <summary>
		/// For changes not covered by the members above.
		/// </summary>
		Other
	}
	#endregion // end of enum ProfileChangeType

	#region delegate ProfileChangedHandler
	/// <summary>
	/// Event handler for ProfileChanged events.
	/// </summary>
	[ComVisible(false)]
	public delegate void ProfileChangedHandler(
		object sender,
		ProfileChangedArgs e
		);
	#endregion // end of delegate ProfileChangedHandler

	#region delegate ProfileChangingHandler
	/// <summary>
	/// Event handler for ProfileChanging events.
	/// </summary>
	[ComVisible(false)]
	public delegate void ProfileChangingHandler(
		object sender,
		ProfileChangingArgs e
		);
	#endregion // end of delegate ProfileChangingHandler

	#region ProfileChangedArgs, ProfileChangingArgs
	/// <summary>
	/// Arguments of a ProfileChanged event.
	/// </summary>
	[ComVisible(false)]
	public class ProfileChangedArgs : EventArgs
	{
	}

	/// <summary>
	/// Arguments of a ProfileChanging event.
	/// </summary>
	[ComVisible(false)]
	public class ProfileChangingArgs : ProfileChangedArgs
	{
	}
	#endregion

}
