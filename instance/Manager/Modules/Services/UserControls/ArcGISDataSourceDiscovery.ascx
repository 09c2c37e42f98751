<%@ Control Language="C#" Inherits="ArcGISDataSourceDiscovery" %>
