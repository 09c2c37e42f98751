/*
 * Holds the name, ID, path, IP, port and header of a website, all as strings.
 */
using System;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.DirectoryServices;

namespace WebPostInstall
{
	public struct WebsiteInformation
	{
		public String Name;
		public String ID;
		public String Path;
		public String IP;
		public String Port;
		public String Header;

	}
}
