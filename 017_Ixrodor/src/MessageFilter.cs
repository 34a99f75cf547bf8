namespace Ixrodor
{
	using System;

	/// <summary>
	/// Defines an event through which a receiving message is filtering.
	/// </summary>
	/// <param name="message">Message importing.</param>
	/// <param name="localTime">Local time adjusted.</param>
	public delegate Message MessageFilter(Message message, DateTime localTime);
}
