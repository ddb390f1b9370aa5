function post(url, data, done)
{
    var xhr = new XMLHttpRequest();
    xhr.open("POST", url, true);
    xhr.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
    xhr.onreadystatechange = function ()
    {
        if (xhr.readyState == 4) done(xhr.responseText);
    };
    xhr.send(data);
}
function hotkey(url, id)
{
    post(location.href, "hotkeyid=" + id, function () { location.href = url; });
}
function tags(url, id)
{
    post(location.href, "tagid=" + id, function () { location.href = url; });
}
function search(form, url)
{
    var key = encodeURIComponent(form.key.value);
    post(location.href, "key=" + key, function () { location.href = url + (url.indexOf("?") < 0 ? "?" : "&") + "key=" + key; });
    return false;
}
function interact(value)
{
    post(location.href.split("#")[0] + (location.search ? "&" : "?") + "act=addinteract", "value=" + value, function () { alert("谢谢您的反馈!"); });
}
function showKeyWords(name, url)
{
    window.open(url);
}
function show_eTreeView(el)
{
    if (window.event) window.event.preventDefault();
    var li = el.parentNode.parentNode, open = li.className == "open";
    li.className = open ? "close" : "open";
    li.getElementsByTagName("ul")[0].style.display = open ? "none" : "";
}
function showcode()
{
    var span = document.getElementsByClassName("qrimg")[0];
    span.innerHTML = span.innerHTML ? "" : span.getAttribute("codeurl");
}
