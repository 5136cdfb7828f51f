/* Script of the content pages (served merged by JavaScript.ashx, one line per statement). */

/* A popup window over the page: ShowGenericRadWindow(url, height, width) shows url in a box; the
   page inside gets the box with GetRadWindow(): Close() shuts it, BrowserWindow is the page under it. */
function ShowGenericRadWindow(url, height, width)
{
	var box = document.getElementById('GenericRadWindow');
	if (!box)
	{
		box = document.createElement('div');
		box.id = 'GenericRadWindow';
		box.innerHTML = '<iframe name="GenericRadWindowFrame" frameborder="0" style="width:100%;height:100%;border:0"></iframe>';
		document.body.appendChild(box);
	}
	var frame = box.getElementsByTagName('iframe')[0];
	frame.radWindow = { BrowserWindow: window, Close: function () { box.style.display = 'none'; frame.src = 'about:blank'; } };
	box.style.cssText = 'position:fixed;left:50%;top:50%;z-index:2000;background:#fff;border:1px solid #666;'
		+ 'width:' + width + 'px;height:' + height + 'px;margin-left:' + (-width / 2) + 'px;margin-top:' + (-height / 2) + 'px';
	frame.src = url;
}

function GetRadWindow()
{
	return window.frameElement ? window.frameElement.radWindow : null;
}

/* A popup closes itself when done; the page under it shows its list again (RefreshGrid). */
function CloseAndRefresh()
{
	var wnd = GetRadWindow();
	if (!wnd)
		return;
	if (wnd.BrowserWindow.RefreshGrid)
		wnd.BrowserWindow.RefreshGrid();
	wnd.Close();
}

function ShowAlertWindow(text)
{
	alert(text);
}

/* Enter in a text box runs fn instead of submitting the form. */
function EnterHandler(evt, fn)
{
	evt = evt || window.event;
	if ((evt.keyCode || evt.which) == 13)
	{
		fn();
		return false;
	}
	return true;
}

/* Ctrl-Shift-S moves to the page's search box. */
function DetectSearch(evt)
{
	evt = evt || window.event;
	if (evt.ctrlKey && evt.shiftKey && (evt.keyCode || evt.which) == 19)
	{
		var box = document.querySelector('.SearchRow input[type=text]');
		if (box)
			box.focus();
		return false;
	}
	return true;
}
