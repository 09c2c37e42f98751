using System;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer.KML
{
    /// <summary>
    /// TileCell represents a single KML super-overlay georegistered image
    /// </summary>
    internal class TileCell
    {
        /// <summary>
        /// Envelope of the cell in projected coordinates
        /// </summary>
        private EnvelopeN envelope;

        /// <summary>
        /// URL to the image to display on the cell
        /// </summary>
        private String url;

        /// <summary>
        /// Geographic envelope (in WGS84) of the cell
        /// </summary>
        private EnvelopeN geogEnvelope;

        /// <summary>
        /// Construct a new TileCell
        /// </summary>
        /// <param name="url">Image URL</param>
        /// <param name="envelope">Envelope of the cell, in projected coordinates</param>
        public TileCell(String url, EnvelopeN envelope)
        {
            this.url = url;
            // Clipped to the horizon once here, so Envelope, GeogEnvelope and ToString all use the
            // clipped extent.
            this.envelope = RestUtils.ClipToHorizon(envelope);
        }


        /// <summary>
        /// Get the URL to the image to use for the cell
        /// </summary>
        public string URL
        {
            get { return url; }
        }

        /// <summary>
        /// Get the geographic envelope (in WGS84) of the cell.
        /// </summary>
        public EnvelopeN GeogEnvelope
        {
            get 
            {
                // Converted to WGS84 on first read and cached.
                if (geogEnvelope == null)
                {
                    geogEnvelope = RestUtils.ToGeographicExtent(envelope);
                }

                return geogEnvelope; 
            }
        }

        /// <summary>
        /// Get the envelope of the cell in projected coordinates
        /// </summary>
        public EnvelopeN Envelope
        {
            get { return envelope; }
        }

        /// <summary>
        /// Get the TileCell as a debug string.
        /// </summary>
        /// <returns>A string of the format:
        /// [URL] [Envelope]
        /// </returns>
        public override string ToString()
        {
            // Example: "tile.png [<envelope text>]".
            return String.Format("{0} [{1}]", url, RestUtils.EnvelopeToString(envelope));
        }
    }
}
