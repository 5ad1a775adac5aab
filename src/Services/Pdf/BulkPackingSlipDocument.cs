/*
 * Renders a single order's packing slip as a PDF into a caller-supplied stream. Generate sets up
 * the document: each page header comes from CreateHeader, which shows OrderNumberText, and the
 * main table lists Products by name, SKU and quantity. The shipping address table is added from
 * the main-table-created event. Address and OrderNumberText are required init properties, so both
 * must be set when the object is created, before Generate runs.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Nop.Services.Common.Pdf;
using PdfRpt.Core.Contracts;
using PdfRpt.FluentInterface;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services.Pdf
{
    public class BulkPackingSlipDocument : PdfDocument<ProductItem>
    {
        #region Properties

        /// <summary>
        /// Gets or sets address
        /// </summary>
        [DisplayName("Pdf.ShippingInformation")]
        public required AddressItem Address { get; init; }

        /// <summary>
        /// Gets or sets order number text 
        /// </summary>
        [DisplayName("Pdf.Order")]
        public required string OrderNumberText { get; init; }

        #endregion

        #region Methods

        /// <summary>
        /// Create header
        /// </summary>
        /// <returns>Configured PdfGrid</returns>
        protected virtual PdfGrid CreateHeader()
        {
            // A one-column grid, so the order number cell spans the full header width and follows
            // the document's run direction.
            var header = PdfDocumentHelper.BuildPdfGrid(1, DocumentRunDirection);

            header.AddCell(BuildPdfPCell<BulkPackingSlipDocument>(p => p.OrderNumberText, OrderNumberText, 0));

            return header;
        }

        /// <summary>
        /// Generate PDF document
        /// </summary>
        /// <param name="pdfStreamOutput">Stream for PDF</param>
        public override void Generate(Stream pdfStreamOutput)
        {
            Document.MainTablePreferences(table =>
            {
                // Relative widths make the 10, 3 and 3 passed below proportions rather than
                // absolute sizes. The name column gets 10/16 of the table width, and SKU and
                // quantity get 3/16 each.
                table.ColumnsWidthsType(TableColumnWidthType.Relative);
            })
                .PagesHeader(header =>
                {
                    header.InlineHeader(inlineHeader =>
                    {
                        inlineHeader.AddPageHeader(_ => CreateHeader());
                    });
                })
                .MainTableDataSource(dataSource =>
                {
                    dataSource.StronglyTypedList(Products, 2);
                })
                .MainTableColumns(columns =>
                {
                    columns.AddColumn(column =>
                    {
                        ConfigureProductColumn(column, p => p.Name, 10, true);
                    });
                    columns.AddColumn(column =>
                    {
                        ConfigureProductColumn(column, p => p.Sku, 3, false);
                    });
                    columns.AddColumn(column =>
                    {
                        ConfigureProductColumn(column, p => p.Quantity, 3, false);
                    });
                })
                .MainTableEvents(events =>
                {
                    events.MainTableCreated(args =>
                    {
                        // Runs inside the main table's creation event and appends the address
                        // table directly to the underlying PDF document.
                        args.PdfDoc.Add(BuildAddressTable<BulkPackingSlipDocument>(p => p.Address, Address));
                    });
                })
                .Generate(builder =>
                {
                    // The result is written to pdfStreamOutput, which the caller supplies and
                    // owns.
                    builder.AsPdfStream(pdfStreamOutput, false);
                });
        }

        #endregion
    }
}
