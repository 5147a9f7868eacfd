// Stand-in for VReport's PDF renderer (VReport.Renderer.PDF), whose engine is not part of the
// shipped source: it writes the pages of a printable formater as a plain PDF of text lines in
// Helvetica, without images, fonts of the theme or protection.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using VReport.Formaters;
using VReport.Formaters.Layout;

namespace VReport.Renderer
{
    /// <summary>
    /// Writes every page of a printable formater into a PDF file.
    /// </summary>
    public class PDF
    {
        private readonly IPrintableFormater _Formater;

        public PDF(IPrintableFormater Formater)
        {
            if (Formater == null)
                throw new ArgumentNullException("Formater");
            _Formater = Formater;
        }

        /// <summary>
        /// Makes the pages that are not made yet and writes them all to the file. Progress, when
        /// given, can cancel between pages; the user parameters and the password are not used by
        /// this stand-in.
        /// </summary>
        public void Render(ProgressTraitment Progress, IParamsValues UserParams, string FileName, string Password)
        {
            while (_Formater.RenderNextPage())
                if (Progress != null)
                    Progress.CancelCheck();

            CultureInfo inv = CultureInfo.InvariantCulture;
            Encoding latin1 = Encoding.GetEncoding("iso-8859-1");
            float width = _Formater.PageSize.Width * 0.72f;
            float height = _Formater.PageSize.Height * 0.72f;
            int pages = _Formater.PageCount;
            // Objects: 1 catalog, 2 page tree, 3 and 4 the fonts, then a page and its content for
            // each page.
            var objects = new List<byte[]>();
            var kids = new StringBuilder();
            for (int i = 0; i < pages; i++)
                kids.AppendFormat(inv, "{0} 0 R ", 5 + 2 * i);
            objects.Add(latin1.GetBytes("<< /Type /Catalog /Pages 2 0 R >>"));
            objects.Add(latin1.GetBytes(string.Format(inv, "<< /Type /Pages /Kids [{0}] /Count {1} >>", kids, pages)));
            objects.Add(latin1.GetBytes("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"));
            objects.Add(latin1.GetBytes("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>"));
            for (int i = 0; i < pages; i++)
            {
                var content = new StringBuilder();
                foreach (PrintableText text in _Formater.GetPage(i).Texts)
                {
                    float size = text.FontSize;
                    // An estimate of Helvetica's widths places centred and right-aligned texts.
                    float textWidth = text.Text.Length * size * 0.5f;
                    float x = text.Bounds.X * 0.72f;
                    if (text.Alignment == StringAlignment.Far)
                        x = text.Bounds.Right * 0.72f - textWidth;
                    else if (text.Alignment == StringAlignment.Center)
                        x += (text.Bounds.Width * 0.72f - textWidth) / 2;
                    float y = height - (text.Bounds.Y + text.Bounds.Height / 2) * 0.72f - size / 3;
                    content.AppendFormat(inv, "BT /{0} {1:0.##} Tf {2:0.##} {3:0.##} Td ({4}) Tj ET\n", text.Bold ? "F2" : "F1", size, x, y, Escape(text.Text));
                }
                byte[] stream = latin1.GetBytes(content.ToString());
                objects.Add(latin1.GetBytes(string.Format(inv, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents {2} 0 R >>", width, height, 6 + 2 * i)));
                var streamObject = new MemoryStream();
                byte[] head = latin1.GetBytes(string.Format(inv, "<< /Length {0} >>\nstream\n", stream.Length));
                byte[] tail = latin1.GetBytes("\nendstream");
                streamObject.Write(head, 0, head.Length);
                streamObject.Write(stream, 0, stream.Length);
                streamObject.Write(tail, 0, tail.Length);
                objects.Add(streamObject.ToArray());
            }

            using (var file = new FileStream(FileName, FileMode.Create, FileAccess.Write))
            {
                var offsets = new List<long>();
                Write(file, latin1, "%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(file.Position);
                    Write(file, latin1, string.Format(inv, "{0} 0 obj\n", i + 1));
                    file.Write(objects[i], 0, objects[i].Length);
                    Write(file, latin1, "\nendobj\n");
                }
                long xref = file.Position;
                var table = new StringBuilder();
                table.AppendFormat(inv, "xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1);
                foreach (long offset in offsets)
                    table.AppendFormat(inv, "{0:0000000000} 00000 n \n", offset);
                table.AppendFormat(inv, "trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref);
                Write(file, latin1, table.ToString());
            }
        }

        private static void Write(Stream stream, Encoding encoding, string text)
        {
            byte[] bytes = encoding.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// A text as a PDF string: brackets and backslashes escaped, the narrow space that groups
        /// digits made a space, other characters outside Latin-1 replaced by '?'.
        /// </summary>
        private static string Escape(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '(' || c == ')' || c == '\\')
                    sb.Append('\\').Append(c);
                else if (c == '\u202F')
                    sb.Append(' ');
                else if (c > 255 || c < 32)
                    sb.Append('?');
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
