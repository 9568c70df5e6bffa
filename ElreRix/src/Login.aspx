<%@ Page Title="Login" Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="ElreRix.Login" %>
<asp:Content ID="MainContentLogin" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Login ID="VeltevikUserLogin" runat="server" OnAuthenticate="VeltevikUserLogin_Authenticate">
        <LayoutTemplate>
            <p>
                <asp:Label ID="UserNameLabel" runat="server" AssociatedControlID="UserName">User name:</asp:Label>
                <asp:TextBox ID="UserName" runat="server"></asp:TextBox>
            </p>
            <p>
                <asp:Label ID="PasswordLabel" runat="server" AssociatedControlID="Password">Password:</asp:Label>
                <asp:TextBox ID="Password" runat="server" TextMode="Password"></asp:TextBox>
            </p>
            <p>
                <asp:Button ID="LoginButton" runat="server" CommandName="Login" Text="Log in" />
            </p>
            <p>
                <asp:Literal ID="FailureText" runat="server" EnableViewState="False"></asp:Literal>
            </p>
            <p>
                <asp:Label ID="VersionInfo" runat="server"></asp:Label>
            </p>
        </LayoutTemplate>
    </asp:Login>
</asp:Content>
