/*
 * Streams one drawing part and its relationships part for a worksheet's pictures into two files
 * opened by the constructor, each started with a header resource. Each AddPicture copies the image
 * through Workbook.AddImage, appends a one-cell anchor to the drawing and a matching image
 * relationship to the rels file, both keyed by the same counter. Dispose writes the tail resources
 * and closes both writers, so it must run after the last picture or both files stay unterminated.
 */
using System;
using System.Linq;
using System.IO;

namespace XlRipper.Writer.Internal
{
    class Drawing : IDisposable
    {
        public int Identifier { get; private set; }
        public int WbIdentifier { get; private set; }
        public Workbook Workbook { get; private set; }
        /// <summary>
        /// Shared by the picture's cNvPr id and its rId, and raised after each picture, so the
        /// second picture gets id 2 and r:embed rId2, matching the Relationship Id rId2.
        /// </summary>
        int _internalId = 1;

        /// <summary>
        /// Pixel sizes are multiplied by this and truncated to int, so a width of 100 becomes cx
        /// 762000.
        /// </summary>
        const double Px2Emu = 7620;

        StreamWriter _drawing;
        StreamWriter _rels;

        public Drawing(int id, int wbid, Workbook wb, string drawingFile, string drawingRelsFile)
        {
            Identifier = id;
            WbIdentifier = wbid;
            Workbook = wb;
            _drawing = new StreamWriter(drawingFile);
            _drawing.Write(Properties.Resources.drawingHead);
            _rels = new StreamWriter(drawingRelsFile);
            _rels.Write(Properties.Resources.drawingRelsHead);
        }

        /// <summary>
        /// Only the top-left cell is anchored, with zero offsets; the picture's size comes from the
        /// ext element, not from an end cell.
        /// </summary>
        public void AddPicture(string fileName, string name, int startcol, int startrow, int width, int height)
        {
            var tgt = Workbook.AddImage(fileName);
            _drawing.StartXmlTagOpen("xdr:oneCellAnchor");
            _drawing.StartXmlTagOpen("xdr:from");
            _drawing.Write("<xdr:col>{0}</xdr:col><xdr:colOff>0</xdr:colOff><xdr:row>{1}</xdr:row><xdr:rowOff>0</xdr:rowOff>", startcol, startrow);
            _drawing.CloseXmlTag("xdr:from"); // col, row
            _drawing.StartXmlTagWithParameters("xdr:ext");
            _drawing.AddXmlParameter("cx", ((int)(Px2Emu * width)).ToString());
            _drawing.AddXmlParameter("cy", ((int)(Px2Emu * height)).ToString());
            _drawing.FinishStartXmlTagClosed();
            _drawing.StartXmlTagOpen("xdr:pic");
            _drawing.StartXmlTagOpen("xdr:nvPicPr");
            _drawing.StartXmlTagWithParameters("xdr:cNvPr");
            _drawing.AddXmlParameter("id", _internalId.ToString());
            _drawing.AddXmlParameter("name", name);
            _drawing.FinishStartXmlTagClosed();
            _drawing.Write("<xdr:cNvPicPr><a:picLocks noChangeAspect=\"1\"/></xdr:cNvPicPr>");
            _drawing.CloseXmlTag("xdr:nvPicPr");
            _drawing.StartXmlTagOpen("xdr:blipFill");
            _drawing.StartXmlTagWithParameters("a:blip");
            _drawing.AddXmlParameter("xmlns:r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            // Must equal the Relationship Id written below for the same picture, or the blip
            // points at nothing.
            _drawing.AddXmlParameter("r:embed", string.Format("rId{0}", _internalId));
            _drawing.FinishStartXmlTagClosed(); // a:blip
            _drawing.Write("<a:stretch><a:fillRect/></a:stretch>");
            _drawing.CloseXmlTag("xdr:blipFill");
            _drawing.Write("<xdr:spPr><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></xdr:spPr>");
            _drawing.CloseXmlTag("xdr:pic");
            _drawing.StartXmlTagClosed("xdr:clientData");
            _drawing.CloseXmlTag("xdr:oneCellAnchor");

            _rels.StartXmlTagWithParameters("Relationship");
            _rels.AddXmlParameter("Id", string.Format("rId{0}", _internalId));
            _rels.AddXmlParameter("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image");
            _rels.AddXmlParameter("Target", tgt);
            _rels.FinishStartXmlTagClosed();
            _internalId++;
        }

        public void Dispose()
        {
            // Tails go in before Close, since nothing can be written to a writer after it is
            // closed.
            _drawing.Write(Properties.Resources.drawingTail);
            _drawing.Close();
            _drawing.Dispose();
            _rels.Write(Properties.Resources.drawingRelsTail);
            _rels.Close();
            _rels.Dispose();
        }
    }
}
