// Shared by the pages: the functions the server's HTML calls, and small helpers of the views.
var openWindow = null;

function OnMouseOver(el) { el.style.backgroundColor = '#fdebb0'; }

function OnMouseOut(el, cssClass) { el.style.backgroundColor = ''; el.className = cssClass; }

// True while a window opened by the page (a printout) is still open.
function windowopen() { return openWindow != null && !openWindow.closed; }

function OpenWindow(url) { openWindow = window.open(url, '_blank', 'width=820,height=700,scrollbars=yes'); }

function OnError(message, context) { alert(message); }

function Element(id) { return document.getElementById(id); }

function Show(id, html) { Element(id).innerHTML = html; }

function Value(id) { return Element(id).value; }

// Fills a select from "count<TAB>value<TAB>text..." parts, starting at parts[start].
function FillSelect(select, parts, start) {
    select.options.length = 0;
    var count = parseInt(parts[start], 10);
    for (var i = 0; i < count; i++)
        select.options[select.options.length] = new Option(parts[start + 2 + 2 * i], parts[start + 1 + 2 * i]);
    return start + 1 + 2 * count;
}

// "count$id£lng£lat£html£type$..." into points.
function ParseMarkers(text) {
    var points = [];
    var parts = text.split('$');
    for (var i = 1; i < parts.length; i++) {
        var f = parts[i].split('\u00a3');
        points.push({ id: f[0], lng: parseFloat(f[1]), lat: parseFloat(f[2]), html: f[3], type: f[4] });
    }
    return points;
}

// Markers on a Google map where its script has loaded; the page works without it.
function ShowMap(divId, points) {
    var div = Element(divId);
    if (typeof GMap2 == 'undefined') {
        div.innerHTML = 'Kortet kan ikke vises (' + points.length + ' punkter).';
        return;
    }
    var map = new GMap2(div);
    if (points.length > 0)
        map.setCenter(new GLatLng(points[0].lat, points[0].lng), 15);
    for (var i = 0; i < points.length; i++) {
        var marker = new GMarker(new GLatLng(points[i].lat, points[i].lng));
        marker.bindInfoWindowHtml(points[i].html);
        map.addOverlay(marker);
    }
}

// Turns a typed date (d-m, d-m-yy, ddmmyy, ddmmyyyy, / or . as separator) into dd-mm-yyyy.
function IntelligentDate(input) {
    var text = input.value.replace(/[\/. ]/g, '-');
    var parts = text.indexOf('-') >= 0 ? text.split('-') : [text.substr(0, 2), text.substr(2, 2), text.substr(4)];
    var year = parts.length > 2 && parts[2].length > 0 ? parts[2] : String(new Date().getFullYear());
    if (year.length == 2) year = '20' + year;
    var day = parseInt(parts[0], 10), month = parseInt(parts[1], 10);
    if (isNaN(day) || isNaN(month) || day < 1 || day > 31 || month < 1 || month > 12 || !/^\d{4}$/.test(year)) {
        alert('Ugyldig dato: ' + input.value);
        return;
    }
    input.value = (day < 10 ? '0' : '') + day + '-' + (month < 10 ? '0' : '') + month + '-' + year;
}

// Hides the calendar of the page, if it has one.
function HideCalendar() {
    var calendar = Element('div_calendar');
    if (calendar) calendar.style.display = 'none';
}
