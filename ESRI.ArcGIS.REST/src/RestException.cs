/*
 * An exception that carries the HTTP status code to send with its message; the code can also be
 * changed after construction.
 */
using System;
using System.Net;

namespace ESRI.ArcGIS.REST
{
  internal class RestException : Exception
  {
    private HttpStatusCode code;
    public HttpStatusCode Code
    {
        get
        {
            return code;
        }
        set
        {
            code = value;
        }
    }

    public RestException(string msg, Exception e, HttpStatusCode code) : base(msg, e)
    {
      this.code = code;
    }

  }
}
