// Client object of a HyperGrid: row selection (click, ctrl/shift click, checkboxes) kept in the
// hidden SelectedIDs field, double click, right click and the Delete key handed to the page's
// callbacks. o: id, single/dbl/preview (URL column numbers, -1 for none), selectedIndex,
// autoFocus, checked (ids); cb: preview(url, row), right(event), dbl(url, row), del().
function HyperGrid(o, cb)
{
	var g = this;
	var wrapper = document.getElementById(o.id);
	var field = document.getElementById(o.id + 'SelectedIDs');
	var body = document.getElementById(o.id + 'Table').tBodies[0];
	var rows = body ? body.rows : [];
	var last = -1;

	function select(row, on)
	{
		row.sel = on;
		row.className = row.className.replace(/ ?hgSel/g, '') + (on ? ' hgSel' : '');
		var box = row.getElementsByTagName('input')[0];
		if (box && box.type == 'checkbox')
			box.checked = on;
	}
	function clear()
	{
		for (var i = 0; i < rows.length; i++)
			select(rows[i], false);
	}
	function save()
	{
		var ids = [], sel = g.GetSelectedRows();
		for (var i = 0; i < sel.length; i++)
			ids.push(sel[i].getAttribute('data-id'));
		field.value = ids.join(',,.,,');
	}
	function url(row, ix)
	{
		if (!row || ix < 0)
			return null;
		var urls = JSON.parse(row.getAttribute('data-urls'));
		return ix < urls.length ? urls[ix] : null;
	}
	function click(row, e)
	{
		var target = e.target || e.srcElement;
		if (e.shiftKey && last >= 0)
		{
			if (!e.ctrlKey)
				clear();
			for (var i = Math.min(last, row.ix); i <= Math.max(last, row.ix); i++)
				select(rows[i], true);
		}
		else if (e.ctrlKey || e.metaKey || (target.tagName == 'INPUT' && target.type == 'checkbox'))
		{
			select(row, !row.sel);
			last = row.ix;
		}
		else
		{
			clear();
			select(row, true);
			last = row.ix;
		}
		save();
		if (g.GetSelectedRows().length != 1 || !row.sel)
			return;
		if (o.single >= 0 && url(row, o.single))
			location.href = url(row, o.single);
		else if (cb.preview)
			cb.preview(url(row, o.preview), row);
	}

	g.GetSelectedRows = function ()
	{
		var sel = [];
		for (var i = 0; i < rows.length; i++)
			if (rows[i].sel)
				sel.push(rows[i]);
		return sel;
	};
	// The edit URL (double click column) of the one selected row, else null.
	g.GetUrlForSelectedRow = function ()
	{
		var sel = g.GetSelectedRows();
		return sel.length == 1 ? url(sel[0], o.dbl >= 0 ? o.dbl : o.single) : null;
	};
	g.DoDoubleClick = function (grid, row)
	{
		var u = url(row, o.dbl);
		if (cb.dbl)
			cb.dbl(u, row);
		else if (u)
			location.href = u;
	};
	g.CheckAll = function (on)
	{
		for (var i = 0; i < rows.length; i++)
			select(rows[i], on);
		save();
	};

	for (var i = 0; i < rows.length; i++)
	{
		rows[i].ix = i;
		rows[i].onclick = function (e) { click(this, e || window.event); };
		rows[i].ondblclick = function () { clear(); select(this, true); save(); g.DoDoubleClick(g, this); };
		rows[i].oncontextmenu = function (e)
		{
			e = e || window.event;
			if (!this.sel)
			{
				clear();
				select(this, true);
				last = this.ix;
				save();
			}
			if (cb.right)
				return cb.right(e);
		};
	}
	wrapper.onkeydown = function (e)
	{
		e = e || window.event;
		if (e.keyCode == 46 && cb.del && g.GetSelectedRows().length > 0)
		{
			cb.del();
			return false;
		}
	};

	for (var i = 0; i < rows.length; i++)
		for (var j = 0; j < o.checked.length; j++)
			if (rows[i].getAttribute('data-id') == o.checked[j])
				select(rows[i], true);
	if (o.checked.length == 0 && o.selectedIndex >= 0 && o.selectedIndex < rows.length)
		select(rows[o.selectedIndex], true);
	save();
	if (o.autoFocus)
		try { wrapper.focus(); } catch (ex) { }
}
