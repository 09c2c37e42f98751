/*
 * Reads four optional KML level-of-detail and fade values from the query string and hands the
 * request to the KML formatter. Names are matched ignoring case. A value is stored only if
 * int.TryParse accepts it; otherwise it stays null with no error. All other parameters go to the
 * base class.
 */
namespace ESRI.ArcGIS.REST.ImageServer
{
#region Using Directives
using System;
using System.Web;
#endregion
    internal class ImageServerKmlRequestHandler : ImageServerRequestHandler
    {
        /// <summary>
        /// Null means the parameter was absent or not an integer.
        /// </summary>
        private int? minLodPixels = null;
        private int? maxLodPixels = null;
        private int? minFadeExtent = null;
        private int? maxFadeExtent = null;


        public ImageServerKmlRequestHandler(HttpContext context, string folder, string imageServiceName)
            : base(context, folder, imageServiceName)
        {
        }

        public int? MinLodPixels
        {
            get { return minLodPixels; }
        }

        public int? MaxLodPixels
        {
            get { return maxLodPixels; }
        }

        public int? MinFadeExtent
        {
            get { return minFadeExtent; }
        }

        public int? MaxFadeExtent
        {
            get { return maxFadeExtent; }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            int tmpVal;
            // For example, "MINLODPIXELS=abc" matches the name, fails to parse, and leaves
            // minLodPixels null.
            if (String.Compare(name, "minLodPixels", true) == 0)
            {
                if (int.TryParse(value, out tmpVal))
                    minLodPixels = tmpVal;
            }
            else if (String.Compare(name, "maxLodPixels", true) == 0)
            {
                if (int.TryParse(value, out tmpVal))
                    maxLodPixels = tmpVal;
            }
            else if (String.Compare(name, "minFadeExtent", true) == 0)
            {
                if (int.TryParse(value, out tmpVal))
                    minFadeExtent = tmpVal;
            }
            else if (String.Compare(name, "maxFadeExtent", true) == 0)
            {
                if (int.TryParse(value, out tmpVal))
                    maxFadeExtent = tmpVal;
            }
            else
                base.ProcessQueryParameter(name, value);
        }

        protected override ResponseFormatter GetFormatter()
        {
            // The output name replaces spaces and slashes; for example, "Imagery/My Image" becomes
            // "Imagery_My_Image".
            string name = ServiceName.Replace(' ', '_').Replace('/', '_');
            return new ImageServerKmlFormatter(this, name);
        }
    }
}
