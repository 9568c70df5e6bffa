<%@ Page Title="Data service" Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" CodeBehind="FocusService.aspx.cs" Inherits="ElreRix.FocusService" %>
<asp:Content ID="MainContentFocusService" ContentPlaceHolderID="MainContent" runat="server">
    <h2><asp:Label ID="ServiceName" runat="server"></asp:Label></h2>
    <asp:Literal ID="GridScript" runat="server" EnableViewState="false"></asp:Literal>
</asp:Content>
