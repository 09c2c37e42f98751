/*
 * Packages KML text as a KMZ archive: the caller sets Kml, then WriteFile creates a zip at the
 * stored filename holding a single entry named doc.kml that contains the text as ASCII bytes.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    public class KmzFile
    {
        #region "Variables"
        private string _filename;
        private string _kml;

        #endregion

        #region "constructor"
        public KmzFile(string filename)
        {
            _filename = filename;
        }

        #endregion

        #region "Properties"
        public string Filename
        {
            get { return _filename; }
            set { _filename = value; }
        }

        public string Kml
        {
            get { return _kml; }
            set { _kml = value; }
        }

        #endregion
        #region  "methods"
        public void WriteFile()
        {
            ZipWriter s = new ZipWriter(_filename);
            ZipEntry entry = new ZipEntry("doc.kml");
            s.AddEntry(entry);

            // ASCII encoding turns each non-ASCII character in the KML into '?', and a null Kml
            // makes GetBytes throw, so Kml must be set before WriteFile is called.
            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
            Byte[] buffer = enc.GetBytes(_kml);

            s.Write(buffer, 0, buffer.Length);
            s.Close();
        }
        #endregion
    }
}
