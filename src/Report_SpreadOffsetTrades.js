var BranchErr = 'Please choose at least one branch.', GroupErr = 'Please choose at least one group.';
var ClientErr = 'Please choose at least one client.', AssetErr = 'Please choose at least one asset.';
var query = '', listTag = '';
function el(id) { return document.getElementById(id); }
function Page_Load() {
    var by = el('CmbGroupBy').value;
    el('PBranch').style.display = by == 'B' ? '' : 'none';
    el('PGroup').style.display = by == 'G' ? '' : 'none';
    el('PClient').style.display = by == 'C' ? '' : 'none';
}
function Reset() {
    el('HDNAsset').value = el('HDNBranch').value = el('HDNGroup').value = el('HDNClient').value = '';
    el('Chooser').style.display = 'none';
}
function SignOff() { location.href = '../stubs/SignIn.aspx?ReturnUrl=' + encodeURIComponent(location.pathname); }
function NORECORD() { alert('No record found.'); }
function ErrorMsg(msg) { alert(msg); }
function GroupByChanged() {
    Page_Load();
    el('Chooser').style.display = 'none';
    if (el('CmbGroupBy').value != 'G') return;
    CmbGroupType.EndCallback = function (s) { if (s.cpBindGroupType == 'N') alert('No group type found.'); };
    CmbGroupType.PerformCallback();
}
function Pick(kind) {
    el('Chooser').style.display = 'none';
    if (!el('Rbl' + kind + '_1').checked) return;
    listTag = kind == 'Asset' ? 'ROLLINGASSET' : kind.toUpperCase();
    CallServer('CallAjax-' + kind + (kind == 'Group' ? '~' + el('CmbGroupType').value : ''), '');
}
function ReceiveServerData(rvalue) {
    var at = rvalue.indexOf('@'), kind = rvalue.substring(0, at), value = rvalue.substring(at + 1);
    if (kind != 'AjaxQuery') { el('HDN' + kind).value = value; return; }
    query = value;
    el('TxtSearch').value = '';
    el('Chooser').style.display = '';
    Search();
}
function Search() {
    var xhr = new XMLHttpRequest();
    xhr.open('POST', 'List.ashx');
    xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    xhr.onload = function () {
        var list = el('LstChoose'), rows = xhr.responseText.split('\n');
        list.options.length = 0;
        for (var i = 0; i < rows.length; i++) {
            var cut = rows[i].indexOf('|');
            if (cut > 0) list.add(new Option(rows[i].substring(0, cut), rows[i].substring(cut + 1)));
        }
    };
    xhr.send('q=' + encodeURIComponent(query) + '&t=' + encodeURIComponent(el('TxtSearch').value));
}
function Choose() {
    var chosen = [], options = el('LstChoose').options;
    for (var i = 0; i < options.length; i++)
        if (options[i].selected) chosen.push(options[i].value + '~' + listTag + '!' + options[i].text);
    el('Chooser').style.display = 'none';
    if (chosen.length) CallServer(chosen.join('^'), '');
}
