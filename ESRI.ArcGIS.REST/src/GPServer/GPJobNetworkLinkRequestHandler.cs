using System;
using System.Web;

namespace ESRI.ArcGIS.REST.GPServer
{
  /// <summary>
  /// Provides a network link that points to a GP job result
  /// in KML format.
  /// </summary>
  class GPJobNetworkLinkRequestHandler : GPJobRequestHandler
  {
    public GPJobNetworkLinkRequestHandler(HttpContext context, string folder, string GPServiceName, string taskName, string jobID)
      : base(context, folder, GPServiceName, taskName, jobID) { }

    protected override ResponseFormatter GetFormatter()
    {
      // Falls back to "results" when the tool has no display name; spaces and slashes become
      // underscores for use as a file name.
      return new GPJobNetworkLinkFormatter(this, String.IsNullOrEmpty(this.ToolInfo.DisplayName) ? "results" : this.ToolInfo.DisplayName.Replace(' ', '_').Replace('/', '_'));
      
    }
  }
}
