<%@ Page Language="C#" %>
<% WELTETIA.FrameWork.eHelpCenter help = new WELTETIA.FrameWork.eHelpCenter();
string body = help.getProjectList(); %>
<!-- #include file="layout.inc" -->
