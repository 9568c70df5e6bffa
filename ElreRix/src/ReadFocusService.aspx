<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ReadFocusService.aspx.cs" Inherits="ElreRix.ReadFocusService" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>ReadFocusService</title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
