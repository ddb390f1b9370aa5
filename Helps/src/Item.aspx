<%@ Page Language="C#" %>
<% WELTETIA.FrameWork.eHelpCenter help = new WELTETIA.FrameWork.eHelpCenter();
string body = "<div class=\"nav\">" + help.getNav() + "</div>" + help.getTreeView() + "<div class=\"body\">" + help.getBody()
    + (help.simpleInteract ? "<p><input type=\"button\" value=\"有用\" onclick=\"interact(1);\" /><input type=\"button\" value=\"没用\" onclick=\"interact(0);\" /></p>" : "") + "</div>"; %>
<!-- #include file="layout.inc" -->
