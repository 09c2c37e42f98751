using System;
using System.Web;
using System.Net;
using ESRI.ArcGIS.ADF;

namespace ESRI.ArcGIS.REST
{
    /// <summary>
	/// Handles server errors that usually occur in web services generating exceptions.
	/// </summary>
	internal class ServerErrorHandler : RequestHandler
	{
		private RestException exception;

        #region constructors for ServerErrorHandler

        /// <summary>
		/// Initializes a new instance of ServerErrorHandler.
		/// </summary>
		public ServerErrorHandler(HttpContext context, Exception exception)
			: base(context)
		{
			this.exception = new RestException(string.Format(GetString("Rest_ServerError"), exception.Message), exception, HttpStatusCode.InternalServerError);
		}

		/// <summary>
		/// Initializes a new instance of ServerErrorHandler.
		/// </summary>
		public ServerErrorHandler(HttpContext context, RestException exception)
			: base(context)
		{
			this.exception = exception;
		}
        #endregion

        #region RequestHandler Methods

        /// <summary>
		/// CanExecute returns true if no errors exist in the Errors list.
		/// </summary>
		public override bool CanExecute()
		{
			// Returns true when the Errors list is empty.
			return (Errors.Count <= 0);
		}
        #endregion

        #region ServerErrorHandler Methods

        /// <summary>
		/// Returns the rest exception associated with this request handler.
		/// </summary>
		public RestException RestException
		{
			get { return exception; }
		}
        #endregion
        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                return ResponseCacheMode.NONE;
            }
        }

        public override void ProcessRequest()
        {
            ProcessRequest(Format);
        }
        /// <summary>
        /// Generates and prints the error message in the requested format.
        /// </summary>
        public void ProcessRequest(string fmt)
        {
            ProcessQueryParameters();
            Pretty = true;
            // Any format other than "json", compared case-insensitively, produces the HTML error
            // page.
            fmt = fmt.ToLower();
            switch (fmt)
            {
                case "json":
                    {
                        ServerErrorJsonFormatter jsonFormatter = new ServerErrorJsonFormatter(this);
                        jsonFormatter.WriteException(exception);
                        break;
                    }

                default:
                    {
                        ServerErrorHtmlFormatter htmlFormatter = new ServerErrorHtmlFormatter(this);
                        htmlFormatter.RestException = exception;
                        htmlFormatter.WriteFormattedResponse();
                        break;
                    }
            }

            // The status code is set after the body is written, and CompleteRequest then skips the
            // rest of the ASP.NET pipeline.
            Context.Response.StatusCode = (int) exception.Code;
            Context.ApplicationInstance.CompleteRequest();
        }


        /// <summary>
        /// This handler writes its response directly in ProcessRequest and never uses a formatter
        /// from here.
        /// </summary>
        protected override ResponseFormatter GetFormatter()
        {
            throw new Exception("The method or operation is not implemented.");
        }
	}
}
