// Stand-in for the GIS server's drawing: drawing is a renderer and is not rebuilt, so map, legend
// swatch, tile and symbol images are blank images of the requested size and format (System.Drawing;
// pdf and svg a minimal blank document), filled with the background colour or transparent; an image
// asked for as a URL is written to the service's output directory (its OutputDir/VirtualOutputDir
// properties, else the site's esriSDTOutput server directory) and named by its url + file name.
// Shared by the service objects of every family.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ESRI.ArcGIS.ADF.Connection.AGS;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    public static class BlankImage
    {
        /// <summary>
        /// The format of a name: a REST word (png, png8, png24, png32, jpg, jpeg, gif, bmp, tif,
        /// tiff, pdf, svg, ...) or an esriImageFormat member name, in any case; unknown names throw.
        /// </summary>
        public static esriImageFormat Parse(string name)
        {
            string word = (name ?? "").Trim().ToLowerInvariant();
            if (word.StartsWith("esriimage", StringComparison.Ordinal))
                return (esriImageFormat)Enum.Parse(typeof(esriImageFormat), name.Trim(), true);
            switch (word)
            {
                case "png": case "png8": return esriImageFormat.esriImagePNG;
                case "png24": return esriImageFormat.esriImagePNG24;
                case "png32": return esriImageFormat.esriImagePNG32;
                case "jpg": case "jpeg": return esriImageFormat.esriImageJPG;
                case "mixed": case "jpgpng": return esriImageFormat.esriImageJPGPNG;
                case "gif": return esriImageFormat.esriImageGIF;
                case "bmp": return esriImageFormat.esriImageBMP;
                case "tif": case "tiff": return esriImageFormat.esriImageTIFF;
                case "pdf": return esriImageFormat.esriImagePDF;
                case "svg": case "svgz": return esriImageFormat.esriImageSVG;
                case "ai": return esriImageFormat.esriImageAI;
                case "ps": case "eps": return esriImageFormat.esriImagePS;
                default: throw new ArgumentException("The image format is not known: " + name);
            }
        }

        /// <summary>The MIME type of a format (image/png, image/jpeg, application/pdf, ...).</summary>
        public static string MimeType(esriImageFormat format)
        {
            switch (format)
            {
                case esriImageFormat.esriImageJPG: return "image/jpeg";
                case esriImageFormat.esriImageGIF: return "image/gif";
                case esriImageFormat.esriImageBMP: return "image/bmp";
                case esriImageFormat.esriImageTIFF: return "image/tiff";
                case esriImageFormat.esriImagePDF: return "application/pdf";
                case esriImageFormat.esriImageSVG: return "image/svg+xml";
                case esriImageFormat.esriImageAI:
                case esriImageFormat.esriImagePS: return "application/postscript";
                default: return "image/png";
            }
        }

        /// <summary>The file extension of a format, without the dot (png, jpg, gif, bmp, tif, pdf, svg, ...).</summary>
        public static string Extension(esriImageFormat format)
        {
            switch (format)
            {
                case esriImageFormat.esriImageJPG: return "jpg";
                case esriImageFormat.esriImageGIF: return "gif";
                case esriImageFormat.esriImageBMP: return "bmp";
                case esriImageFormat.esriImageTIFF: return "tif";
                case esriImageFormat.esriImagePDF: return "pdf";
                case esriImageFormat.esriImageSVG: return "svg";
                case esriImageFormat.esriImageAI: return "ai";
                case esriImageFormat.esriImagePS: return "ps";
                default: return "png";
            }
        }

        /// <summary>The System.Drawing colour of an SDK colour (an RgbColor), white for null.</summary>
        public static System.Drawing.Color ToColor(Color color)
        {
            RgbColor rgb = color as RgbColor;
            return rgb == null ? System.Drawing.Color.White : System.Drawing.Color.FromArgb(rgb.AlphaValue == 0 ? 255 : rgb.AlphaValue, rgb.Red, rgb.Green, rgb.Blue);
        }

        /// <summary>
        /// A blank image of a size and format, filled with the background or (where the format
        /// allows: png, gif, tiff; svg, pdf leave it unfilled) transparent.
        /// </summary>
        public static byte[] Create(int width, int height, esriImageFormat format, System.Drawing.Color background, bool transparent)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentException("The image size must be positive: " + width + "x" + height);
            switch (format)
            {
                case esriImageFormat.esriImagePDF: return Pdf(width, height, background, transparent);
                case esriImageFormat.esriImageSVG: return Svg(width, height, background, transparent);
                case esriImageFormat.esriImageAI:
                case esriImageFormat.esriImagePS: return Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture, "%!PS-Adobe-3.0\n%%BoundingBox: 0 0 {0} {1}\nshowpage\n%%EOF\n", width, height));
            }
            bool alpha = transparent && format != esriImageFormat.esriImageJPG && format != esriImageFormat.esriImageBMP;
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(alpha ? System.Drawing.Color.Transparent : System.Drawing.Color.FromArgb(255, background));
                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.Save(stream, DrawingFormat(format));
                    return stream.ToArray();
                }
            }
        }

        private static ImageFormat DrawingFormat(esriImageFormat format)
        {
            switch (format)
            {
                case esriImageFormat.esriImageJPG: return ImageFormat.Jpeg;
                case esriImageFormat.esriImageGIF: return ImageFormat.Gif;
                case esriImageFormat.esriImageBMP: return ImageFormat.Bmp;
                case esriImageFormat.esriImageTIFF: return ImageFormat.Tiff;
                default: return ImageFormat.Png;
            }
        }

        private static string Hex(System.Drawing.Color color)
        {
            return string.Format("#{0:x2}{1:x2}{2:x2}", color.R, color.G, color.B);
        }

        private static byte[] Svg(int width, int height, System.Drawing.Color background, bool transparent)
        {
            string fill = transparent ? "" : string.Format("<rect width=\"100%\" height=\"100%\" fill=\"{0}\"/>", Hex(background));
            return Encoding.UTF8.GetBytes(string.Format(CultureInfo.InvariantCulture,
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {0} {1}\">{2}</svg>\n", width, height, fill));
        }

        /// <summary>A one-page PDF of the size (in points) with the page filled by the background, or empty.</summary>
        private static byte[] Pdf(int width, int height, System.Drawing.Color background, bool transparent)
        {
            string content = transparent ? "" : string.Format(CultureInfo.InvariantCulture, "{0:0.###} {1:0.###} {2:0.###} rg 0 0 {3} {4} re f\n",
                background.R / 255.0, background.G / 255.0, background.B / 255.0, width, height);
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Contents 4 0 R /Resources << >> >>", width, height),
                "<< /Length " + content.Length + " >>\nstream\n" + content + "endstream",
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            int[] offsets = new int[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                offsets[i] = pdf.Length;
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>
        /// The service's output directory and its url: the service's OutputDir and VirtualOutputDir
        /// properties, else the site's esriSDTOutput server directory (a relative path lies in the site folder).
        /// </summary>
        public static void OutputDirectory(SiteServerContext context, out string path, out string url)
        {
            var properties = GISServerSite.Site.ReadValues(context.Service, "Properties");
            string dir, virtualDir;
            if (properties.TryGetValue("OutputDir", out dir) && properties.TryGetValue("VirtualOutputDir", out virtualDir))
            {
                path = GISServerSite.Site.ResolvePath(dir);
                url = virtualDir;
                return;
            }
            XElement output = GISServerSite.Site.Load().ServerDirectories.FirstOrDefault(d => (string)d.Attribute("type") == "esriSDTOutput");
            if (output == null)
                throw new InvalidOperationException("The site has no output directory.");
            path = GISServerSite.Site.ResolvePath((string)output.Attribute("path"));
            url = (string)output.Attribute("url");
        }

        /// <summary>Writes a file (a new name with the extension) to the service's output directory and gives its URL = the directory's url + name.</summary>
        public static string SaveToOutput(SiteServerContext context, byte[] data, string extension)
        {
            string path, url;
            OutputDirectory(context, out path, out url);
            string name = "_ags_" + Guid.NewGuid().ToString("N") + "." + extension;
            Directory.CreateDirectory(path);
            File.WriteAllBytes(System.IO.Path.Combine(path, name), data);
            return url.TrimEnd('/') + "/" + name;
        }

        /// <summary>
        /// A blank image as an ImageResult: the bytes for esriImageReturnMimeData, else a file in the
        /// output directory with its URL.
        /// </summary>
        public static ImageResult Result(SiteServerContext context, int width, int height, ImageType imageType, System.Drawing.Color background, bool transparent, double dpi)
        {
            byte[] data = Create(width, height, imageType.ImageFormat, background, transparent);
            ImageResult result = new ImageResult { ImageWidth = width, ImageHeight = height, ImageDPI = dpi, ImageType = MimeType(imageType.ImageFormat) };
            if (imageType.ImageReturnType == esriImageReturnType.esriImageReturnURL)
                result.ImageURL = SaveToOutput(context, data, Extension(imageType.ImageFormat));
            else
                result.ImageData = data;
            return result;
        }
    }
}
