// Stand-in client script for the Telerik.WebControls library: tab strip and multipage, tree view,
// menu and context menu, windows (radopen, GetRadWindow), calendar. Plain DOM, no other library.
// Their styles are the theme's (App_Themes/<theme>/Controls/, which StyleSheet.ashx serves).

// Tab strip: marks the tab, keeps the index in the strip's hidden field and shows the page view.
function RadTabStripSelect(stripId, index, multiPageId)
{
	document.getElementById(stripId + '_sel').value = index;
	var tabs = document.getElementById(stripId).getElementsByTagName('a');
	for (var i = 0; i < tabs.length; i++)
		tabs[i].className = tabs[i].getAttribute('data-tab') == index ? 'rtsSelected' : '';
	if (multiPageId && document.getElementById(multiPageId))
		RadMultiPageSelect(multiPageId, index);
	return false;
}

function RadMultiPageSelect(multiPageId, index)
{
	document.getElementById(multiPageId + '_sel').value = index;
	var views = document.getElementById(multiPageId).childNodes;
	for (var i = 0; i < views.length; i++)
		if (views[i].getAttribute && views[i].getAttribute('data-pv') != null)
			views[i].style.display = views[i].getAttribute('data-pv') == index ? '' : 'none';
}

// Tree: client-side expand/collapse of a node (its path is kept in the tree's hidden field).
function RadTreeToggle(treeId, path)
{
	var li = document.getElementById(treeId + '_n' + path);
	var ul = li.getElementsByTagName('ul')[0];
	var open = ul.style.display == 'none';
	ul.style.display = open ? '' : 'none';
	li.firstChild.innerHTML = open ? '&minus;' : '+';
	var field = document.getElementById(treeId + '_state');
	var paths = field.value ? field.value.split(',') : [];
	var at = paths.indexOf(path);
	if (open && at < 0)
		paths.push(path);
	if (!open && at >= 0)
		paths.splice(at, 1);
	field.value = paths.join(',');
	return false;
}

// Tree: marks the clicked node selected; the tree object's SelectedNode gives its Value and Text.
function RadTreeSelect(treeId, path)
{
	var tree = document.getElementById(treeId);
	var spans = tree.getElementsByTagName('span');
	for (var i = 0; i < spans.length; i++)
		if (spans[i].className.indexOf('rtText') >= 0)
			spans[i].className = 'rtText';
	var li = document.getElementById(treeId + '_n' + path);
	var text = li.querySelector('.rtText');
	text.className = 'rtText rtSelected';
	window[treeId].SelectedNode = { Value: li.getAttribute('data-value'), Text: text.textContent };
}

// Menu: the object named by the menu's ClientID; Show(evt) opens a context menu at the mouse.
function RadMenuInit(id)
{
	var el = document.getElementById(id);
	var menu = {
		Show: function (evt)
		{
			evt = evt || window.event;
			el.style.left = evt.clientX + 'px';
			el.style.top = evt.clientY + 'px';
			el.style.display = 'block';
		},
		Hide: function ()
		{
			el.style.display = 'none';
		}
	};
	if (el.className.indexOf('RadMenuContext') >= 0)
		document.addEventListener('click', function () { menu.Hide(); });
	return menu;
}

// Windows: each RadWindow is a hidden box with an iframe; radopen(url, name) opens one by its ID.
var RadWindows = window.RadWindows || {};
var RadWindowFirst = window.RadWindowFirst || null;
function RadWindowInit(id, name)
{
	var el = document.getElementById(id);
	var frame = el.getElementsByTagName('iframe')[0];
	var title = el.querySelector('.rwTitleText');
	var wnd = {
		SetUrl: function (url) { frame.src = url; },
		SetSize: function (w, h) { el.style.width = w + 'px'; frame.style.height = (h - 24) + 'px'; el.style.marginLeft = (-w / 2) + 'px'; el.style.marginTop = (-h / 2) + 'px'; },
		SetTitle: function (t) { title.textContent = t; },
		get_title: function () { return title.textContent; },
		Show: function () { el.style.display = 'block'; },
		Close: function () { el.style.display = 'none'; frame.src = 'about:blank'; },
		GetContentFrame: function () { return frame; }
	};
	wnd.setSize = wnd.SetSize;
	wnd.close = wnd.Close;
	frame.radWindow = wnd;
	el.querySelector('.rwClose').onclick = function () { wnd.Close(); return false; };
	RadWindows[name] = wnd;
	if (!RadWindowFirst)
		RadWindowFirst = wnd;
	return wnd;
}

function radopen(url, name)
{
	var wnd = (name && RadWindows[name]) || RadWindowFirst;
	if (url)
		wnd.SetUrl(url);
	wnd.Show();
	return wnd;
}

// For a page shown inside a window: the window that holds it.
function GetRadWindow()
{
	return window.frameElement ? window.frameElement.radWindow : null;
}

// Calendar: toggles one day, or every day inside el (a week row or the month), in the selection.
function RadCalendarToggle(calId, el)
{
	var cells = el.getAttribute('data-date') ? [el] : el.querySelectorAll('td[data-date]');
	var field = document.getElementById(calId + '_sel');
	var dates = field.value ? field.value.split(',') : [];
	var all = true;
	for (var i = 0; i < cells.length; i++)
		if (dates.indexOf(cells[i].getAttribute('data-date')) < 0)
			all = false;
	for (var i = 0; i < cells.length; i++)
	{
		var d = cells[i].getAttribute('data-date');
		var at = dates.indexOf(d);
		if (all && at >= 0)
			dates.splice(at, 1);
		if (!all && at < 0)
			dates.push(d);
		cells[i].className = all ? '' : 'rcSelected';
	}
	field.value = dates.join(',');
	return false;
}
