/*
 * Holds one message with its category, an optional suggestion and a severity type, all set once by
 * the constructor because the setters are private.
 */
using Sumo.Logic.Projects;

namespace Sumo.Support.DataManipulation {
	/// <summary>
	/// Immutable message with an optional suggestion and a severity.
	/// </summary>
	class SumoMessage {
		public SumoMessageCategory Category { get; private set; }
		public string Message { get; private set; }
		public string Suggestion { get; private set; }
		public BasicErrorTypes MessageType { get; private set; }

		/// <summary>
		/// No argument is checked, so a null message or suggestion is stored as given.
		/// </summary>
		public SumoMessage(SumoMessageCategory category, string message, string suggestion, BasicErrorTypes msgtype) {
			Category = category;
			Message = message;
			Suggestion = suggestion;
			MessageType = msgtype;
		}
	}
}
