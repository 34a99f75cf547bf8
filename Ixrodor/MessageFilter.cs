namespace Ixrodor
{
	using System;

	/// <summary>
	/// Defines an event through which a receiving message is filtering: a filter may replace the
	/// message or set it to null to discard it.
	/// </summary>
	/// <param name="message">Message importing.</param>
	/// <param name="timeover">The message came later than the delay allows.</param>
	public delegate void MessageFilter(ref Message message, bool timeover);
}
