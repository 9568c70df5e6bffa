<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ReadFocusList.aspx.cs" Inherits="ElreRix.ReadFocusList" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>ReadFocusList</title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
