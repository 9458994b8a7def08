using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.Events
{
    /// <summary>
    /// Visibility state of event.
    /// </summary>
    public enum EventVisibility
    {
        /// <summary>
        /// This event is hidden from the player.  The player will never see it on the leaderboards,
        /// thus it will never receive increments.  This outcome could occur due to the game deciding
        /// to hide it or the player requesting to hide it.
        /// </summary>
        Hidden = 1,

        /// <summary>
        /// This event is shown to the player.
        /// </summary>
        Revealed = 2
    }


    /// <summary>
    /// Client for the Events API.
    /// </summary>
	public interface IEventsClient
	{

        /// <summary>
        /// Fetches all the events for the given game.
		/// Callback is invoked with the result.
        /// </summary>
        /// <param name="source">Source to read the data from.</param>
		/// <param name="callback">Callback.</param>
		void FetchAllEvents(DataSource source,
			System.Action<ResponseStatus, List<IEvent> > callback);

        /// <summary>
        /// Fetches the event with the given id.  
		/// Callback is invoked with the result.
		/// </summary>
		/// <param name="source">Source to read the data from.</param>
		/// <param name="eventId">Event identifier.</param>
		/// <param name="callback">Callback.</param>
		void FetchEvent(DataSource source,
			string eventId,
			System.Action<ResponseStatus, IEvent > callback);

        /// <summary>
        /// Increments the event.
        /// </summary>
        /// <param name="eventId">Event identifier.</param>
        /// <param name="stepsToIncrement">Steps to increment.</param> 
        void IncrementEvent(string eventId, uint stepsToIncrement);
	}

}
