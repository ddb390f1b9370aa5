<%@ Page Language="C#" %>
<% WELTETIA.FrameWork.eHelpCenter help = new WELTETIA.FrameWork.eHelpCenter();
string body = "<div class=\"nav\">" + help.getNav() + "</div>" + help.getTreeView() + "<div class=\"body\">" + help.getList() + help.getTreeList() + "</div>"; %>
<!-- #include file="layout.inc" -->
