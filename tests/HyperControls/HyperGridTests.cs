/*
 * Builds a HyperGrid over a three-row table with checkbox, combined-name, money, bullet and flag
 * columns, renders it to HTML, and checks the header sort image, per-row formatting and HTML
 * encoding. It also takes the postback argument from a rendered header and raises it back to check
 * the next sort string. Finally it raises page postbacks on a HyperPager linked to a grid by ID to
 * check paging and its events.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.UI;
using EvbeDex.HyperControls;
using Xunit;

namespace Tests.HyperControls
{
	public class HyperGridTests
	{
		// A grid on a page with the first commit's columns over three rows.
		static HyperGrid MakeGrid(string sortString)
		{
			DataTable table = new DataTable();
			table.Columns.Add("Id", typeof(int));
			table.Columns.Add("First");
			table.Columns.Add("Last");
			table.Columns.Add("Amount", typeof(decimal));
			table.Columns.Add("Note");
			table.Columns.Add("IsNew", typeof(bool));
			table.Rows.Add(1, "Ann", "Smith", 1234.5m, "<b>bold</b>", true);
			table.Rows.Add(2, "Bob", "Jones", 0m, DBNull.Value, false);
			table.Rows.Add(3, "Cy", "Lee & Co", -5m, "x", false);

			// SortString sets the current sort, and the matching header shows up.gif when that
			// sort is ascending, as the render test checks with Amount asc.
			HyperGrid grid = new HyperGrid { ID = "HyperGrid1", SortString = sortString, SortUpImg = "up.gif", SortDownImg = "down.gif" };
			new Page().Controls.Add(grid);
			grid.Columns.Add(new HGCheckBoxColumn("Id"));
			// "{1}, {0}" puts the second field first, so the name cell reads Last, First. The
			// postback test shows that clicking Name under Amount asc gives Last desc, and under
			// Last desc gives Last asc.
			grid.AddColumn(new HGMultipleDataColumn("First,Last", "{1}, {0}", "Name")).EnableSorting("Last asc", "Last desc", "Last desc");
			grid.AddColumn(new HGMoneyColumn("Amount", "Amount")).EnableSorting("Amount asc", "Amount desc");
			grid.AddColumn(new HGBulletColumn("Note", "Note"));
			grid.FlagsColumn = new HGFlagsColumn("IsNew");
			grid.DataSource = table;
			grid.DataBind();
			return grid;
		}

		static string Render(Control control)
		{
			StringWriter sw = new StringWriter();
			control.RenderControl(new HtmlTextWriter(sw));
			return sw.ToString();
		}

		[Fact]
		public void RendersHeaderAndFormattedEncodedCells()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// Invariant culture fixes the money format: 1234.5 renders as $1,234.50, and -5 as
			// ($5.00), with the negative in parentheses.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				HyperGrid grid = MakeGrid("Amount asc");
				string html = Render(grid);

				Assert.Matches(@"<th[^>]*>Name</th>.*<th[^>]*>Amount <img src=""up.gif"".*<th[^>]*>Note</th>", html.Replace("\n", ""));
				Assert.Equal(new[] { "1", "2", "3" }, grid.rowIds.ToArray());
				// Splitting on the row opener gives the header part plus one piece per row, four
				// in all for three rows.
				string[] rows = Regex.Split(html, "<tr data-id=");
				Assert.Equal(4, rows.Length);
				Assert.Contains("class=\"New\"", rows[1]);
				Assert.Contains(">Smith, Ann<", rows[1]);
				Assert.Contains(">$1,234.50<", rows[1]);
				// Cell text is HTML-encoded, so the markup in the note and the ampersand in the
				// last name appear as entities.
				Assert.Contains("<div class='bullet'>&lt;b&gt;bold&lt;/b&gt;</div>", rows[1]);
				Assert.DoesNotContain("New", rows[2]);
				Assert.Contains(">-<", rows[2]);
				// Row two's null note is shown as a dash inside the bullet.
				Assert.Contains("<div class='bullet'>-</div>", rows[2]);
				Assert.Contains(">Lee &amp; Co, Cy<", rows[3]);
				Assert.Contains(">($5.00)<", rows[3]);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		// The header's own postback argument, raised back, gives the next sort of that column.
		[Theory]
		[InlineData("Amount asc", "Amount", "Amount desc")]
		[InlineData("Amount desc", "Amount", "Amount asc")]
		[InlineData("Amount asc", "Name", "Last desc")]
		[InlineData("Last desc", "Name", "Last asc")]
		public void HeaderPostRaisesSortChanged(string current, string header, string expected)
		{
			HyperGrid grid = MakeGrid(current);
			string html = Render(grid);
			// Takes the onclick of the th whose text starts with the header name, decodes its
			// entities, and pulls out the second argument of __doPostBack.
			string onclick = Regex.Match(html, "<th[^>]*onclick=\"([^\"]*)\"[^>]*>" + header).Groups[1].Value;
			string argument = Regex.Match(HttpUtility.HtmlDecode(onclick), @"__doPostBack\('[^']*','(.*)'\)").Groups[1].Value;

			string raised = null;
			// SortChanged carries the new sort string, which the test captures from the event
			// arguments.
			grid.SortChanged += (sender, args) => raised = args.SortString;
			((IPostBackEventHandler)grid).RaisePostBackEvent(argument);

			Assert.Equal(expected, raised);
		}

		[Fact]
		public void PagerMovesToNextPageAndBack()
		{
			HyperGrid grid = new HyperGrid { ID = "HyperGrid1" };
			HyperPager pager = new HyperPager { ID = "HyperPager1", HyperGridControl = "HyperGrid1" };
			Page page = new Page();
			page.Controls.Add(grid);
			page.Controls.Add(pager);
			int regenerated = 0, changed = 0;
			grid.RegenerateGrid += (sender, args) => regenerated++;
			pager.PageChanged += (sender, args) => changed++;
			// Page index 1 starts at item 10, so 10 is the page size here.
			pager.SetupPageLimits(10, 25);

			((IPostBackEventHandler)pager).RaisePostBackEvent("1");
			Assert.Equal(1, pager.CurrentPageIndex);
			Assert.Equal(10, pager.StartIndex);

			((IPostBackEventHandler)pager).RaisePostBackEvent("0");
			Assert.Equal(0, pager.StartIndex);
			// Each page postback raises PageChanged on the pager and RegenerateGrid on the linked
			// grid once, so two postbacks give two of each.
			Assert.Equal(2, changed);
			Assert.Equal(2, regenerated);
		}
	}
}
