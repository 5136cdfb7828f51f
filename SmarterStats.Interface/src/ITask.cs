namespace SmarterStats.Interface
{
	using System.Data;

	///-------------------------------------------------------------
	/// <summary>
	/// Long queries run as tasks on the SSQuery object: start one, poll its
	/// status with the ticket, then fetch its results or abort it.
	/// </summary>
	///-------------------------------------------------------------
	public interface ITask
	{
		/// <summary>starts the query and returns its ticket</summary>
		string StartTask(string queryText);

		/// <summary>the status text of a task</summary>
		string GetTaskStatus(string Ticket);

		/// <summary>the results of a finished task</summary>
		DataSet GetTaskResults(string Ticket);

		/// <summary>stops a task</summary>
		void AbortTask(string Ticket);
	}
}
