using System.Web.UI;

namespace EvbeDex.HyperControls
{
	/// <summary>
	/// Writes the grid's HTML to an HtmlTextWriter: Write takes a string.Format pattern, and
	/// NewLineForced always ends the line.
	/// </summary>
	public class MultiRenderer
	{
		private HtmlTextWriter _writer;

		public MultiRenderer(HtmlTextWriter writer)
		{
			_writer = writer;
		}

		/// <summary>
		/// With no arguments the text is written as it is, so it may hold braces.
		/// </summary>
		public void Write(string format, params object[] args)
		{
			_writer.Write(args.Length == 0 ? format : string.Format(format, args));
		}

		public void NewLineForced()
		{
			_writer.WriteLine();
		}
	}
}
