<%@ Page Language="C#" %>
<% WELTETIA.FrameWork.eHelpCenter help = new WELTETIA.FrameWork.eHelpCenter();
string body = help.getSearchBody(); %>
<!-- #include file="layout.inc" -->
