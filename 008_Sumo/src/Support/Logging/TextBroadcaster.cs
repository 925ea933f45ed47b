/*
 * Relays notifications from any sender to subscribers through two static events. One carries a
 * free text tagged with an object id and a type; the other carries a SumoMessage, which is also
 * written to the debug log before the event is raised.
 */
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using AlriBex.Support;

namespace Sumo.Support.Logging
{
	static class TextBroadcaster
	{
		public static Event<TextBroadcasterArgs> Broadcasting = new Event<TextBroadcasterArgs>(true);
        public static Event<MessageBroadcasterArgs> BroadcastingMsg = new Event<MessageBroadcasterArgs>(true);

		public static void Broadcast(object sender, object objectID, BroadCastType type, string message)
		{
			Broadcasting.Invoke(sender, new TextBroadcasterArgs(objectID, type, message));
		}

        public static void Broadcast(object sender, SumoMessage msg)
        {
            GSE.Logger.LogDebug("GUI_OPERATION", "Broadcast message: " + msg.Category + " " + msg.MessageType + " " + msg.Message + " " + msg.Suggestion);
            BroadcastingMsg.Invoke(sender, new MessageBroadcasterArgs(msg));
        }
	}
}
