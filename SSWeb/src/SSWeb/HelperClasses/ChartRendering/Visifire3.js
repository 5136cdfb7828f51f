// Stand-in for the Visifire Silverlight chart script (Visifire3.js), as the page script that
// 005 HelperClasses/ChartHelperSL.cs writes calls it: new Visifire(url, width, height),
// setDataXml(xml) and render(divId). It draws the chart XML (title, legend, axes, data series of
// columns, stacked columns, 100% stacked bars, lines, areas, pies and doughnuts) as SVG in the
// div; the Silverlight package url is not used.

function Visifire(url, width, height)
{
    this.width = width;
    this.height = height;
    this.xml = "";
}

Visifire.prototype.setDataXml = function (xml)
{
    this.xml = xml;
};

Visifire.prototype.render = function (divId)
{
    var ns = "http://www.w3.org/2000/svg";
    var colors = ["#5eabe6", "#e9be34", "#5c9d43", "#ae4444", "#514f8f", "#a8a8a8", "#4cbd6a", "#7768de", "#feb965", "#4594af"];
    var doc = new DOMParser().parseFromString(this.xml, "text/xml");
    var w = this.width, h = this.height;

    function all(node, name)
    {
        var found = [], list = node.getElementsByTagName("*");
        for (var i = 0; i < list.length; i++)
            if (list[i].localName == name) found.push(list[i]);
        return found;
    }
    function attr(node, name, value) { return node && node.getAttribute(name) !== null ? node.getAttribute(name) : value; }
    // Elements go into the legend group while it is drawn, else in front of it, so the legend
    // stays on top.
    var legendGroup = null, target = null;
    function add(tag, attrs, text)
    {
        var e = document.createElementNS(ns, tag);
        for (var a in attrs) e.setAttribute(a, attrs[a]);
        if (text !== undefined) e.appendChild(document.createTextNode(text));
        if (target) target.appendChild(e);
        else svg.insertBefore(e, legendGroup);
        return e;
    }
    function label(x, y, text, anchor) { return add("text", { x: x, y: y, "text-anchor": anchor || "middle", "font-family": "Arial", "font-size": 10, fill: "#333333" }, text); }
    function step(rough)
    {
        if (rough <= 0) return 1;
        var m = Math.pow(10, Math.floor(Math.log(rough) / Math.LN10)), f = rough / m;
        return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * m;
    }
    function format(v) { return String(Math.round(v * 100) / 100); }

    var chart = all(doc, "Chart")[0];
    var svg = document.createElementNS(ns, "svg");
    svg.setAttribute("width", attr(chart, "Width", w));
    svg.setAttribute("height", h);
    var div = document.getElementById(divId);
    div.appendChild(svg);
    w = Number(attr(chart, "Width", w));

    // The series and their points; the x labels come from the points that carry an AxisLabel.
    var series = [], labels = [];
    all(doc, "DataSeries").forEach(function (s)
    {
        var points = all(s, "DataPoint").map(function (p, i)
        {
            if (p.getAttribute("AxisLabel") !== null) labels[i] = p.getAttribute("AxisLabel");
            return Number(attr(p, "YValue", 0));
        });
        series.push({ name: attr(s, "Name", ""), type: attr(s, "RenderAs", "Column"), points: points, labelEnabled: attr(s, "LabelEnabled", "True") == "True", opacity: attr(s, "Opacity", 1) });
    });
    var count = 0;
    series.forEach(function (s) { count = Math.max(count, s.points.length); });
    var round = series.length > 0 && (series[0].type == "Pie" || series[0].type == "Doughnut");
    var unique = attr(chart, "UniqueColors", "False") == "True" && series.length == 1;
    function color(s, i) { return round || unique ? colors[i % colors.length] : colors[series.indexOf(s) % colors.length]; }

    // Title on top; legend on the right, inside the plot area when docked there.
    var top = 10, title = attr(all(doc, "Title")[0], "Text", "");
    if (title) { add("text", { x: w / 2, y: 16, "text-anchor": "middle", "font-family": "Arial", "font-size": 14, fill: "#333333" }, title); top = 26; }
    var legend = all(doc, "Legend")[0], right = 10;
    if (attr(legend, "Enabled", "True") == "True" && series.length > 0)
    {
        var entries = round ? series[0].points.map(function (v, i) { return { text: labels[i] || "", color: color(series[0], i) }; })
            : series.map(function (s) { return { text: s.name, color: color(s, 0) }; });
        var width = 20;
        entries.forEach(function (e) { width = Math.max(width, e.text.length * 6 + 20); });
        var x = w - width - 5;
        if (attr(legend, "DockInsidePlotArea", "False") != "True") right += width;
        else x -= 10;
        legendGroup = target = document.createElementNS(ns, "g");
        svg.appendChild(legendGroup);
        add("rect", { x: x - 4, y: top - 4, width: width + 4, height: entries.length * 14 + 6, fill: "#ffffff", "fill-opacity": 0.8 });
        entries.forEach(function (e, i)
        {
            add("rect", { x: x, y: top + i * 14, width: 9, height: 9, fill: e.color });
            label(x + 13, top + i * 14 + 9, e.text, "start");
        });
        target = null;
    }
    if (count == 0) return;

    if (round)
    {
        // One pie (or doughnut) of the first series, slices clockwise from the top.
        var s = series[0], total = 0;
        s.points.forEach(function (v) { total += Math.max(v, 0); });
        var cx = (w - right) / 2 + 5, cy = (h + top) / 2 - 5, r = Math.min(w - right - 20, h - top - 20) / 2, a = -Math.PI / 2;
        s.points.forEach(function (v, i)
        {
            var sweep = total > 0 ? Math.max(v, 0) / total * 2 * Math.PI : 0;
            if (sweep >= 2 * Math.PI - 0.0001)
                add("circle", { cx: cx, cy: cy, r: r, fill: color(s, i), "fill-opacity": s.opacity });
            else if (sweep > 0)
                add("path", { d: "M" + cx + "," + cy + " L" + (cx + r * Math.cos(a)) + "," + (cy + r * Math.sin(a)) + " A" + r + "," + r + " 0 " + (sweep > Math.PI ? 1 : 0) + ",1 " + (cx + r * Math.cos(a + sweep)) + "," + (cy + r * Math.sin(a + sweep)) + " Z", fill: color(s, i), "fill-opacity": s.opacity, stroke: "#ffffff" });
            if (s.labelEnabled && sweep > 0)
                label(cx + r * 0.75 * Math.cos(a + sweep / 2), cy + r * 0.75 * Math.sin(a + sweep / 2) + 4, labels[i] || format(v));
            a += sweep;
        });
        if (s.type == "Doughnut") add("circle", { cx: cx, cy: cy, r: r / 2, fill: "#ffffff" });
        return;
    }

    var xAxis = all(doc, "AxisX")[0], yAxis = all(doc, "AxisY")[0];
    var interval = Math.max(1, Number(attr(xAxis, "Interval", 1))), prefix = attr(yAxis, "Prefix", "");
    var left = 50 + (attr(yAxis, "Title", "") ? 15 : 0), bottom = h - 25 - (attr(xAxis, "Title", "") ? 15 : 0);
    var plotW = w - right - left, plotH = bottom - top;
    if (attr(xAxis, "Title", "")) label(left + plotW / 2, h - 5, attr(xAxis, "Title", ""));
    if (attr(yAxis, "Title", "")) add("text", { x: 0, y: 0, transform: "translate(12," + (top + plotH / 2) + ") rotate(-90)", "text-anchor": "middle", "font-family": "Arial", "font-size": 10, fill: "#333333" }, attr(yAxis, "Title", ""));

    if (series[0].type == "StackedBar100")
    {
        // Horizontal bars, one per point, the series stacked to 100% of each point's total.
        var band = plotH / count;
        for (var p = 0; p <= 4; p++)
        {
            add("line", { x1: left + plotW * p / 4, y1: top, x2: left + plotW * p / 4, y2: bottom, stroke: "#dddddd" });
            label(left + plotW * p / 4, bottom + 14, (p * 25) + "%");
        }
        for (var i = 0; i < count; i++)
        {
            var sum = 0, x0 = left;
            series.forEach(function (s) { sum += Math.max(s.points[i] || 0, 0); });
            series.forEach(function (s)
            {
                var bw = sum > 0 ? Math.max(s.points[i] || 0, 0) / sum * plotW : 0;
                add("rect", { x: x0, y: top + band * i + band * 0.15, width: bw, height: band * 0.7, fill: color(s, i), "fill-opacity": s.opacity });
                x0 += bw;
            });
            if (i % interval == 0) label(left - 4, top + band * (i + 0.5) + 4, labels[i] || "", "end");
        }
        return;
    }

    // Value axis from zero (or the lowest value) to a round step above the highest (stacked) value.
    var min = 0, max = 0;
    for (var i = 0; i < count; i++)
    {
        var stacked = 0;
        series.forEach(function (s)
        {
            var v = s.points[i] || 0;
            if (s.type == "StackedColumn") stacked += v;
            else { min = Math.min(min, v); max = Math.max(max, v); }
        });
        max = Math.max(max, stacked);
    }
    var st = step((max - min) / 5), low = Math.floor(min / st) * st, high = Math.max(Math.ceil(max / st) * st, low + st);
    function y(v) { return bottom - (v - low) / (high - low) * plotH; }
    for (var v = low; v <= high + st / 2; v += st)
    {
        add("line", { x1: left, y1: y(v), x2: left + plotW, y2: y(v), stroke: "#dddddd" });
        label(left - 4, y(v) + 4, prefix + format(v), "end");
    }
    add("line", { x1: left, y1: y(0), x2: left + plotW, y2: y(0), stroke: "#999999" });

    var slot = plotW / count, columns = series.filter(function (s) { return s.type == "Column"; });
    var stackedSeries = series.filter(function (s) { return s.type == "StackedColumn"; });
    var groups = columns.length + (stackedSeries.length > 0 ? 1 : 0), bw = slot * 0.7 / Math.max(groups, 1);
    columns.forEach(function (s, c)
    {
        s.points.forEach(function (v, i)
        {
            add("rect", { x: left + slot * i + slot * 0.15 + bw * c, y: y(Math.max(v, 0)), width: bw, height: Math.abs(y(v) - y(0)), fill: color(s, i), "fill-opacity": s.opacity });
        });
    });
    for (var i = 0; i < count; i++)
    {
        var base = 0;
        stackedSeries.forEach(function (s)
        {
            var v = s.points[i] || 0;
            add("rect", { x: left + slot * i + slot * 0.15 + bw * columns.length, y: y(base + v), width: bw, height: y(base) - y(base + v), fill: color(s, i), "fill-opacity": s.opacity });
            base += v;
        });
    }
    series.forEach(function (s)
    {
        if (s.type != "Line" && s.type != "Area") return;
        var path = s.points.map(function (v, i) { return (i ? "L" : "M") + (left + slot * (i + 0.5)) + "," + y(v); }).join(" ");
        if (s.type == "Area")
            add("path", { d: path + " L" + (left + slot * (s.points.length - 0.5)) + "," + y(0) + " L" + (left + slot * 0.5) + "," + y(0) + " Z", fill: color(s, 0), "fill-opacity": s.opacity * 0.8 });
        else
        {
            add("path", { d: path, fill: "none", stroke: color(s, 0), "stroke-width": 2 });
            s.points.forEach(function (v, i) { add("circle", { cx: left + slot * (i + 0.5), cy: y(v), r: 3, fill: color(s, 0) }); });
        }
    });
    for (var i = 0; i < count; i += interval)
        label(left + slot * (i + 0.5), bottom + 14, labels[i] || "");
};
