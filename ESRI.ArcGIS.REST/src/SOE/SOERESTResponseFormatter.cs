/*
 * Sends the byte result of a custom REST operation to the client. Content type and data type come
 * from the handler's ResponseProperties; bytes are then either written directly or read as a UTF-8
 * file path whose file is transmitted.
 */
using System;
using System.Text;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Web;
using System.Web.Script.Serialization;


namespace ESRI.ArcGIS.REST.SOE
{
    /// <summary>
    /// Formatter for any custom REST operation.
    /// </summary>
    internal class SOERESTResponseFormatter : ResponseFormatter
    {


        /// <summary>
        /// Associated handler
        /// </summary>
        private SOERESTRequestHandler handler;
        /// <summary>
        /// Both fields keep whatever value they already hold when the property lookup below fails
        /// or ResponseProperties is null.
        /// </summary>
        private string contentType;
        private esriSystem.esriWebResponseDataType responseDataType;

        /// <summary>
        /// Public constructor taking an associated SOERESTRequestHandler
        /// </summary>
        /// <param name="handler"></param>
        public SOERESTResponseFormatter(SOERESTRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        #region Write Response

        /// <summary>
        /// Write the response for custom operation.
        /// </summary>
        protected override void WriteResponse()
        {
            byte[] respBytes = null;
            respBytes = handler.Result;

            // A null result writes no body at all.
            if (respBytes != null)
            {
                if (handler.ResponseProperties != null)
                {
                    try
                    {
                        contentType = handler.ResponseProperties["Content-Type"] as string;
                        // The data type is parsed from the name of an enum member held in the
                        // ResponseDataType entry.
                        responseDataType = (esriSystem.esriWebResponseDataType)Enum.Parse(typeof(esriSystem.esriWebResponseDataType), handler.ResponseProperties["ResponseDataType"].ToString());                    
                    }
                    catch(Exception ex)
                    {
                    }
                }
                Context.Response.ContentType = contentType;
                Context.Response.ContentEncoding = System.Text.Encoding.UTF8;
                // Any data type other than bytes or file writes no body, although the content type
                // and encoding are still set.
                if (responseDataType == esriSystem.esriWebResponseDataType.esriWebResponseDataBytes)
                    Context.Response.OutputStream.Write(respBytes, 0, respBytes.Length);
                else if (responseDataType == esriSystem.esriWebResponseDataType.esriWebResponseDataFile)
                        Context.Response.TransmitFile(System.Text.Encoding.UTF8.GetString(respBytes));
            

            }
        }
        #endregion

    }
}
